// Stand-in for SQL Server Compact: SqlCeEngine over a SQLite file (Microsoft.Data.Sqlite).
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum RepairOption { DeleteCorruptedRows, RecoverCorruptedRows, RecoverAllPossibleRows, RecoverAllOrFail }

    public sealed class SqlCeEngine : IDisposable
    {
        public string LocalConnectionString { get; set; }

        static SqlCeEngine() { SqlCeConnection.EnsureProvider(); }

        public SqlCeEngine() { }
        public SqlCeEngine(string connectionString) { LocalConnectionString = connectionString; }

        private string File => SqlCeConnection.FileOf(LocalConnectionString);

        // Makes a new empty database file; an existing file is an error, as with Compact.
        public void CreateDatabase()
        {
            if (IO.File.Exists(File)) throw new SqlCeException("The database file already exists. [ Data Source = " + File + " ]");
            using (var c = new SqliteConnection(SqlCeConnection.SqliteString(LocalConnectionString, SqliteOpenMode.ReadWriteCreate)))
            {
                c.Open();
                using (var cmd = c.CreateCommand()) { cmd.CommandText = "PRAGMA user_version = 1;"; cmd.ExecuteNonQuery(); }
            }
        }

        private string Run(string sql)
        {
            if (!IO.File.Exists(File)) throw new SqlCeException("The database file cannot be found. [ Data Source = " + File + " ]");
            using (var c = new SqliteConnection(SqlCeConnection.SqliteString(LocalConnectionString, SqliteOpenMode.ReadWrite)))
            {
                c.Open();
                using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; return Convert.ToString(cmd.ExecuteScalar()); }
            }
        }

        public bool Verify() => Run("PRAGMA integrity_check;") == "ok";
        /// <summary>
        /// The connection string is ignored and the file is vacuumed in place, whereas Compact
        /// writes the result to the database that string names.
        /// </summary>
        public void Compact(string connectionString) { Run("VACUUM;"); }
        public void Shrink() { Run("VACUUM;"); }
        public void Repair(string connectionString, RepairOption option) { Run("REINDEX;"); Run("VACUUM;"); }
        public void Dispose() { }
    }
}
