using System;

namespace MimeNex.Net
{
  /// <summary>
  /// Structure of a key-value pair found in a JSON doucment.
  /// </summary>
  public enum JsonValueType
  {
    /// <summary>
    /// Value is <c>null</c>.
    /// </summary>
    Null,

    /// <summary>
    /// Value is an object.
    /// </summary>
    Object,

    /// <summary>
    /// Value is an array.
    /// </summary>
    Array,

    /// <summary>
    /// Value is a number.
    /// </summary>
    Number,

    /// <summary>
    /// Value is a string.
    /// </summary>
    String,

    /// <summary>
    /// Value is a boolean.
    /// </summary>
    Boolean
  }
}
