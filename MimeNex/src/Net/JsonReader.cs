/*
 * Parses one JSON document from a stream by recursive descent, with a single character of
 * lookahead via Peek. ReadValue dispatches on the next non-space character to the object, array,
 * string, literal or number readers, which call back into ReadValue for nested values. Expect and
 * ReadChar consume required characters and turn a mismatch or an early end into a FormatException.
 * Read succeeds only if nothing but whitespace follows the value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MimeNex.Net {
    /// <summary>
    /// Represents a reader of JSON values.
    /// </summary>
    public class JsonReader : IDisposable
    {
        private TextReader _textReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeNex.Net.JsonReader"/> class.
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="encoding">Encoding</param>
        public JsonReader(Stream stream, Encoding encoding)
        {
            // The reader owns the StreamReader, and disposing it also closes the stream passed in.
            _textReader = new StreamReader(stream, encoding);
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            _textReader.Dispose();
        }

        /// <summary>
        /// Reads a JSON value.
        /// </summary>
        /// <returns>JSON value</returns>
        /// <exception cref="FormatException">The text is not valid JSON.</exception>
        public JsonValue Read()
        {
            var value = ReadValue();
            SkipWhiteSpace();
            if (_textReader.Peek() != -1)
            {
                // e.g. "1 2" parses 1 and then throws here.
                throw new FormatException("Unexpected text after the JSON value.");
            }
            return value;
        }

        private JsonValue ReadValue()
        {
            SkipWhiteSpace();
            // Peek gives -1 at end of input, which falls to ReadNumber and fails there, so empty
            // input throws "Invalid JSON value.".
            switch (_textReader.Peek())
            {
                case '{':
                    return ReadObject();
                case '[':
                    return ReadArray();
                case '"':
                    return ReadString();
                case 't':
                    ReadLiteral("true");
                    // These returns rely on JsonValue's implicit conversions from bool, double,
                    // string and the list.
                    return true;
                case 'f':
                    ReadLiteral("false");
                    return false;
                case 'n':
                    ReadLiteral("null");
                    return JsonValue.Null;
                default:
                    // Any other character, including a stray '}' or ']', ends up here and is
                    // rejected by the number parse.
                    return ReadNumber();
            }
        }

        private JsonObject ReadObject()
        {
            var obj = new JsonObject();
            Expect('{');
            SkipWhiteSpace();
            if (_textReader.Peek() == '}')
            {
                _textReader.Read();
                return obj;
            }
            while (true)
            {
                SkipWhiteSpace();
                // Member names must be strings; a trailing comma such as {"a":1,} fails here
                // because ReadString expects a quote.
                var name = ReadString();
                SkipWhiteSpace();
                Expect(':');
                // A repeated name keeps the last value.
                obj[name] = ReadValue();
                SkipWhiteSpace();
                if (_textReader.Peek() == ',')
                {
                    _textReader.Read();
                    continue;
                }
                Expect('}');
                return obj;
            }
        }

        private List<JsonValue> ReadArray()
        {
            var array = new List<JsonValue>();
            Expect('[');
            SkipWhiteSpace();
            if (_textReader.Peek() == ']')
            {
                _textReader.Read();
                return array;
            }
            while (true)
            {
                // After a comma another value is required, so [1,] fails when ReadValue meets ']'.
                array.Add(ReadValue());
                SkipWhiteSpace();
                if (_textReader.Peek() == ',')
                {
                    _textReader.Read();
                    continue;
                }
                Expect(']');
                return array;
            }
        }

        private string ReadString()
        {
            Expect('"');
            var sb = new StringBuilder();
            while (true)
            {
                var c = ReadChar();
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    // Other characters, including raw control characters, are copied as they are.
                    sb.Append(c);
                    continue;
                }
                c = ReadChar();
                switch (c)
                {
                    case '"':
                    case '\\':
                    case '/':
                        sb.Append(c);
                        break;
                    case 'b':
                        sb.Append('\b');
                        break;
                    case 'f':
                        sb.Append('\f');
                        break;
                    case 'n':
                        sb.Append('\n');
                        break;
                    case 'r':
                        sb.Append('\r');
                        break;
                    case 't':
                        sb.Append('\t');
                        break;
                    case 'u':
                        var hex = new string(new[] { ReadChar(), ReadChar(), ReadChar(), ReadChar() });
                        sb.Append((char)int.Parse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
                        break;
                    default:
                        throw new FormatException("Invalid escape sequence in a JSON string.");
                }
            }
        }

        private JsonValue ReadNumber()
        {
            var sb = new StringBuilder();
            // Characters from the number set are collected greedily and double.TryParse with the
            // invariant culture decides validity, e.g. "-1.5e3" gives -1500 and a lone "-" throws.
            while ("+-0123456789.eE".IndexOf((char)_textReader.Peek()) != -1 && _textReader.Peek() != -1)
            {
                sb.Append((char)_textReader.Read());
            }
            double number;
            if (!double.TryParse(sb.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("Invalid JSON value.");
            }
            return number;
        }

        private void ReadLiteral(string literal)
        {
            // The first character was only peeked, so the whole word including it is matched;
            // "trux" fails at 'x'.
            foreach (var c in literal)
            {
                Expect(c);
            }
        }

        private void Expect(char expected)
        {
            if (ReadChar() != expected)
            {
                throw new FormatException("'" + expected + "' expected in JSON text.");
            }
        }

        private char ReadChar()
        {
            var c = _textReader.Read();
            if (c == -1)
            {
                // Used wherever a character is required, so truncated input such as an unclosed
                // string always ends in this exception.
                throw new FormatException("Unexpected end of JSON text.");
            }
            return (char)c;
        }

        private void SkipWhiteSpace()
        {
            while (_textReader.Peek() != -1 && char.IsWhiteSpace((char)_textReader.Peek()))
            {
                _textReader.Read();
            }
        }
    }
}
