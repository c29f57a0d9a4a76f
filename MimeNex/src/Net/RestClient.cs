/*
 * Sends JSON or form-encoded HTTP requests through HttpWebRequest and returns the body of a
 * successful response. SendJson and SendForm encode the payload with the client's encoding and
 * pass it to SendRequest. They decode the reply only when ResponseCode is in the 2xx range,
 * returning null otherwise. Headers set through SetRequestHeader persist across calls, while
 * ResponseCode and the response headers are replaced on every request, so they describe only the
 * latest call.
 */
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System;

namespace MimeNex.Net
{
	/// <summary>
	/// RESTfulクライアント
	/// </summary>
	public class RestClient
	{
		private const int BufferSize = 32 * 1024;

		private const string FormContentType = "application/x-www-form-urlencoded";
		private const string JsonContentType = "application/json";

		private string _rootUrl;
		private Encoding _encoding;
		private Dictionary<string, string> _requestHeaders;
		private Dictionary<string, string> _responseHeaders;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RestClient()
			: this(null, new UTF8Encoding(false))
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="encoding">エンコーディング</param>
		public RestClient(Encoding encoding)
			: this(null, encoding)
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="rootUrl">ルートURL</param>
		/// <param name="encoding">エンコーディング</param>
		public RestClient(string rootUrl, Encoding encoding)
		{
			if (encoding == null)
			{
				throw new ArgumentNullException("encoding");
			}
			_rootUrl = rootUrl;
			_encoding = encoding;
			_requestHeaders = new Dictionary<string, string>();
			_responseHeaders = new Dictionary<string, string>();
			// Zero means no response has been received yet.
			this.ResponseCode = 0;
		}

		/// <summary>
		/// レスポンスコード
		/// </summary>
		public int ResponseCode { get; private set; }

		/// <summary>
		/// リクエストヘッダを設定する
		/// </summary>
		/// <param name="name">名称</param>
		/// <param name="value">値</param>
		public void SetRequestHeader(string name, string value)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			// A null value removes the header, so one method both sets and clears it.
			if (value != null)
			{
				_requestHeaders[name] = value;
			}
			else
			{
				_requestHeaders.Remove(name);
			}
		}

