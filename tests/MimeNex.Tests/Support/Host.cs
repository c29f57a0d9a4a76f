using System;
using System.Configuration;
using System.IO;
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
