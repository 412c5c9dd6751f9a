// Stand-in for SQL Server Compact: SqlCeConnection over a SQLite file (Microsoft.Data.Sqlite).
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString = "";
        internal SqliteConnection Inner;
        internal SqlCeTransaction CurrentTransaction;

        static SqlCeConnection()
        {
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }

        internal static void EnsureProvider() { }

        public SqlCeConnection() { }
        public SqlCeConnection(string connectionString) { ConnectionString = connectionString; }

        // Keeps only the file name of a Compact connection string ("Data Source=x.sdf;password=...").
        internal static string FileOf(string cs)
        {
            var b = new DbConnectionStringBuilder();
            b.ConnectionString = cs ?? "";
            foreach (string key in new[] { "Data Source", "DataSource", "data source" })
                if (b.TryGetValue(key, out object v)) return v.ToString().Trim();
            return "";
        }

        internal static string SqliteString(string cs, SqliteOpenMode mode)
        {
            var sb = new SqliteConnectionStringBuilder();
            sb.DataSource = FileOf(cs);
            sb.Mode = mode;
            sb.Pooling = false;
            return sb.ToString();
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }
        public override string Database => "";
        public override string DataSource => FileOf(connectionString);
        /// <summary>
        /// This version string is fixed, where SQL Server Compact reports its full build number.
        /// </summary>
        public override string ServerVersion => "4.0";
        public override ConnectionState State => Inner == null ? ConnectionState.Closed : Inner.State;

        // Like Compact, opening a file that is not there fails: SqlCeEngine.CreateDatabase makes it.
        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            string file = FileOf(connectionString);
            if (!IO.File.Exists(file)) throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + file + " ]");
            Inner = new SqliteConnection(SqliteString(connectionString, SqliteOpenMode.ReadWrite));
            Inner.Open();
        }

        public override void Close()
        {
            if (Inner != null) { Inner.Close(); Inner.Dispose(); Inner = null; }
            CurrentTransaction = null;
        }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        public new SqlCeTransaction BeginTransaction() => (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

        /// <summary>
        /// The isolation level is ignored and SqliteConnection's default is used, where SQL Server
        /// Compact honours the requested level. On a closed connection this throws
        /// NullReferenceException rather than InvalidOperationException.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            CurrentTransaction = new SqlCeTransaction(this, Inner.BeginTransaction());
            return CurrentTransaction;
        }

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        // The "Tables" collection: one row per table; the third restriction is the table name.
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            if (!string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException(collectionName);
            var t = new DataTable("Tables");
            t.Columns.Add("TABLE_CATALOG"); t.Columns.Add("TABLE_SCHEMA"); t.Columns.Add("TABLE_NAME"); t.Columns.Add("TABLE_TYPE");
            string name = restrictionValues != null && restrictionValues.Length > 2 ? restrictionValues[2] : null;
            using (var cmd = Inner.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'" + (name != null ? " AND name = @n COLLATE NOCASE" : "") + " ORDER BY name;";
                if (name != null) cmd.Parameters.AddWithValue("@n", name);
                cmd.Transaction = CurrentTransaction?.Inner;
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) t.Rows.Add(null, null, r.GetString(0), "TABLE");
            }
            return t;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        internal SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => connection;
        public override void Commit() { Inner.Commit(); connection.CurrentTransaction = null; }
        public override void Rollback() { Inner.Rollback(); connection.CurrentTransaction = null; }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message) { }
        public SqlCeException(string message, Exception inner) : base(message, inner) { }
    }
}
