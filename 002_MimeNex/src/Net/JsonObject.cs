using System.Collections.Generic;

namespace MimeNex.Net {
    /// <summary>
    /// Represents a JSON object: names mapped to JSON values, enumerated in the order they were added.
    /// </summary>
    public class JsonObject : Dictionary<string, JsonValue> {
    }
}
