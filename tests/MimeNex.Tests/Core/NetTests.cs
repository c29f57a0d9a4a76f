/*
 * Exercises the network helpers in three tests. A JSON value written by JsonWriter must read back
 * unchanged through JsonReader under a comma-decimal culture. The reader must throw
 * FormatException on broken or trailing text. RestClient must report null and response code 0 when
 * a connection closes without an answer after an earlier success. The REST test runs a small HTTP
 * server on a loopback TcpListener in a background task, which answers one scripted reply per
 * accepted connection.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MimeNex.Net;
using Xunit;

namespace MimeNex.Tests.Core
{
    public class NetTests
    {
        [Fact]
        public void JsonWrittenByWriterReadsBackThroughReader()
        {
            // The culture is saved so that the finally block can restore it; otherwise later tests
            // on this thread would run under de-DE.
            var culture = Thread.CurrentThread.CurrentCulture;
            // The program runs on German systems, where the decimal separator is a comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The text needs escaping for its newline, quotes, backslash and control
                // character, and encoding for its non-ASCII letter. A culture-following writer
                // would turn 1.5 into "1,5".
                JsonValue value = new JsonObject
                {
                    { "text", "Zeile 1\n\"Zitat\" \\ \u0001 Ä" },
                    { "number", 1.5 },
                    { "list", new JsonValue[] { 1, true, false, JsonValue.Null, new JsonObject() } },
                };
                var stream = new MemoryStream();
                // UTF8Encoding(false) writes no byte-order mark. Disposing the writer flushes it
                // before ToArray copies the bytes.
                using (var writer = new JsonWriter(stream, new UTF8Encoding(false)))
                {
                    writer.Write(value);
                }

                JsonObject read;
                // A new stream over the copied bytes is used because the written stream's position
                // already sits at its end.
                using (var reader = new JsonReader(new MemoryStream(stream.ToArray()), Encoding.UTF8))
                {
                    read = reader.Read().ToObject();
                }

                Assert.Equal("Zeile 1\n\"Zitat\" \\ \u0001 Ä", read["text"].ToString());
                Assert.Equal(1.5, read["number"].ToDouble());
                var list = read["list"].ToArray();
                Assert.Equal(1, list[0].ToInt32());
                Assert.True(list[1].ToBoolean());
                Assert.False(list[2].ToBoolean());
                Assert.Equal(JsonValueType.Null, list[3].Type);
                Assert.Empty(list[4].ToObject());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void JsonReaderRejectsMalformedText()
        {
            // The cases are a missing value, an unclosed array, a cut-off literal, an unterminated
            // string, and extra content after a complete value.
            foreach (var text in new[] { "{\"a\":}", "[1,2", "tru", "\"open" , "{} x" })
            {
                using (var reader = new JsonReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), Encoding.UTF8))
                {
                    // Each text gets its own reader, so one failed parse leaves no state behind
                    // for the next.
                    Assert.Throws<System.FormatException>(() => reader.Read());
                }
            }
        }

        [Fact]
        public void RestClientReportsAFailureWithoutAnswerAfterASuccess()
        {
            // Port 0 lets the system pick a free port; the client reads it back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The first request is answered, the second one is dropped without an answer.
            var server = Task.Run(() =>
            {
                // Two connections are served. Connection: close makes the client open a new one
                // for the second request, and the null entry accepts that request and closes it
                // with no reply bytes.
                foreach (var answer in new[] { "HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok", null })
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        // The whole request is read first, so the client is done writing it.
                        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        var length = 0;
                        // Header lines are read up to the blank line that ends them. Substring(15)
                        // drops "Content-Length:", and int.Parse accepts the space that follows.
                        for (var line = reader.ReadLine(); line.Length != 0; line = reader.ReadLine())
                            if (line.StartsWith("Content-Length:"))
                                length = int.Parse(line.Substring(15));
                        // The form body is consumed so the full request is in before any reply is
                        // written.
                        reader.ReadBlock(new char[length], 0, length);
                        // Mono finishes the client's write on another thread; closing at once can
                        // abort it before it has ended.
                        Thread.Sleep(1000);
                        if (answer != null)
                            client.GetStream().Write(Encoding.ASCII.GetBytes(answer), 0, answer.Length);
                    }
                }
            });
            try
            {
                var restClient = new RestClient("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, Encoding.UTF8);
                var parameters = new Dictionary<string, string> { { "a", "1" } };

                Assert.Equal("ok", restClient.SendForm("/token", parameters));
                // The second call gets no response, so it must return null and reset ResponseCode
                // to 0 instead of keeping the first call's status.
                Assert.Null(restClient.SendForm("/token", parameters));
                Assert.Equal(0, restClient.ResponseCode);
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
