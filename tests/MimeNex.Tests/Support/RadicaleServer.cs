using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MimeNex.Tests.Support
{
    /// <summary>
    /// A local CalDAV server (Debian's radicale) on a free port of 127.0.0.1, storing its data in a
    /// temporary folder. It accepts any user and password; a user may only reach the collections
    /// below /user name/.
    /// </summary>
    public sealed class RadicaleServer : IDisposable
    {
        #region Fields

        /// <summary>
        /// The user name that owns the calendars made by <see cref="CreateCalendar"/>.
        /// </summary>
        public const string UserName = "user";

        private const string PythonPath = "/usr/bin/python3";
        private const string RadicalePath = "/usr/bin/radicale";
        private const int StartAttempts = 3;
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        private Process process;
        private readonly StringBuilder output = new StringBuilder();

        #endregion

        #region Constructors

        /// <summary>
        /// Starts the server and waits until it answers.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The server did not start.</exception>
        public RadicaleServer()
        {
            Folder = Path.Combine(Path.GetTempPath(), "radicale-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            try
            {
                // Another process may take the free port before the server binds it, so a server
                // that ends while starting is tried again on another port.
                for (var attempt = 1; !TryStart(); attempt++)
                {
                    if (attempt == StartAttempts)
                    {
                        throw new InvalidOperationException("The CalDAV server did not start:\n" + GetOutput());
                    }
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the port the server listens on.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Gets the server address, ending in a slash.
        /// </summary>
        public string BaseUrl
        {
            get { return string.Format("http://127.0.0.1:{0}/", Port); }
        }

        /// <summary>
        /// Gets the folder that holds the stored collections.
        /// </summary>
        public string Folder { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates an empty calendar collection of <see cref="UserName"/>.
        /// </summary>
        /// <param name="name">The collection name, a single path segment.</param>
        /// <returns>The calendar address, ending in a slash.</returns>
        public string CreateCalendar(string name)
        {
            var principalPath = "/" + UserName + "/";
            // The server makes the principal collection itself on the first authenticated request,
            // so "405 Method Not Allowed" means it exists already.
            var status = Send("MKCOL", principalPath);
            if (status != HttpStatusCode.Created && status != HttpStatusCode.MethodNotAllowed)
            {
                throw new InvalidOperationException(string.Format("MKCOL {0} answered {1}.", principalPath, (int)status));
            }

            var calendarPath = principalPath + Uri.EscapeDataString(name) + "/";
            status = Send("MKCALENDAR", calendarPath);
            if (status != HttpStatusCode.Created)
            {
                throw new InvalidOperationException(string.Format("MKCALENDAR {0} answered {1}.", calendarPath, (int)status));
            }

            return new Uri(new Uri(BaseUrl), calendarPath).AbsoluteUri;
        }

        /// <summary>
        /// Stops the server and removes its folder.
        /// </summary>
        public void Dispose()
        {
            StopProcess();
            if (Folder != null && Directory.Exists(Folder))
            {
                try
                {
                    Directory.Delete(Folder, true);
                }
                catch (IOException)
                {
                }
            }
        }

        #endregion

        #region Private Methods

        private bool TryStart()
        {
            StopProcess();
            Port = GetFreePort();

            var startInfo = new ProcessStartInfo(PythonPath)
            {
                Arguments = string.Format(
                    "{0} --config \"\" --server-hosts 127.0.0.1:{1} --auth-type none --rights-type owner_only --storage-filesystem-folder \"{2}\"",
                    RadicalePath, Port, Folder),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            // The server runs on the system's Python and its packages, so nothing may point it at
            // another interpreter's modules.
            var names = startInfo.EnvironmentVariables.Keys.Cast<string>()
                .Where(x => x == "PYTHONPATH" || x == "PYTHONHOME" || x.StartsWith("PYENV", StringComparison.Ordinal) || x.StartsWith("VIRTUAL_ENV", StringComparison.Ordinal))
                .ToList();
            foreach (var name in names)
            {
                startInfo.EnvironmentVariables.Remove(name);
            }

            process = new Process { StartInfo = startInfo };
            process.OutputDataReceived += (sender, e) => AppendOutput(e.Data);
            process.ErrorDataReceived += (sender, e) => AppendOutput(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            var deadline = DateTime.UtcNow + StartTimeout;
            while (DateTime.UtcNow < deadline)
            {
                if (process.HasExited)
                {
                    return false;
                }

                if (IsAnswering())
                {
                    return true;
                }

                Thread.Sleep(100);
            }

            throw new InvalidOperationException("The CalDAV server did not answer in time:\n" + GetOutput());
        }

        private void StopProcess()
        {
            if (process == null)
            {
                return;
            }

            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
                // The process ended in the meantime.
            }

            process.Dispose();
            process = null;
        }

        private bool IsAnswering()
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl);
            request.Method = "OPTIONS";
            request.Timeout = 1000;
            try
            {
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // Any HTTP answer, an error status included, shows that the server is up.
                if (ex.Response != null)
                {
                    ex.Response.Dispose();
                    return true;
                }

                return false;
            }
        }

        private HttpStatusCode Send(string method, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(BaseUrl), path));
            request.Method = method;
            request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(UserName + ":pw")));
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                using (var response = ex.Response as HttpWebResponse)
                {
                    if (response == null)
                    {
                        throw;
                    }

                    return response.StatusCode;
                }
            }
        }

        private void AppendOutput(string line)
        {
            if (line == null)
            {
                return;
            }

            lock (output)
            {
                output.AppendLine(line);
            }
        }

        private string GetOutput()
        {
            lock (output)
            {
                return output.ToString();
            }
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }

        #endregion
    }
}
