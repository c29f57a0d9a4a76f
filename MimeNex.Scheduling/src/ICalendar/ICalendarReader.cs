/*
 * Parses iCalendar text into a tree of components and properties. Every character comes from the
 * given reader wrapped in an UnfoldingReader. Read pulls properties through ReadProperty, which is
 * driven by a small state machine: nextTokenType picks which token reader runs, and each reader
 * sets it from the delimiter it stops at (';', ':', '=', ',' or a newline). ReadComponent nests
 * components on BEGIN and END with a stack. Invalid characters raise a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Reads iCalendar objects from a text stream.
    /// </summary>
    public class ICalendarReader : IDisposable
    {
        #region Fields

        /// <summary>
        /// Every character read goes through ReadChar on this reader, and Dispose disposes it.
        /// </summary>
        private TextReader textReader;
        /// <summary>
        /// This state carries over between ReadProperty calls, so each call resumes where the
        /// previous token stopped. It starts at Name.
        /// </summary>
        private TokenType nextTokenType;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an <see cref="ICalendarReader"/> object.
        /// </summary>
        /// <param name="str">The iCalendar string.</param>
        public ICalendarReader(string str)
            : this(new StringReader(str))
        {
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarReader"/> object.
        /// </summary>
        /// <param name="stream">The iCalendar stream.</param>
        public ICalendarReader(Stream stream)
            : this(stream, Encoding.UTF8)
        {
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarReader"/> object.
        /// </summary>
        /// <param name="stream">The iCalendar stream.</param>
        /// <param name="encoding">The character encoding.</param>
        public ICalendarReader(Stream stream, Encoding encoding)
            : this(new StreamReader(stream, encoding))
        {
        }

        /// <summary>
        /// Constructs an <see cref="ICalendarReader"/> object.
        /// </summary>
        /// <param name="textReader">The text reader.</param>
        public ICalendarReader(TextReader textReader)
        {
            this.textReader = new UnfoldingReader(textReader);
            nextTokenType = TokenType.Name;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            textReader.Dispose();
        }

        /// <summary>
        /// Reads an iCalendar object.
        /// </summary>
        /// <returns>The iCalendar object.</returns>
        /// <exception cref="System.Exception">The iCalendar data contains an invalid character.</exception>
        public ICalendarObject Read()
        {
            // The first property must be BEGIN. Its value is not used, because the component takes
            // its name from the matching END. The ICalendarObject constructor rejects any name but
            // VCALENDAR, so input wrapped in BEGIN:VEVENT/END:VEVENT throws here.
            var pr = ReadProperty();
            if (pr != null && pr.Name == "BEGIN")
            {
                var co = ReadComponent();
                if (co != null)
                {
                    return new ICalendarObject(co);
                }
            }

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The caller has already consumed the opening BEGIN, so the stack starts empty and co is
        /// the outermost component.
        /// </summary>
        private ICalendarComponent ReadComponent()
        {
            var parents = new Stack<ICalendarComponent>();
            var co = new ICalendarComponent();
            ICalendarProperty pr;
            while ((pr = ReadProperty()) != null)
            {
                if (pr.Name == "BEGIN")
                {
                    // A nested BEGIN parks the current component and starts a child. For example,
                    // in VCALENDAR the line BEGIN:VEVENT pushes the calendar, UID lines go on the
                    // event, and END:VEVENT pops back to the calendar.
                    parents.Push(co);
                    co = new ICalendarComponent();
                }
                else if (pr.Name == "END")
                {
                    // The name comes from END, not BEGIN, and the two are not compared, so BEGIN:A
                    // ... END:B yields a component named B.
                    co.Name = pr.Value;
                    if (parents.Count == 0)
                    {
                        // An END with nothing on the stack closes the outermost component.
                        break;
                    }

                    var parent = parents.Pop();
                    parent.Components.Add(co);
                    co = parent;
                }
                else
                {
                    co.Properties.Add(pr);
                }
            }

            // Input that ends before the outermost END discards everything read so far.
            if (pr == null)
            {
                return null;
            }

            return co;
        }

        /// <summary>
        /// Parameter values accumulate until the next parameter name or the value arrives, and only
        /// then is the list stored under its name. A property is complete only when its Value token
        /// is read.
        /// </summary>
        private ICalendarProperty ReadProperty()
        {
            var pr = new ICalendarProperty();
            var parameterName = "";
            List<string> parameterValues = null;
            Token t;
            while ((t = ReadToken()) != null)
            {
                if (t.Type == TokenType.Name)
                {
                    pr.Name = t.Value;
                }
                else if (t.Type == TokenType.ParameterName)
                {
                    if (parameterValues != null)
                    {
                        // Dictionary.Add throws if one property repeats a parameter name, as in
                        // ATTENDEE;ROLE=A;ROLE=B.
                        pr.Parameters.Add(parameterName, parameterValues);
                    }

                    parameterName = t.Value;
                    parameterValues = new List<string>();
                }
                else if (t.Type == TokenType.ParameterValue)
                {
                    // parameterValues is non-null here, because the ParameterValue state is only
                    // entered after '=' in a parameter name.
                    parameterValues.Add(t.Value);
                }
                else if (t.Type == TokenType.Value)
                {
                    if (parameterValues != null)
                    {
                        pr.Parameters.Add(parameterName, parameterValues);
                    }

                    pr.Value = t.Value;
                    return pr;
                }
            }

            // A name or parameters with no ':' before the end of input are dropped.
            return null;
        }

        private Token ReadToken()
        {
            switch (nextTokenType)
            {
                case TokenType.Name:
                    return ReadNameToken();

                case TokenType.ParameterName:
                    return ReadParameterNameToken();

                case TokenType.ParameterValue:
                    return ReadParameterValueToken();

                case TokenType.Value:
                    return ReadValueToken();
            }

            return null;
        }

        /// <summary>
        /// Leading whitespace is skipped while nothing has been gathered, which absorbs leftover
        /// line breaks between properties. Whitespace after the first name character throws.
        /// </summary>
        private Token ReadNameToken()
        {
            var sb = new StringBuilder();
            char c;
            while (ReadChar(out c))
            {
                if (c == ';')
                {
                    nextTokenType = TokenType.ParameterName;
                    break;
                }
                
                if(c == ':')
                {
                    nextTokenType = TokenType.Value;
                    break;
                }

                if (char.IsLetterOrDigit(c) || c == '-')
                {
                    sb.Append(c);
                }
                else if (sb.Length > 0 || !char.IsWhiteSpace(c))
                {
                    throw new Exception("A name token contains an invalid character.");
                }
            }

            // An empty name also yields null, for example at a line starting with ':', and
            // ReadProperty then stops as if input had ended.
            if (sb.Length == 0)
            {
                return null;
            }

            return new Token { Type = TokenType.Name, Value = sb.ToString() };
        }

        /// <summary>
        /// Reads up to '='. Any character other than letters, digits and '-' throws, including ';'
        /// or ':' before an '='.
        /// </summary>
        private Token ReadParameterNameToken()
        {
            var sb = new StringBuilder();
            char c;
            while (ReadChar(out c))
            {
                if (c == '=')
                {
                    nextTokenType = TokenType.ParameterValue;
                    break;
                }

                if (!char.IsLetterOrDigit(c) && c != '-')
                {
                    throw new Exception("A parameter name token contains an invalid character.");
                }

                sb.Append(c);
            }

            if (sb.Length == 0)
            {
                return null;
            }

            return new Token { Type = TokenType.ParameterName, Value = sb.ToString() };
        }

        /// <summary>
        /// A double quote may only open a value at its start, and quote characters are not stored.
        /// Inside quotes, ',' ';' and ':' are kept literally, so "a:b" yields a:b.
        /// </summary>
        private Token ReadParameterValueToken()
        {
            var sb = new StringBuilder();
            var quoted = false;
            char c;
            while (ReadChar(out c))
            {
                if (c == '"')
                {
                    if (sb.Length > 0 && !quoted)
                    {
                        throw new Exception("A parameter value token contains an invalid character.");
                    }

                    quoted = !quoted;
                    continue;
                }

                if (quoted)
                {
                    if (char.IsControl(c) && c != '\t')
                    {
                        throw new Exception("A parameter value token contains an invalid character.");
                    }

                    sb.Append(c);
                }
                else
                {
                    // A comma starts another value for the same parameter, as in MEMBER=x,y.
                    if (c == ',')
                    {
                        nextTokenType = TokenType.ParameterValue;
                        break;
                    }

                    if (c == ';')
                    {
                        nextTokenType = TokenType.ParameterName;
                        break;
                    }
                    
                    if (c == ':')
                    {
                        nextTokenType = TokenType.Value;
                        break;
                    }

                    if (char.IsControl(c) && c != '\t')
                    {
                        throw new Exception("A parameter value token contains an invalid character.");
                    }

                    sb.Append(c);
                }
            }

            // A token is returned even when it is empty.
            return new Token { Type = TokenType.ParameterValue, Value = sb.ToString() };
        }

        /// <summary>
        /// Reads to the end of the line and drops '\r', so CRLF and LF endings give the same value.
        /// Backslash escapes are left in place; ICalendarEvent.GetText decodes them for text
        /// properties.
        /// </summary>
        private Token ReadValueToken()
        {
            var sb = new StringBuilder();
            char c;
            while (ReadChar(out c))
            {
                if (c == '\n')
                {
                    nextTokenType = TokenType.Name;
                    break;
                }

                // Tabs are the only control character allowed in a value.
                if (c != '\r')
                {
                    if (char.IsControl(c) && c != '\t')
                    {
                        throw new Exception("A value token contains an invalid character.");
                    }

                    sb.Append(c);
                }
            }

            return new Token { Type = TokenType.Value, Value = sb.ToString() };
        }

        /// <summary>
        /// Maps the reader's -1 end-of-input result to false.
        /// </summary>
        private bool ReadChar(out char c)
        {
            var value = textReader.Read();
            if (value == -1)
            {
                c = '\0';
                return false;
            }

            c = (char)value;
            return true;
        }
        #endregion

        #region Token Class

        private class Token
        {
            public TokenType Type;
            public string Value;
        }

        /// <summary>
        /// These values mark a token's kind and also serve as the reader's state for what to read
        /// next.
        /// </summary>
        private enum TokenType
        {
            Name,
            ParameterName,
            ParameterValue,
            Value
        }

        #endregion
    }
}
