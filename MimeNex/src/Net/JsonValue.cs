using System;
using System.Collections.Generic;
using System.Linq;

namespace MimeNex.Net {
    /// <summary>
    /// Represents JSON value.
    /// </summary>
    public class JsonValue {
        /// <summary>
        /// Represents JSON null.
        /// </summary>
        public static JsonValue Null = new JsonValue(JsonValueType.Null, null);

        /// <summary>
        /// Gets the type of this JSON value.
        /// </summary>
        public JsonValueType Type { get; private set; }

        /// <summary>
        /// Private, so values are only built through the implicit conversions and Null; Type always
        /// matches the runtime type held in Value.
        /// </summary>
        private JsonValue(JsonValueType type, object value) {
            this.Type = type;
            this.Value = value;
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonObject"/> to <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <param name="obj">JSON object</param>
        /// <returns>JSON value</returns>
        public static implicit operator JsonValue(JsonObject obj) {
            return new JsonValue(JsonValueType.Object, obj);
        }

        /// <summary>
        /// Converts from array of <see cref="MimeNex.Net.JsonValue"/> to <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <param name="array">Array</param>
        /// <returns>JSON value</returns>
        public static implicit operator JsonValue(JsonValue[] array) {
            // A null array still yields an Array-typed value holding null, which ToArray and
            // ToList then read as empty.
            return new JsonValue(JsonValueType.Array, array != null ? new List<JsonValue>(array) : null);
        }

        /// <summary>
        /// Converts from <see cref="System.Collections.Generic.List{MimeNex.Net.JsonValue}"/> to <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <param name="array">Array</param>
        /// <returns>JSON value</returns>
        public static implicit operator JsonValue(List<JsonValue> array) {
            return new JsonValue(JsonValueType.Array, array);
        }

        /// <summary>
        /// Converts from <see cref="System.Int32"/> to <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <param name="number">Number</param>
        /// <returns>JSON value</returns>
        public static implicit operator JsonValue(int number) {
            return new JsonValue(JsonValueType.Number, (double)number);
        }

        /// <summary>
        /// Converts from <see cref="System.Double"/> to <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <param name="number">Number</param>
        /// <returns>JSON value</returns>
        public static implicit operator JsonValue(double number) {
            return new JsonValue(JsonValueType.Number, number);
        }

        /// <summary>
        /// Converts from <see cref="System.String"/> to <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <param name="str">String</param>
        /// <returns>JSON value</returns>
        public static implicit operator JsonValue(string str) {
            return new JsonValue(JsonValueType.String, str);
        }

        /// <summary>
        /// Converts from <see cref="System.Boolean"/> to <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <param name="boolean">Boolean</param>
        /// <returns>JSON value</returns>
        public static implicit operator JsonValue(bool boolean) {
            return new JsonValue(JsonValueType.Boolean, boolean);
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to <see cref="MimeNex.Net.JsonObject"/>.
        /// </summary>
        /// <returns>JSON object</returns>
        public JsonObject ToObject() {
            // A null payload reads as an empty object. A value of another type throws
            // InvalidCastException here.
            return Value != null ? (JsonObject)Value : new JsonObject();
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to array of <see cref="MimeNex.Net.JsonValue"/>.
        /// </summary>
        /// <returns>JSON value</returns>
        public JsonValue[] ToArray() {
            // This copies the list, so changing the returned array does not change this value.
            return Value != null ? ((List<JsonValue>)Value).ToArray() : new JsonValue[0];
        }

        public T[] ToArray<T>() {
            return ToList<T>().ToArray();
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to <see cref="System.Collections.Generic.List{MimeNex.Net.JsonValue}"/>.
        /// </summary>
        /// <returns>JSON value</returns>
        public List<JsonValue> ToList() {
            // This returns the stored list itself, not a copy, so adding to it changes this value.
            return Value != null ? (List<JsonValue>)Value : new List<JsonValue>();
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to <see cref="System.Collections.Generic.List{T}"/>.
        /// </summary>
        /// <returns>JSON value</returns>
        public List<T> ToList<T>() {
            // Each item's raw payload goes through Convert.ChangeType, so a Number (double) can
            // come out as int, and a null payload fails for value types.
            return ToList().ConvertAll(item => (T)Convert.ChangeType(item.Value, typeof(T)));
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to <see cref="System.Int32"/>.
        /// </summary>
        /// <returns>Number</returns>
        public int ToInt32() {
            // Convert.ToInt32 rounds a double to the nearest even value, so 2.5 gives 2 and 3.5
            // gives 4.
            return Convert.ToInt32(Value);
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to <see cref="System.Double"/>.
        /// </summary>
        /// <returns>Number</returns>
        public double ToDouble() {
            return Convert.ToDouble(Value);
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to <see cref="System.String"/>.
        /// </summary>
        /// <returns>String</returns>
        public override string ToString() {
            // Null gives an empty string, so a null string value is written as "" and not as null.
            return Value != null ? Convert.ToString(Value) : string.Empty;
        }

        /// <summary>
        /// Converts from <see cref="MimeNex.Net.JsonValue"/> to <see cref="System.Boolean"/>.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool ToBoolean() {
            return Convert.ToBoolean(Value);
        }

        public object Value { get; private set; }
    }
}
