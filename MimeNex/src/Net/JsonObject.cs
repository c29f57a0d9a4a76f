using System.Collections.Generic;

namespace MimeNex.Net {
    /// <summary>
    /// Represents a JSON object: names mapped to JSON values.
    /// </summary>
    public class JsonObject : Dictionary<string, JsonValue> {
    }
}
