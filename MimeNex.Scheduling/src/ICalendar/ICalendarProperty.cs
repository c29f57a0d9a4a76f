using System;
using System.Collections.Generic;
using System.Linq;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Represents an iCalendar property.
    /// </summary>
    public class ICalendarProperty
    {
        #region Constructors

        /// <summary>
        /// Constructs an <see cref="ICalendarProperty"/> object.
        /// </summary>
        public ICalendarProperty()
        {
            Name = "";
            // Each parameter maps to a list because iCalendar allows several comma-separated
            // values per parameter.
            Parameters = new Dictionary<string, List<string>>();
            Value = "";
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarProperty"/> object.
        /// </summary>
        /// <param name="property">The iCalendar property to initialize this object with.</param>
        public ICalendarProperty(ICalendarProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            Name = property.Name;
            // Each value list is copied, so changing parameters on the copy never affects the
            // source property.
            Parameters = new Dictionary<string, List<string>>(property.Parameters.ToDictionary(x => x.Key, x => new List<string>(x.Value)));
            Value = property.Value;
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets and sets the property name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets the parameters.
        /// </summary>
        public Dictionary<string, List<string>> Parameters { get; private set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the value type.
        /// </summary>
        public string ValueType
        {
            get { return GetParameterValue("VALUE"); }
            set { SetParameterValue("VALUE", value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a parameter value.
        /// </summary>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>The parameter value.</returns>
        public string GetParameterValue(string parameterName)
        {
            List<string> v;
            // Both a missing parameter and one with no values read as an empty string; only the
            // first of several values is returned.
            if (!Parameters.TryGetValue(parameterName, out v) || v.Count == 0)
            {
                return "";
            }

            return v[0];
        }

        /// <summary>
        /// Sets a parameter value.
        /// </summary>
        /// <param name="parameterName">The parameter name of the parameter to set.</param>
        /// <param name="parameterValue">The parameter value to set. A value of null causes the parameter to be removed.</param>
        public void SetParameterValue(string parameterName, string parameterValue)
        {
            if (parameterValue == null)
            {
                Parameters.Remove(parameterName);
                return;
            }

            List<string> v;
            if (!Parameters.TryGetValue(parameterName, out v))
            {
                v = new List<string>();
                Parameters.Add(parameterName, v);
            }

            // Reuses the existing list but clears it, so setting a value replaces all previous
            // values with exactly one.
            v.Clear();
            v.Add(parameterValue);
        }

        #endregion
    }
}
