using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Npgsql;
using Xunit;

namespace MimeNex.Tests.Support
{
    /// <summary>
    /// Lays out the host program's folder for the program's code as the start command does: the
    /// stand-in settings file beside the program (App.Directory, where the build put the stand-in
    /// host executable), a fresh database folder for the module's config, lock and state files, and
    /// the PostgreSQL stand-in reset to its seed.
    /// </summary>
    public static class Host
    {
        public static readonly string RepositoryDirectory = FindRepository();

        public const string CalDavUser = "user";

        /// <summary>
        /// The collection of <see cref="CalDavUser"/> on the local CalDAV server that tests/run starts.
        /// </summary>
        public static readonly string CalDavPrincipal = ConfigurationManager.AppSettings["CalDav.BaseUrl"] + CalDavUser + "/";

        /// <summary>
        /// Prepares a fresh host and returns the database folder.
        /// </summary>
        public static string Prepare()
        {
            var databaseDirectory = Path.Combine(Path.GetTempPath(), "kalendersync-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(databaseDirectory);
            var ini = File.ReadAllText(Path.Combine(RepositoryDirectory, "stubs", "host", "heilpraxisLIFE.ini"))
                .Replace("DataSource=heilpraxisLIFE.mdb", "DataSource=" + Path.Combine(databaseDirectory, "heilpraxisLIFE.mdb"));
            File.WriteAllText(Path.Combine(App.Directory, "heilpraxisLIFE.ini"), ini);

            var connectionString = new NpgsqlConnectionStringBuilder(ConfigurationManager.AppSettings["JetDatabase.ConnectionString"]);
            var database = connectionString.Database;
            connectionString.Database = "postgres";
            using (var connection = new NpgsqlConnection(connectionString.ToString()))
            {
                connection.Open();
                var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", connection);
                exists.Parameters.AddWithValue("name", database);
                // A database name cannot be a parameter; it comes from the tests' own settings.
                if (exists.ExecuteScalar() == null)
                    new NpgsqlCommand("CREATE DATABASE " + database, connection).ExecuteNonQuery();
            }
            Execute("DROP SCHEMA public CASCADE; CREATE SCHEMA public;"
                + File.ReadAllText(Path.Combine(RepositoryDirectory, "stubs", "host", "schema.sql"))
                + File.ReadAllText(Path.Combine(RepositoryDirectory, "stubs", "host", "seed.sql")));
            return databaseDirectory;
        }

        /// <summary>
        /// Runs SQL on the stand-in database, with the values as parameters @p0, @p1 and so on, and
        /// returns the first value of the first row.
        /// </summary>
        public static object Execute(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConfigurationManager.AppSettings["JetDatabase.ConnectionString"]))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    for (var i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("p" + i, values[i]);
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Makes an empty calendar in <see cref="CalDavPrincipal"/>, named by the given name with a
        /// unique suffix, and returns its address, ending in a slash.
        /// </summary>
        public static string CreateCalendar(string name)
        {
            // The principal collection may be there from an earlier run; then MKCOL is refused.
            Send("MKCOL", CalDavPrincipal);
            var calendar = CalDavPrincipal + name + "-" + Guid.NewGuid().ToString("N") + "/";
            Assert.Equal(HttpStatusCode.Created, Send("MKCALENDAR", calendar));
            return calendar;
        }

        private static HttpStatusCode Send(string method, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(CalDavUser + ":pw")));
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode;
            }
            catch (WebException exception) when (exception.Response != null)
            {
                using (var response = (HttpWebResponse)exception.Response)
                    return response.StatusCode;
            }
        }

        private static string FindRepository()
        {
            var directory = new DirectoryInfo(App.Directory);
            while (!File.Exists(Path.Combine(directory.FullName, "stubs", "host", "schema.sql")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }

    /// <summary>
    /// Tests that use the host's database and files run one after another.
    /// </summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }
}
