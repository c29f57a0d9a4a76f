// Stand-in for the Jet OLE DB provider of the host program's Access database, which cannot run
// off Windows. The module's .exe.config registers this factory under the Jet provider's name;
// its connections ignore the OLE DB connection string and open the PostgreSQL database that the
// appSettings key "JetDatabase.ConnectionString" names, where the stand-in schema lives
// (stubs/host/schema.sql).
using System.Configuration;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace JetDatabase
{
    public sealed class JetProviderFactory : DbProviderFactory
    {
        public static readonly JetProviderFactory Instance = new JetProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new JetConnection();
        }
    }

    /// <summary>
    /// A connection to the PostgreSQL stand-in that keeps the OLE DB connection string it is
    /// given but does not use it.
    /// </summary>
    public sealed class JetConnection : DbConnection
    {
        private readonly NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.AppSettings["JetDatabase.ConnectionString"]);

        public override string ConnectionString { get; set; }

        public override string Database => connection.Database;

        public override string DataSource => connection.DataSource;

        public override string ServerVersion => connection.ServerVersion;

        public override ConnectionState State => connection.State;

        public override void ChangeDatabase(string databaseName) => connection.ChangeDatabase(databaseName);

        public override void Close() => connection.Close();

        public override void Open() => connection.Open();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => connection.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => connection.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                connection.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
