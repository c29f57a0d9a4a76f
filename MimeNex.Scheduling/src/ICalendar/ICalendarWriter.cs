/*
 * Serializes a calendar object tree as iCalendar text. Write passes the root component to
 * WriteComponent, which recurses through nested components, and every name, parameter and value
 * reaches one shared folding writer through WriteChar. Names are uppercased and cut down to
 * letters, digits and hyphens, values lose control characters other than tab, and each content
 * line ends with CR LF.
 */
using System;
using System.Text;
using System.IO;

namespace MimeNex.Scheduling.ICalendar
{
    /* http://tools.ietf.org/html/rfc5545 */
    public class ICalendarWriter : IDisposable
    {
        private const int MaxBytesPerLine = 75;
        private TextWriter textWriter;
        
        public ICalendarWriter (StringBuilder stringBuilder)
            : this (new StringWriter (stringBuilder))
        {
        }
            
        public ICalendarWriter (Stream stream)
            : this (stream, Encoding.UTF8)
        {
        }
        
        public ICalendarWriter (Stream stream, Encoding encoding)
            : this (new StreamWriter (stream, encoding))
        {
        }
        
        public ICalendarWriter (TextWriter textWriter)
        {
            // Every character goes through the FoldingWriter with a 75 limit, so long content
            // lines are folded.
            this.textWriter = new FoldingWriter (textWriter, MaxBytesPerLine);
        }
        
        public void Dispose ()
        {
            textWriter.Dispose ();
        }
        
        public void Flush ()
        {
            textWriter.Flush ();
        }
        
        public void Write (ICalendarObject calendar)
        {
            WriteComponent (calendar.Component);
        }
        
        /// <summary>
        /// Emits BEGIN:NAME, then all properties, then each child component recursively, then
        /// END:NAME, so a VEVENT inside a VCALENDAR is written fully between the calendar's BEGIN
        /// and END lines.
        /// </summary>
        private void WriteComponent (ICalendarComponent component)
        {
            WriteName ("BEGIN");
            WriteValue (component.Name.ToUpper ());
                
            foreach (ICalendarProperty icalendarProperty in component.Properties) {
                WriteProperty (icalendarProperty);
            }
            
            foreach (ICalendarComponent icalendarComponent in component.Components) {
                WriteComponent (icalendarComponent);
            }
                    
            WriteName ("END");
            WriteValue (component.Name.ToUpper ());
        }
        
        private void WriteProperty (ICalendarProperty property)
        {
            WriteName (property.Name.ToUpper ());
            
            foreach (var p in property.Parameters) {
                WriteParameterName (p.Key);
                
                // The first value of a parameter follows '=' and later ones follow ',', so values
                // A and B under key ROLE give ;ROLE=A,B, while an empty value list writes only
                // ;ROLE.
                for (int i = 0; i < p.Value.Count; i++) {
                    switch (i) {
                    case 0:
                        WriteChar ('=');
                        break;
                    default:
                        WriteChar (',');
                        break;
                    }
                    WriteParameterValue (p.Value [i]);
                }
            }
            
            WriteValue (property.Value);
        }
        
        /// <summary>
        /// Characters other than letters, digits and '-' are dropped, so a name made only of such
        /// characters writes nothing before the colon that WriteValue adds.
        /// </summary>
        private void WriteName (string str)
        {
            foreach (var c in str) {
                if (Char.IsLetterOrDigit (c) || c == '-') {
                    WriteChar (c);
                }                           
            }
        }
        
        private void WriteParameterName (string str)
        {
            WriteChar (';');
            
            foreach (var c in str) {
                if (Char.IsLetterOrDigit (c) || c == '-') {
                    WriteChar (c);
                }                   
            }
        }
        
        private void WriteParameterValue (string str)
        {
            // A value containing ';', ':' or ',' is wrapped in double quotes so those characters
            // stay inside the parameter; for example a,b is written as "a,b".
            var quote = str.IndexOfAny (new char[] { ';', ':', ',' }) != -1;
            
            if (quote) {
                WriteChar ('"');
            }
            
            foreach (var c in str) {
                if (Char.IsControl (c) && c != '\t') {
                    continue;
                }
                
                // Double quotes inside the value are dropped, as a quoted parameter value cannot
                // contain them.
                if (c != '"') {
                    WriteChar (c);
                }
            }
            
            if (quote) {
                WriteChar ('"');
            }
        }
        
        private void WriteValue (string str)
        {
            WriteChar (':');
            
            foreach (var c in str) {
                // Skipping control characters other than tab also removes any CR or LF in the
                // value, so the only line break in a content line is the one added below.
                if (Char.IsControl (c) && c != '\t') {
                    continue;
                }
                
                WriteChar (c);
            }
            
            // cr/lf
            WriteChar ('\r');
            WriteChar ('\n');
        }
        
        /// <summary>
        /// Every character of output passes through here into the folding writer.
        /// </summary>
        private void WriteChar (char c)
        {
            textWriter.Write (c);
        }
        
    } // end of class

} // end of namespace
