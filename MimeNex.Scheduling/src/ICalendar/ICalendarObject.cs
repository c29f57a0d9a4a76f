using System;
using System.Collections.Generic;
using System.Linq;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Represents an iCalendar object.
    /// </summary>
    public class ICalendarObject
    {
        #region Constructors

        /// <summary>
        /// Constructs an <see cref="ICalendarObject"/> object.
        /// </summary>
        public ICalendarObject()
        {
            Component = new ICalendarComponent
            {
                Name = "VCALENDAR"
            };

            // Builds the PRODID from the hosting application's company, product and file version,
            // ending in the "//DE" language part.
            ProductId = string.Format("-//{0}/{1} v{2}//DE", App.CompanyName, App.ProductName, App.FileVersion);
            // The writer always claims iCalendar version 2.0.
            Version = "2.0";
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarObject"/> object.
        /// </summary>
        /// <param name="component">The VCALENDAR component.</param>
        public ICalendarObject(ICalendarComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            if (component.Name != "VCALENDAR")
            {
                throw new ArgumentException("The iCalendar component must be a VCALENDAR.", "component");
            }

            // The component is wrapped, not copied, so edits through this object change the
            // caller's component.
            Component = component;
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarObject"/> object.
        /// </summary>
        /// <param name="calendar">The iCalendar object to initialize this object with.</param>
        public ICalendarObject(ICalendarObject calendar)
        {
            // Deep copy through the ICalendarComponent copy constructor; unlike the other
            // constructor this one does not check for null or for a VCALENDAR name.
            Component = new ICalendarComponent(calendar.Component);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="ICalendarComponent"/> object.
        /// </summary>
        public ICalendarComponent Component { get; private set; }

        /// <summary>
        /// Gets or sets the application details.
        /// </summary>
        public string ProductId
        {
            get { return Component.GetPropertyValue("PRODID"); }
            set { Component.SetPropertyValue("PRODID", value); }
        }

        /// <summary>
        /// Gets or sets the supported version.
        /// </summary>
        public string Version
        {
            get { return Component.GetPropertyValue("VERSION"); }
            set { Component.SetPropertyValue("VERSION", value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Counts the VEVENT components.
        /// </summary>
        /// <returns>
        /// The number of VEVENT components.
        /// </returns>
        public int CountEvents()
        {
            return Component.Components.Count(x => x.Name == "VEVENT");
        }

        /// <summary>
        /// Gets the VEVENT components.
        /// </summary>
        /// <returns>
        /// The VEVENT components.
        /// </returns>
        public IEnumerable<ICalendarEvent> GetEvents()
        {
            // Lazily wraps each matching component; the wrappers share the underlying components,
            // so edits to a returned event change this calendar.
            return Component.Components.Where(x => x.Name == "VEVENT").Select(x => new ICalendarEvent(x));
        }

        /// <summary>
        /// Adds a collection of VEVENT components.
        /// </summary>
        /// <param name="calendarEvents">The VEVENT components to add.</param>
        public void AddEvents(IEnumerable<ICalendarEvent> calendarEvents)
        {
            // The events' components are added by reference, not copied, so the same event added
            // to two calendars is shared between them.
            Component.Components.AddRange(calendarEvents.Select(x => x.Component));
        }

        /// <summary>
        /// Removes all VEVENT components.
        /// </summary>
        public void RemoveEvents()
        {
            Component.Components.RemoveAll(x => x.Name == "VEVENT");
        }

        /// <summary>
        /// Gets the first VEVENT component.
        /// </summary>
        /// <returns>
        /// The first VEVENT component.
        /// </returns>
        public ICalendarEvent GetFirstEvent()
        {
            foreach (var c in Component.Components)
            {
                if (c.Name == "VEVENT")
                {
                    return new ICalendarEvent(c);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a VEVENT component.
        /// </summary>
        /// <param name="calendarEvent">The VEVENT component to add.</param>
        public void AddEvent(ICalendarEvent calendarEvent)
        {
            Component.Components.Add(calendarEvent.Component);
        }

        /// <summary>
        /// Removes a VEVENT component.
        /// </summary>
        /// <param name="calendarEvent">The VEVENT component to remove.</param>
        public void RemoveEvent(ICalendarEvent calendarEvent)
        {
            // Removal uses the component reference held by the event wrapper, so it only works for
            // an event obtained from, or added to, this calendar.
            Component.Components.Remove(calendarEvent.Component);
        }

        /// <summary>
        /// Gets the time zone identifier of the first VTIMEZONE component.
        /// </summary>
        public string GetFirstTzid()
        {
            var c = Component.Components.FirstOrDefault(x => x.Name == "VTIMEZONE");
            if (c != null)
            {
                var tzid = c.GetPropertyValue("TZID");
                // An empty TZID on the first VTIMEZONE reads as null; later VTIMEZONE components
                // are not consulted.
                if (!string.IsNullOrEmpty(tzid))
                {
                    return tzid;
                }
            }

            return null;
        }

        #endregion
    }
}