		/// <summary>
		/// レスポンスヘッダを取得する
		/// </summary>
		/// <param name="name">名称</param>
		/// <returns>値</returns>
		public string GetResponseHeader(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			string value;
			// The dictionary uses the default string comparer, so the name must match the server's
			// casing exactly; an absent header gives null.
			return _responseHeaders.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>
		/// JSONを送信する
		/// </summary>
		/// <param name="method">メソッド</param>
		/// <param name="url">URL</param>
		/// <param name="value">JSON</param>
		/// <returns>レスポンス</returns>
		public JsonValue SendJson(string method, string url, JsonValue value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			var response = SendRequest(method, url, JsonContentType, JsonContentType, EncodeJson(value));
			// Any non-2xx code gives null, including 3xx because redirects are not followed, and 0
			// when no response arrived.
			return (this.ResponseCode >= 200 && this.ResponseCode <= 299) ? DecodeJson(response) : null;
		}

		/// <summary>
		/// フォームを送信する
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="parameters">パラメータ</param>
		/// <returns>レスポンス</returns>
		public string SendForm(string url, Dictionary<string, string> parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			// No Accept header is sent for forms, and the reply is decoded with the client's
			// encoding whatever charset the server declares.
			var response = SendRequest("POST", url, null, FormContentType, EncodeForm(parameters));
			return (this.ResponseCode >= 200 && this.ResponseCode <= 299) ? _encoding.GetString(response) : null;
		}

		private byte[] EncodeJson(JsonValue value)
		{
			using (var memoryStream = new MemoryStream())
			using (var writer = new JsonWriter(memoryStream, _encoding))
			{
				writer.Write(value);
				writer.Flush();
				return memoryStream.ToArray();
			}
		}

		private JsonValue DecodeJson(byte[] bytes)
		{
			using (var memoryStream = new MemoryStream(bytes))
			using (var reader = new JsonReader(memoryStream, _encoding))
			{
				return reader.Read();
			}
		}

		private byte[] EncodeForm(Dictionary<string, string> parameters)
		{
			var parameterStrings = new List<string>();
			foreach (var parameter in parameters)
			{
				// Only values are escaped, while keys go in as given: a value "a b" under key q
				// becomes q=a%20b. A null value makes EscapeDataString throw.
				parameterStrings.Add(parameter.Key + '=' + Uri.EscapeDataString(parameter.Value));
			}
			return _encoding.GetBytes(string.Join("&", parameterStrings.ToArray()));
		}

		private byte[] SendRequest(string method, string url, string acceptedContentType, string contentType, byte[] contentBytes)
		{
			if (string.IsNullOrEmpty(method))
			{
				throw new ArgumentNullException("method");
			}
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}
			// A root ending in /api/ and the url /items join as .../api/items with a single slash;
			// absolute urls, and relative ones without a leading slash, are used as given.
			if (string.IsNullOrEmpty(_rootUrl) == false && url.StartsWith("/"))
			{
				url = _rootUrl.TrimEnd('/') + url;
			}
			// The previous response's status and headers are dropped first, so a failure without
			// a response leaves none of them behind.
			this.ResponseCode = 0;
			_responseHeaders.Clear();
			var request = (HttpWebRequest)HttpWebRequest.Create(url);
			// A redirect is returned as is, so the caller sees its 3xx status instead of the
			// target's response.
			request.AllowAutoRedirect = false;
			request.Method = method.ToUpper();
			if (string.IsNullOrEmpty(acceptedContentType) == false)
			{
				request.Accept = acceptedContentType;
			}
			foreach (var header in _requestHeaders)
			{
				// Headers.Set replaces an existing value of the same name; restricted headers such
				// as Accept or Content-Type throw here and must go through their own properties.
				request.Headers.Set(header.Key, header.Value);
			}
			if (contentBytes != null && contentBytes.Length != 0)
			{
				if (string.IsNullOrEmpty(contentType))
				{
					throw new ArgumentException("The HTTP request needs a content type.", "contentType");
				}
				request.ContentType = contentType;
				// The charset parameter tells the server how the JSON body was encoded; form
				// bodies are sent without it.
				if (contentType != FormContentType)
				{
					request.ContentType += "; charset=" + _encoding.WebName;
				}
				// ContentLength must be set before GetRequestStream opens the body, and must match
				// the bytes written.
				request.ContentLength = contentBytes.Length;
				using (var requestStream = request.GetRequestStream())
				{
					requestStream.Write(contentBytes, 0, contentBytes.Length);
				}
			}
			try
			{
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					foreach (var key in response.Headers.AllKeys)
					{
						_responseHeaders[key] = response.Headers[key];
					}
					this.ResponseCode = (int)response.StatusCode;
					using (var memoryStream = new MemoryStream())
					using (var responseStream = response.GetResponseStream())
					{
						var buffer = new byte[BufferSize];
						int byteCount;
						// Read returns 0 only at the end of the body, so the loop copies the whole
						// response in chunks of up to 32 KiB.
						while ((byteCount = responseStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							memoryStream.Write(buffer, 0, byteCount);
						}
						return memoryStream.ToArray();
					}
				}
			}
			catch (WebException e)
			{
				MimeNex.Log.Error(this, "The HTTP request failed.", e);
				// For 4xx and 5xx replies GetResponse throws a WebException whose Response still
				// carries the status; the code is kept while that body is discarded.
				using (var response = e.Response as HttpWebResponse)
				{
					if (response != null)
					{
						this.ResponseCode = (int)response.StatusCode;
					}
				}
			}
			// On failure the status code stays 0 when the exception carries no HTTP response, such
			// as a timeout.
			return new byte[0];
		}
	}
}
