/*
 * Talks to one CalDAV collection over HTTP, resolving each request path against a base URI and
 * adding the stored Authorization header when one is set. Listing methods build an XML body with
 * CalDavWriter and send it as PROPFIND or REPORT. CalDavReader turns a 207 reply into
 * CalDavResource objects, and private helpers filter those by content type into paths, ETags or
 * parsed calendars. Single objects are read with GET and ICalendarReader, or serialized with
 * ICalendarWriter and sent as a conditional PUT; DELETE is conditional too. Authentication must be
 * set before the requests it should cover.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MimeNex.Scheduling.CalDav {

	using MimeNex.Scheduling.ICalendar;

	public class CalDavClient {
		/// <summary>
		/// Only a reply with this WebDAV Multi-Status code is parsed for resources.
		/// </summary>
		private const int MultiStatusCode = 207;
		private Uri baseUri;
		private Encoding encoding;
		/// <summary>
		/// Empty until SetBasicAuth or SetOAuth runs, and while empty no Authorization header is
		/// sent; a later call replaces the earlier value.
		/// </summary>
		private string authHeader;

		public CalDavClient(string url)
			: this(url, new UTF8Encoding(false)) {
		}

		public CalDavClient(string url, Encoding encoding) {
			// Trailing slashes are trimmed and exactly one is added, so the base always ends in a
			// slash. Without it, resolving a relative name would replace the last segment: a base
			// path /cal would turn a.ics into /a.ics instead of /cal/a.ics.
			this.baseUri = new Uri(url.TrimEnd('/') + "/");
			this.encoding = encoding;
			this.authHeader = "";
			// Never read, so requests use the HttpWebRequest default timeout.
			this.Timeout = 30;
		}

		public int Timeout { get; set; }

		public void SetBasicAuth(string username, string password) {
			// The credentials are joined with a colon, turned into ISO-8859-1 bytes and
			// Base64-encoded to form the Basic scheme value.
			this.authHeader = "Basic " +
				Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
		}

		public void SetOAuth(string token) {
			this.authHeader = "Bearer " + token;
		}

		/// <summary>
		/// Check whether WebDAV is supported
		/// </summary>
		public bool CheckWebDavSupport() {
			return (GetDavHeader() != null);
		}

		/// <summary>
		/// Check whether CalDAV is supported
		/// </summary>
		public bool CheckCalDavSupport() {
			// The OPTIONS reply's DAV header lists compliance classes, and a plain substring test
			// for calendar-access decides CalDAV support. A failed request counts as unsupported.
			string dav = GetDavHeader();
			return (dav != null && dav.Contains("calendar-access"));
		}

		private string GetDavHeader() {
			try {
				using (var response = SendRequest("OPTIONS", "")) {
					if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent) {
						return response.Headers["DAV"];
					}
				}
			}
			catch (WebException ex) {
				// The empty using only closes the error response, if there is one; any HTTP error
				// then falls through to null.
				using (var response = ex.Response as HttpWebResponse) {
				}
			}
			return null;
		}

		/// <summary>
		/// Get the ctag that manages the synchronization of the calendar collection
		/// </summary>
		public string GetCTag() {
			// Depth 0 asks about the collection alone, so the first resource is the collection and
			// its getctag is the answer. An empty list, from a non-207 reply, gives null.
			var resources = GetResources(new string[] { "getctag" }, 0);
			if (resources.Count == 0) {
				return null;
			}
			return resources[0].GetPropery("getctag");
		}

		/// <summary>
		/// Get the etag that manages the synchronization of the ics file
		/// </summary>
		public string GetETag(string path) {
			try {
				// HEAD returns headers without a body. The ETag is kept without its surrounding
				// quotes, e.g. "42" becomes 42, which is the form SendPutRequest and
				// SendDeleteRequest expect back.
				using (var response = SendRequest("HEAD", path)) {
					if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent) {
						var eTag = response.Headers["ETag"];
						if (eTag != null) {
							return eTag.Trim('\"');
						}
					}
				}
			}
			catch (WebException ex) {
				using (var response = ex.Response as HttpWebResponse) {
				}
			}
			return null;
		}

		/// <summary>
		/// Get pathes of all calendar
		/// </summary>
		public List<string> GetCalendarPathes() {
			return GetCalendarPathes(GetResources(new string[] { "getcontenttype" }));
		}

		/// <summary>
		/// Get pathes of the calendar between startTime and endTime
		/// </summary>
		public List<string> GetCalendarPathes(DateTime startTime, DateTime endTime) {
			return GetCalendarPathes(GetResources(new string[] { "getcontenttype" }, startTime, endTime));
		}

		/// <summary>
		/// Keeps only resources whose content type contains text/calendar, which leaves out any
		/// non-calendar members, and leaves out the collection itself, which some servers also
		/// give that content type.
		/// </summary>
		private List<string> GetCalendarPathes(List<CalDavResource> resources) {
			var pathes = new List<string>();

			foreach (var resource in resources) {
				var contentType = resource.GetPropery("getcontenttype");
				if (contentType != null && contentType.Contains("text/calendar") && resource.Path != baseUri.AbsolutePath) {
					pathes.Add(resource.Path);
				}
			}

			return pathes;
		}

		/// <summary>
		/// Get ics file path and etag pairs of all calendar
		/// </summary>
		public Dictionary<string, string> GetCalendarETags() {
			return GetCalendarETags(GetResources(new string[] { "getcontenttype", "getetag" }));
		}

		/// <summary>
		/// Get ics file path and etag pairs of the calendar between startTime and endTime
		/// </summary>
		public Dictionary<string, string> GetCalendarETags(DateTime startTime, DateTime endTime) {
			return GetCalendarETags(GetResources(new string[] { "getcontenttype", "getetag" }, startTime, endTime));
		}

		/// <summary>
		/// Get ics file path and etag pairs of the calendar in the specified pathes
		/// </summary>
		public Dictionary<string, string> GetCalendarETags(IEnumerable<string> pathes) {
			return GetCalendarETags(GetResources(pathes, new string[] { "getcontenttype", "getetag" }));
		}

		private Dictionary<string, string> GetCalendarETags(List<CalDavResource> resources) {
			var eTags = new Dictionary<string, string>();

			foreach (var resource in resources) {
				var contentType = resource.GetPropery("getcontenttype");
				// Uses the same filter as the path listing. Resources without a getetag are left
				// out, and Dictionary.Add throws if the reply lists one href twice.
				if (contentType != null && contentType.Contains("text/calendar") && resource.Path != baseUri.AbsolutePath) {
				  var eTag = resource.GetPropery("getetag");
				  if (eTag != null) {
				    eTags.Add(resource.Path, eTag.Trim('\"'));
				  }
				}
			}

			return eTags;
		}

		/// <summary>
		/// Get the calendar object of the specified path
		/// </summary>
		public ICalendarObject GetCalendar(string path) {
			// Only a 200 reply with a text/calendar content type is parsed. Any other success
			// status or type returns null, while HTTP errors surface as WebException from
			// GetResponse.
			using (var response = SendRequest("GET", path)) {
				if (response.StatusCode == HttpStatusCode.OK) {
					if (response.ContentType.Contains("text/calendar")) {
						using (var reader = new ICalendarReader(response.GetResponseStream(), encoding)) {
							return reader.Read();
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Save the calendar object to new path
		/// </summary>
		public bool AddCalendar(ref string path, ICalendarObject calendar) {
			// Without a path, the name becomes the first event's Uid, or a new GUID when there is
			// no event, plus .ics. For example, Uid abc gives abc.ics, which SetCalendar turns
			// into /cal/abc.ics for a base path /cal/. The chosen path is returned through ref.
			if (string.IsNullOrEmpty(path)) {
				var ev = calendar.GetFirstEvent();
				path = (ev != null) ? ev.Uid : Guid.NewGuid().ToString();
				path += ".ics";
			}

			// A null ETag makes the PUT carry If-None-Match: *, so it only creates and never
			// overwrites an existing object.
			return SetCalendar(ref path, calendar, null);
		}

		/// <summary>
		/// Save the calendar object to the specified path
		/// </summary>
		public bool UpdateCalendar(string path, ICalendarObject calendar, string eTag = "*") {
			// The default * sends If-Match: *, which lets the PUT replace whatever exists at the
			// path. If nothing is there, it fails with 412 and returns false.
			return SetCalendar(ref path, calendar, eTag);
		}

		private bool SetCalendar(ref string path, ICalendarObject calendar, string eTag) {
			// A relative name is resolved inside the collection, and a path starting with / is
			// kept as is. The resolved path reaches the caller through ref even if the PUT then
			// fails.
			if (!path.StartsWith("/")) {
				path = new Uri(baseUri, path).AbsolutePath;
			}

			byte[] bytes;
			// The body is serialized to memory first, so its byte count is known for ContentLength
			// before the request stream opens.
			using (var stream = new MemoryStream()) {
				using (var writer = new ICalendarWriter(stream, encoding)) {
					writer.Write(calendar);
					writer.Flush();
					bytes = stream.ToArray();
				}
			}

			try {
				using (var response = SendPutRequest(path, "text/calendar", bytes, eTag)) {
					// A Location header can move the object. An absolute path is taken directly, a
					// full URI under the base URI is reduced to its path, and anything else keeps
					// the requested path.
					var newPath = response.Headers["Location"];
					if (newPath != null) {
						if (newPath.StartsWith("/")) {
							path = newPath;
						}
						else if (newPath.StartsWith(this.baseUri.AbsoluteUri)) {
							path = new Uri(newPath).AbsolutePath;
						}
					}

					// A create succeeds only with 201. An update succeeds with 200 or 204, or with
					// 201 from servers that answer every PUT with it.
					if (string.IsNullOrEmpty(eTag)) {
						return (response.StatusCode == HttpStatusCode.Created);
					}
					else {
						return ((response.StatusCode == HttpStatusCode.OK) || (response.StatusCode == HttpStatusCode.NoContent) || (response.StatusCode == HttpStatusCode.Created));
					}
				}
			}
			catch (WebException ex) {
				using (var response = ex.Response as HttpWebResponse) {
					// 412 means the If-Match or If-None-Match condition failed: the object
					// changed, was missing, or already existed. That case is reported as false,
					// and every other error is rethrown.
					if (response != null && response.StatusCode == HttpStatusCode.PreconditionFailed) {
						return false;
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Remove the calendar object of the specified path
		/// </summary>
		public bool RemoveCalendar(string path, string eTag = "*") {
			try {
				// A 404 or 412 error returns false, other HTTP errors are rethrown, and a
				// non-error status outside 200, 202 and 204 also gives false.
				using (var response = SendDeleteRequest(path, eTag)) {
					return (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.NoContent);
				}
			}
			catch (WebException ex) {
				using (var response = ex.Response as HttpWebResponse) {
					if (response != null) {
						if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.PreconditionFailed) {
							return false;
						}
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Get the calendar objects of all calendar
		/// </summary>
		public Dictionary<string, ICalendarObject> GetCalendars() {
			return GetCalendars(GetResources(new string[] { "getcontenttype", "calendar-data" }));
		}

		/// <summary>
		/// Get the calendar object between startTime and endTime
		/// </summary>
		public Dictionary<string, ICalendarObject> GetCalendars(DateTime startTime, DateTime endTime) {
			return GetCalendars(GetResources(new string[] { "getcontenttype", "calendar-data" }, startTime, endTime));
		}

		/// <summary>
		/// Get the calendar object of the specified path
		/// </summary>
		public Dictionary<string, ICalendarObject> GetCalendars(IEnumerable<string> pathes) {
			return GetCalendars(GetResources(pathes, new string[] { "getcontenttype", "calendar-data" }));
		}

		private Dictionary<string, ICalendarObject> GetCalendars(List<CalDavResource> resources) {
			var calendars = new Dictionary<string, ICalendarObject>();

			foreach (var resource in resources) {
				var contentType = resource.GetPropery("getcontenttype");
				// Each object with calendar-data is parsed into the map under its href, and
				// resources whose data was not returned are left out. A repeated href makes
				// Dictionary.Add throw.
				if (contentType != null && contentType.IndexOf("text/calendar") != -1) {
				  var calendarData = resource.GetPropery("calendar-data");
				  if (calendarData != null) {
				    using (var reader = new ICalendarReader(calendarData)) {
				      calendars.Add(resource.Path, reader.Read());
				    }
				  }
				}
			}

			return calendars;
		}

		/// <summary>
		/// PROPFIND on the collection: depth 1 covers the collection and its direct members, while
		/// depth 0 covers only the collection.
		/// </summary>
		private List<CalDavResource> GetResources(IEnumerable<string> properties, int depth = 1) {
			using (var stream = new MemoryStream()) {
				using (var writer = new CalDavWriter(stream, encoding)) {
					writer.WritePropfind(properties);
					writer.Flush();
					using (var response = SendXmlRequest("PROPFIND", baseUri.AbsolutePath, depth, stream.ToArray())) {
						return GetResources(response);
					}
				}
			}
		}

		/// <summary>
		/// REPORT carrying CalDavWriter's time-range event query, applied to the collection's
		/// direct members.
		/// </summary>
		private List<CalDavResource> GetResources(IEnumerable<string> properties, DateTime startTime, DateTime endTime) {
			using (var stream = new MemoryStream()) {
				using (var writer = new CalDavWriter(stream, encoding)) {
					writer.WriteEventQuery(properties, startTime, endTime);
					writer.Flush();
					using (var response = SendXmlRequest("REPORT", baseUri.AbsolutePath, 1, stream.ToArray())) {
						return GetResources(response);
					}
				}
			}
		}

		private List<CalDavResource> GetResources(IEnumerable<string> pathes, IEnumerable<string> properties) {
			using (var stream = new MemoryStream()) {
				using (var writer = new CalDavWriter(stream, encoding)) {
					writer.WriteMultiget(pathes, properties);
					writer.Flush();
					using (var response = SendXmlRequest("REPORT", baseUri.AbsolutePath, 1, stream.ToArray())) {
						return GetResources(response);
					}
				}
			}
		}

		private List<CalDavResource> GetResources(HttpWebResponse response) {
			// A non-error reply other than 207 yields an empty list instead of throwing.
			if ((int)response.StatusCode == MultiStatusCode) {
				using (var stream = response.GetResponseStream()) {
					using (var reader = new CalDavReader(stream, encoding)) {
						return reader.ReadMultistatus();
					}
				}
			}

			return new List<CalDavResource>();
		}

		private HttpWebResponse SendRequest(string method, string path) {
			var request = CreateRequest(path);
			request.Method = method;

			if (this.authHeader != "") {
				request.Headers.Add("Authorization", authHeader);
			}

			return (HttpWebResponse)request.GetResponse();
		}

		private HttpWebResponse SendPutRequest(string path, string contentType, byte[] contentBytes, string eTag) {
			var request = CreateRequest(path);
			request.Method = "PUT";
			request.ContentType = contentType + "; charset=" + this.encoding.WebName;
			request.ContentLength = contentBytes.Length;

			if (this.authHeader != "") {
				request.Headers.Add("Authorization", authHeader);
			}

			// If-None-Match: * makes the server refuse the PUT when the target already exists.
			if (string.IsNullOrEmpty(eTag)) {
				request.Headers.Add("If-None-Match", "*");
			}
			else {
				// ETags are kept without their quotes, so they are quoted again here.
				request.Headers.Add("If-Match", eTag == "*" ? eTag : "\"" + eTag + "\"");
			}

			using (var stream = request.GetRequestStream()) {
				stream.Write(contentBytes, 0, contentBytes.Length);
			}

			return (HttpWebResponse)request.GetResponse();
		}

		private HttpWebResponse SendDeleteRequest(string path, string eTag) {
			var request = CreateRequest(path);
			request.Method = "DELETE";

			if (this.authHeader != "") {
				request.Headers.Add("Authorization", authHeader);
			}
			request.Headers.Add("If-Match", eTag == "*" ? eTag : "\"" + eTag + "\"");

			return (HttpWebResponse)request.GetResponse();
		}

		private HttpWebResponse SendXmlRequest(string method, string path, int depth, byte[] contentBytes) {
			var request = CreateRequest(path);
			request.Method = method;
			request.ContentType = "text/xml; charset=" + this.encoding.WebName;
			request.ContentLength = contentBytes.Length;
			// Depth tells the server how far below the target URI the PROPFIND or REPORT applies.
			request.Headers.Add("Depth", depth.ToString());

			if (this.authHeader != "") {
				request.Headers.Add("Authorization", authHeader);
			}

			using (var stream = request.GetRequestStream()) {
				stream.Write(contentBytes, 0, contentBytes.Length);
			}

			return (HttpWebResponse)request.GetResponse();
		}

		private HttpWebRequest CreateRequest(string path) {
			// A path starting with / replaces the base URI's path, while a relative name resolves
			// inside it.
			var request = (HttpWebRequest)HttpWebRequest.Create(new Uri(this.baseUri, path).AbsoluteUri);
			request.UserAgent = "CalDavClient";
			return request;
		}
	}
}
