// Stand-in for SQL Server Compact: SqlCeCommand over Microsoft.Data.Sqlite. The Compact SQL forms the
// core sends are rewritten for SQLite (positional ? markers, IDENTITY keys, TOP n, @@IDENTITY,
// GETDATE(), table-qualified columns in UPDATE ... SET).
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }
        public SqlCeCommand(string commandText) { CommandText = commandText; }
        public SqlCeCommand(string commandText, SqlCeConnection connection) { CommandText = commandText; this.connection = connection; }
        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction) : this(commandText, connection) { this.transaction = transaction; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        /// <summary>
        /// CommandType is never read, so TableDirect, which SQL Server Compact uses to open a table
        /// by name, runs here as SQL text.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection { get { return connection; } set { connection = value; } }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (SqlCeConnection)value; } }
        public new SqlCeParameterCollection Parameters => parameters;
        protected override DbParameterCollection DbParameterCollection => parameters;
        public new SqlCeTransaction Transaction { get { return transaction; } set { transaction = value; } }
        protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (SqlCeTransaction)value; } }

        public override void Cancel() { }
        /// <summary>
        /// Prepare does nothing here, where SQL Server Compact prepares the command on the data
        /// source.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlCeParameter();
        public new SqlCeParameter CreateParameter() => new SqlCeParameter();

        private SqliteCommand Build()
        {
            if (connection == null) throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            if (connection.State != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is Closed.");
            var cmd = connection.Inner.CreateCommand();
            cmd.CommandText = Translate(CommandText ?? "", parameters);
            cmd.CommandTimeout = CommandTimeout;
            cmd.Transaction = (transaction ?? connection.CurrentTransaction)?.Inner;
            foreach (SqlCeParameter p in parameters)
                cmd.Parameters.AddWithValue(p.SqliteName, p.SqliteValue());
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = Build()) return Wrap(() => cmd.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (var cmd = Build()) return Wrap(() => cmd.ExecuteScalar());
        }

        public new SqlCeDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            var cmd = Build();
            return Wrap(() => new SqlCeDataReader(cmd.ExecuteReader(), cmd, (behavior & CommandBehavior.CloseConnection) != 0 ? connection : null));
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        private static T Wrap<T>(Func<T> f)
        {
            try { return f(); }
            catch (SqliteException e) { throw new SqlCeException(e.Message, e); }
        }

        // ---- SQL forms of Compact rewritten for SQLite (outside quoted strings only) ----

        private static readonly Regex Identity = new Regex(@"\b(INT|INTEGER)\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", RegexOptions.IgnoreCase);
        private static readonly Regex IdentityNoKey = new Regex(@"\b(INT|INTEGER)\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
        private static readonly Regex UpdateTable = new Regex(@"^\s*UPDATE\s+\[?(\w+)\]?\s+SET\s", RegexOptions.IgnoreCase);

        internal static string Translate(string sql, SqlCeParameterCollection parameters)
        {
            // Split into code and quoted parts so that rewriting never touches string literals.
            var code = new StringBuilder();
            var literals = new Collections.Generic.List<string>();
            int n = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int j = i + 1;
                    while (j < sql.Length) { if (sql[j] == '\'') { if (j + 1 < sql.Length && sql[j + 1] == '\'') { j += 2; continue; } break; } j++; }
                    literals.Add(sql.Substring(i, Math.Min(j + 1, sql.Length) - i));
                    code.Append("\u0001" + (literals.Count - 1) + "\u0002");
                    i = j;
                }
                else if (c == '?')
                {
                    // Compact binds ? markers by position.
                    code.Append(n < parameters.Count ? parameters[n].SqliteName : "?");
                    n++;
                }
                else code.Append(c);
            }
            string s = code.ToString();
            s = Identity.Replace(s, "INTEGER PRIMARY KEY AUTOINCREMENT");
            s = IdentityNoKey.Replace(s, "INTEGER");
            s = Regex.Replace(s, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bNTEXT\b", "TEXT", RegexOptions.IgnoreCase);
            var top = Top.Match(s);
            if (top.Success)
            {
                s = "SELECT " + top.Groups[1].Value + s.Substring(top.Length);
                s = s.TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[2].Value + ";";
            }
            var upd = UpdateTable.Match(s);
            if (upd.Success)
            {
                // SQLite does not take "table.column" on the left of SET.
                string t = upd.Groups[1].Value;
                s = Regex.Replace(s, @"(?<![\w\]])\[?" + Regex.Escape(t) + @"\]?\.(?=[\[\w])", "", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"^\s*UPDATE\s+", "UPDATE " + t + " ", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"^UPDATE " + Regex.Escape(t) + @" \[?" + Regex.Escape(t) + @"\]?\s+", "UPDATE " + t + " ", RegexOptions.IgnoreCase);
            }
            return Regex.Replace(s, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
        }
    }
}
