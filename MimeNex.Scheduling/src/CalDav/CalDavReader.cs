/*
 * Parses a WebDAV multistatus XML reply into CalDavResource objects, streaming through it with an
 * XmlReader that ignores comments, processing instructions and whitespace. ReadMultistatus walks
 * the elements in order and hands each prop element to ReadProp, which leaves the reader past that
 * prop. Disposing closes the XmlReader and the wrapped TextReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MimeNex.Scheduling.CalDav {

	public class CalDavReader : IDisposable {
		private TextReader textReader;
		private XmlReader xmlReader;

		public CalDavReader(string str)
			: this(new StringReader(str)) {
		}

		public CalDavReader(Stream stream)
			: this(stream, new UTF8Encoding(false)) {
		}

		public CalDavReader(Stream stream, Encoding encoding)
			: this(new StreamReader(stream, encoding)) {
		}

		public CalDavReader(TextReader textReader) {
			var settings = new XmlReaderSettings() {
			  IgnoreComments = true,
			  IgnoreProcessingInstructions = true,
			  IgnoreWhitespace = true
			};

			this.textReader = textReader;
			this.xmlReader = XmlReader.Create(textReader, settings);
		}

		public void Dispose() {
			xmlReader.Close();
			textReader.Dispose();
		}

		public List<CalDavResource> ReadMultistatus() {
			var resources = new List<CalDavResource>();
			CalDavResource resource = null;
			var skipped = false;

			// After a skip the reader already stands on the next node, which is not read past.
			while (skipped || xmlReader.Read()) {
				skipped = false;
				if (xmlReader.IsStartElement()) {
				  var name = xmlReader.LocalName;
					switch (name) {
					case "multistatus":
					case "propstat":
					case "status":
						break;

					case "response":
						// A resource is stored only when the next response starts or the document
						// ends, which is why the last one is added after the loop.
						if (resource != null) {
							resources.Add(resource);
						}
						resource = new CalDavResource();
						break;

					case "href":
						xmlReader.Read();
						resource.Path = xmlReader.ReadString();
						break;

					case "prop":
						foreach (var kv in ReadProp()) {
							// Properties from every propstat, whatever its status, go into one
							// dictionary keyed by local name, so a name that appears twice throws.
							resource.Properties.Add(kv.Key, kv.Value);
						}
						break;

					default:
						xmlReader.Skip();
						skipped = true;
						break;
					}
				}
			}

			if (resource != null) {
				resources.Add(resource);
			}

			return resources;
		}

		private Dictionary<string, string> ReadProp() {
			var properties = new Dictionary<string, string>();

			xmlReader.Read();
			while (xmlReader.IsStartElement()) {
				// Empty property elements, as a 404 propstat lists them, are not recorded, so
				// GetPropery returns null for them.
				if (xmlReader.IsEmptyElement) {
					xmlReader.Read();
				}
				else {
				  var name = xmlReader.LocalName;
				  var value = "";
				  xmlReader.Read();
					// A property holding child elements is stored as their local names joined by
					// "; ". For example, resourcetype containing collection and calendar gives
					// "collection; calendar". Skip moves from sibling to sibling until the depth
					// drops at the property's end tag.
					if (xmlReader.IsStartElement()) {
					  var names = new List<string>();
					  var depth = xmlReader.Depth;
						do {
							names.Add(xmlReader.LocalName);
							xmlReader.Skip();
						} while (xmlReader.Depth == depth);
						value = string.Join("; ", names.ToArray());
					}
					else {
						value = xmlReader.ReadString();
					}
					xmlReader.Read();
					properties.Add(name, value);
				}
			}

			return properties;
		}
	}
}
