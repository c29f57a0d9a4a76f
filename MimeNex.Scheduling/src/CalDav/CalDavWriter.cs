/*
 * Builds CalDAV request bodies as XML: a PROPFIND, a calendar-query for events in a time range,
 * and a calendar-multiget for given paths. All of them go through one XmlWriter layered over a
 * TextWriter. Each Write method emits one complete root element, declares the D, C and CS prefixes
 * on it, and lists the requested properties as empty elements whose namespace comes from
 * GetPropertyNamespace. Output is buffered, so callers must Flush or Dispose before reading the
 * StringBuilder or stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MimeNex.Scheduling.CalDav
{
    public class CalDavWriter : IDisposable
    {
        private const string WebDavNamespace = "DAV:";
        private const string CalDavNamespace = "urn:ietf:params:xml:ns:caldav";
        private const string CTagNamespace = "http://calendarserver.org/ns/";

        /// <summary>
        /// Kept alongside xmlWriter so that Flush and Dispose can reach the underlying writer
        /// directly.
        /// </summary>
        private TextWriter textWriter;

        private XmlWriter xmlWriter;

        public CalDavWriter(StringBuilder stringBuilder) : this(new StringWriter(stringBuilder))
        {
        }

        /// <summary>
        /// UTF8Encoding(false) writes UTF-8 without a byte order mark.
        /// </summary>
        public CalDavWriter(Stream stream) : this(stream, new UTF8Encoding(false))
        {
        }

        public CalDavWriter(Stream stream, Encoding encoding) : this(new StreamWriter(stream, encoding))
        {
        }

        public CalDavWriter(TextWriter textWriter)
        {
            this.textWriter = textWriter;
            this.xmlWriter = XmlWriter.Create(textWriter);
        }

        /// <summary>
        /// The XmlWriter is closed first so that it closes any open elements and pushes buffered
        /// text into textWriter. Disposing textWriter first would lose that output. This also
        /// disposes the caller's TextWriter or stream.
        /// </summary>
        public void Dispose()
        {
            this.xmlWriter.Close();
            this.textWriter.Dispose();
        }

        /// <summary>
        /// The order matters: the XmlWriter must empty its buffer into textWriter before textWriter
        /// flushes to its target.
        /// </summary>
        public void Flush()
        {
            this.xmlWriter.Flush();
            this.textWriter.Flush();
        }

        public void WritePropfind(IEnumerable<string> properties)
        {
            this.xmlWriter.WriteStartElement("D", "propfind", WebDavNamespace);
            // Declaring C and CS on the root lets property elements in those namespaces reuse the
            // prefixes instead of redeclaring them on each element.
            this.xmlWriter.WriteAttributeString("xmlns", "C", null, CalDavNamespace);
            this.xmlWriter.WriteAttributeString("xmlns", "CS", null, CTagNamespace);
            this.xmlWriter.WriteStartElement("prop", WebDavNamespace);
            foreach (string property in properties)
            {
                this.xmlWriter.WriteStartElement(property, GetPropertyNamespace(property));
                this.xmlWriter.WriteEndElement();
            }
            this.xmlWriter.WriteEndElement();
            this.xmlWriter.WriteEndElement();
        }

        public void WriteEventQuery(IEnumerable<string> properties, DateTime startTime, DateTime endTime)
        {
            // DateTime.MinValue and DateTime.MaxValue mean "no bound", and at least one bound is
            // required. For example, start MinValue with end 2 produces a time-range with only an
            // end attribute.
            if (startTime == DateTime.MinValue && endTime == DateTime.MaxValue)
            {
                throw new ArgumentException("At least one time must be specified.", nameof(startTime));
            }

            this.xmlWriter.WriteStartElement("C", "calendar-query", CalDavNamespace);
            this.xmlWriter.WriteAttributeString("xmlns", "D", null, WebDavNamespace);
            this.xmlWriter.WriteAttributeString("xmlns", "CS", null, CTagNamespace);
            this.xmlWriter.WriteStartElement("prop", WebDavNamespace);
            foreach (string property in properties)
            {
                this.xmlWriter.WriteStartElement(property, GetPropertyNamespace(property));
                this.xmlWriter.WriteEndElement();
            }
            this.xmlWriter.WriteEndElement();
            this.xmlWriter.WriteStartElement("filter", CalDavNamespace);
            this.xmlWriter.WriteStartElement("comp-filter", CalDavNamespace);
            this.xmlWriter.WriteAttributeString("name", "VCALENDAR");
            this.xmlWriter.WriteStartElement("comp-filter", CalDavNamespace);
            this.xmlWriter.WriteAttributeString("name", "VEVENT");
            this.xmlWriter.WriteStartElement("time-range", CalDavNamespace);
            if (startTime != DateTime.MinValue)
            {
                // Both bounds are converted to UTC before formatting.
                this.xmlWriter.WriteAttributeString("start", ICalendar.FormatConvert.ToString(startTime.ToUniversalTime(), true));
            }
            if (endTime != DateTime.MaxValue)
            {
                this.xmlWriter.WriteAttributeString("end", ICalendar.FormatConvert.ToString(endTime.ToUniversalTime(), true));
            }
            // These five closes end, in order, time-range, the VEVENT comp-filter, the VCALENDAR
            // comp-filter, filter and calendar-query.
            this.xmlWriter.WriteEndElement();
            this.xmlWriter.WriteEndElement();
            this.xmlWriter.WriteEndElement();
            this.xmlWriter.WriteEndElement();
            this.xmlWriter.WriteEndElement();
        }

        public void WriteMultiget(IEnumerable<string> pathes, IEnumerable<string> properties)
        {
            this.xmlWriter.WriteStartElement("C", "calendar-multiget", CalDavNamespace);
            this.xmlWriter.WriteAttributeString("xmlns", "D", null, WebDavNamespace);
            this.xmlWriter.WriteAttributeString("xmlns", "CS", null, CTagNamespace);
            this.xmlWriter.WriteStartElement("prop", WebDavNamespace);
            foreach (string property in properties)
            {
                this.xmlWriter.WriteStartElement(property, GetPropertyNamespace(property));
                this.xmlWriter.WriteEndElement();
            }
            this.xmlWriter.WriteEndElement();
            // Each path becomes one D:href element. WriteString escapes characters such as & and <
            // in the path.
            foreach (string path in pathes)
            {
                this.xmlWriter.WriteStartElement("href", WebDavNamespace);
                this.xmlWriter.WriteString(path);
                this.xmlWriter.WriteEndElement();
            }
            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Only calendar-data and getctag get non-DAV namespaces; any other name, such as getetag,
        /// falls back to DAV:. Unknown names are not rejected, but each name must be a valid XML
        /// local name or the XmlWriter will throw.
        /// </summary>
        private string GetPropertyNamespace(string property)
        {
            switch (property)
            {
                case "calendar-data":
                    return CalDavNamespace;
                case "getctag":
                    return CTagNamespace;
                default:
                    return WebDavNamespace;
            }
        }
    }
}
