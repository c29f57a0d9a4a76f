using System;
using System.Collections.Generic;
using System.Linq;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Represents an iCalendar component, such as VCALENDAR or VEVENT, with its properties and
    /// sub-components.
    /// </summary>
    /// <remarks>
    /// Property names are compared without regard to case, as iCalendar names are case-insensitive.
    /// </remarks>
    public class ICalendarComponent
    {
        #region Constructors

        /// <summary>
        /// Constructs an <see cref="ICalendarComponent"/> object.
        /// </summary>
        public ICalendarComponent()
        {
            Name = "";
            Properties = new List<ICalendarProperty>();
            Components = new List<ICalendarComponent>();
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarComponent"/> object.
        /// </summary>
        /// <param name="component">The iCalendar component to initialize this object with.</param>
        public ICalendarComponent(ICalendarComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            Name = component.Name;
            // Properties and sub-components are copied recursively, so the copy shares nothing
            // with the source component.
            Properties = component.Properties.Select(x => new ICalendarProperty(x)).ToList();
            Components = component.Components.Select(x => new ICalendarComponent(x)).ToList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the component name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the properties in file order.
        /// </summary>
        public List<ICalendarProperty> Properties { get; private set; }

        /// <summary>
        /// Gets the sub-components in file order.
        /// </summary>
        public List<ICalendarComponent> Components { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the value of the first property with the specified name.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The property value, or an empty string if there is no such property.</returns>
        public string GetPropertyValue(string propertyName)
        {
            var p = GetProperty(propertyName);
            if (p == null)
            {
                return "";
            }

            return p.Value;
        }

        /// <summary>
        /// Sets the value of the first property with the specified name, adding the property if there
        /// is none. Its parameters are kept.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyValue">The property value. A value of null causes all properties with this name to be removed.</param>
        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            if (propertyValue == null)
            {
                RemoveProperties(propertyName);
                return;
            }

            GetOrAddProperty(propertyName).Value = propertyValue;
        }

        /// <summary>
        /// Gets the first property with the specified name.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The property, or <c>null</c> if there is no such property.</returns>
        public ICalendarProperty GetProperty(string propertyName)
        {
            return Properties.FirstOrDefault(x => IsNamed(x, propertyName));
        }

        /// <summary>
        /// Gets all properties with the specified name.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>A new list of the properties in file order.</returns>
        public List<ICalendarProperty> GetProperties(string propertyName)
        {
            return Properties.Where(x => IsNamed(x, propertyName)).ToList();
        }

        /// <summary>
        /// Removes all properties with the specified name.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        public void RemoveProperties(string propertyName)
        {
            Properties.RemoveAll(x => IsNamed(x, propertyName));
        }

        /// <summary>
        /// Gets the first property with the specified name, or adds an empty one at the end if there
        /// is none.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The property.</returns>
        public ICalendarProperty GetOrAddProperty(string propertyName)
        {
            var p = GetProperty(propertyName);
            if (p == null)
            {
                p = new ICalendarProperty
                {
                    Name = propertyName
                };
                Properties.Add(p);
            }

            return p;
        }

        #endregion

        #region Private Methods

        private static bool IsNamed(ICalendarProperty property, string propertyName)
        {
            return string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
