/*
 * Serializes a JsonValue tree to compact JSON text, writing into either a StringBuilder or a
 * stream in a chosen encoding. Write dispatches on the value's Type and recurses through objects
 * and arrays, so nested values are written depth first with no whitespace between tokens. When
 * writing to a stream, text is buffered by the StreamWriter, so Flush or Dispose must run before
 * the stream holds the complete output.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace MimeNex.Net {
    /// <summary>
    /// Represents a writer of JSON values.
    /// </summary>
    public class JsonWriter : IDisposable
    {
        private TextWriter _textWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeNex.Net.JsonWriter"/> class.
        /// </summary>
        /// <param name="stringBuilder">String builder</param>
        public JsonWriter(StringBuilder stringBuilder)
        {
            _textWriter = new StringWriter(stringBuilder);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeNex.Net.JsonWriter"/> class.
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="encoding">Encoding</param>
        public JsonWriter(Stream stream, Encoding encoding)
        {
            _textWriter = new StreamWriter(stream, encoding);
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            Flush();
            // Disposing the StreamWriter also disposes the stream passed to the constructor, so
            // callers cannot keep using that stream afterwards.
            _textWriter.Dispose();
        }

        /// <summary>
        /// Clears all buffers.
        /// </summary>
        public void Flush()
        {
            _textWriter.Flush();
        }

        /// <summary>
        /// Writes a JSON value.
        /// </summary>
        /// <param name="value">JSON value</param>
        public void Write(JsonValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            switch (value.Type)
            {
                case JsonValueType.Object:
                    // ToObject turns a null payload into an empty JsonObject, so such a value is
                    // written as {} rather than null.
                    WriteObject(value.ToObject());
                    break;
                case JsonValueType.Array:
                    // ToList turns a null payload into an empty list, so such a value is written
                    // as [].
                    WriteArray(value.ToList());
                    break;
                case JsonValueType.Number:
                    // Int32 values were stored as double, so they take the same path; 3 is written
                    // as 3, not 3.0.
                    WriteNumber(value.ToDouble());
                    break;
                case JsonValueType.String:
                    // ToString returns an empty string for a null payload, so a null string value
                    // is written as "".
                    WriteString(value.ToString());
                    break;
                case JsonValueType.Boolean:
                    WriteBoolean(value.ToBoolean());
                    break;
                case JsonValueType.Null:
                    WriteNull();
                    break;
            }
        }

        private void WriteObject(JsonObject obj)
        {
            _textWriter.Write('{');
            var index = 0;
            foreach (var pair in obj)
            {
                // index++ > 0 is false only for the first pair, so commas fall between pairs and
                // never before the first or after the last.
                if (index++ > 0)
                {
                    _textWriter.Write(',');
                }
                WriteString(pair.Key);
                _textWriter.Write(':');
                // Values go back through Write, so a null value inside the object throws
                // ArgumentNullException.
                Write(pair.Value);
            }
            _textWriter.Write('}');
        }

        private void WriteArray(List<JsonValue> array)
        {
            _textWriter.Write('[');
            var index = 0;
            foreach (var item in array)
            {
                if (index++ > 0)
                {
                    _textWriter.Write(',');
                }
                Write(item);
            }
            _textWriter.Write(']');
        }

        private void WriteNumber(double number)
        {
            // Invariant culture keeps the decimal point a dot; a culture that uses commas would
            // turn 1.5 into 1,5 and break the JSON.
            _textWriter.Write(number.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private void WriteString(string str)
        {
            _textWriter.Write('"');
            foreach (var c in str)
            {
                switch (c)
                {
                    case '"':
                        _textWriter.Write("\\\"");
                        break;
                    case '\\':
                        _textWriter.Write("\\\\");
                        break;
                    case '\b':
                        _textWriter.Write("\\b");
                        break;
                    case '\f':
                        _textWriter.Write("\\f");
                        break;
                    case '\n':
                        _textWriter.Write("\\n");
                        break;
                    case '\r':
                        _textWriter.Write("\\r");
                        break;
                    case '\t':
                        _textWriter.Write("\\t");
                        break;
                    default:
                        if (c <= '\u001f')
                        {
                            _textWriter.Write("\\u");
                            _textWriter.Write(((int)c).ToString("X4"));
                        }
                        else
                        {
                            // All other characters, non-ASCII included, are written as they are,
                            // leaving their byte form to the writer's encoding.
                            _textWriter.Write(c);
                        }
                        break;
                }
            }
            _textWriter.Write('"');
        }

        private void WriteBoolean(bool boolean)
        {
            _textWriter.Write(boolean ? "true" : "false");
        }

        private void WriteNull()
        {
            _textWriter.Write("null");
        }
    }
}
