/*
 * Holds one response of a multistatus reply: its href as Path and its properties keyed by element
 * local name. GetPropery gives null for a missing property.
 */
using System.Collections.Generic;

namespace MimeNex.Scheduling.CalDav {
	public class CalDavResource {
		public CalDavResource() {
			this.Path = "";
			this.Properties = new Dictionary<string, string>();
		}

		public string Path { get; set; }

		public Dictionary<string, string> Properties { get; private set; }

		public string GetPropery(string propertyName) {
			string value;
			if (Properties.TryGetValue(propertyName, out value)) {
				return value;
			}
			return null;
		}
	}
}
