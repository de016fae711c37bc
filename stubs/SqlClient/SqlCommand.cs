// Stand-in for SQL Server: a small System.Data.SqlClient that runs the library's own SQL text on
// SQLite (Microsoft.Data.Sqlite). A real SQL Server needs the System.Data.SqlClient package instead.
// Before running, the text is rewritten for the T-SQL forms the library's statements use; this is
// no general T-SQL translator.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlConnection connection;
        private const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public SqlCommand() { Parameters = new SqlParameterCollection(inner.Parameters); }
        public SqlCommand(string cmdText) : this() { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) : this(cmdText) { Connection = connection; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbConnection DbConnection
        {
            get => connection;
            set { connection = (SqlConnection)value; inner.Connection = connection?.inner; }
        }
        public new SqlParameterCollection Parameters { get; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();
        public override void Cancel() => inner.Cancel();
        /// <summary>
        /// Prepare does nothing here, unlike SqlClient, which prepares the command on the server
        /// before its first run.
        /// </summary>
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            inner.CommandText = Checked();
            try
            {
                return inner.ExecuteNonQuery();
            }
            // Under SET XACT_ABORT ON a failing statement also rolls back the open transaction.
            catch (SqliteException) when (Regex.IsMatch(CommandText, @"\bSET\s+XACT_ABORT\s+ON\b", I) && SQLitePCL.raw.sqlite3_get_autocommit(connection.inner.Handle) == 0)
            {
                new SqliteCommand("ROLLBACK", connection.inner).ExecuteNonQuery();
                throw;
            }
        }

        // SQL Server gives Int32 for COUNT; SQLite gives Int64.
        public override object ExecuteScalar()
        {
            inner.CommandText = Checked();
            object value = inner.ExecuteScalar();
            return value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : value;
        }

        public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            inner.CommandText = Checked();
            return connection.openReader = new SqlDataReader(inner.ExecuteReader(behavior));
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }

        // As on SQL Server without MultipleActiveResultSets, a connection runs no other command while
        // one of its readers is open.
        private string Checked()
        {
            if (connection?.openReader != null && !connection.openReader.IsClosed)
                throw new InvalidOperationException("There is already an open DataReader associated with this Connection which must be closed first.");
            return ToSqlite(CommandText);
        }

        internal static string ToSqlite(string sql)
        {
            // SqlClient refuses an empty command text; SQLite would run it as a no-op.
            if (string.IsNullOrEmpty(sql))
                throw new InvalidOperationException("CommandText property has not been initialized.");
            // IF NOT EXISTS (SELECT * FROM sys.objects|sys.indexes ...) [BEGIN] CREATE ... [END]
            Match m = Regex.Match(sql, @"^\s*IF\s+NOT\s+EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+sys\.(objects|indexes)\b[^()]*(\([^()]*\)[^()]*)*\)", I);
            if (m.Success)
            {
                sql = Regex.Replace(sql.Substring(m.Length), @"^\s*BEGIN\b|\bEND\s*;?\s*$", "", I);
                sql = Regex.Replace(sql, @"\bCREATE\s+(UNIQUE\s+)?(TABLE|INDEX)\s+", "CREATE $1$2 IF NOT EXISTS ", I);
            }
            // Statements containing these words throw here, although SqlClient would pass them to
            // the server. Quoted literals are blanked before the check, so a string value that
            // contains one of the words still runs.
            if (Regex.IsMatch(Regex.Replace(sql, "'[^']*'", "''"), @"\b(PROCEDURE|EXEC|CURSOR|DECLARE|IDENTITY_INSERT|OBJECT_ID)\b|\bSELECT\s+\*\s+INTO\b", I))
                throw new NotSupportedException("The SQLite stand-in for SQL Server does not run T-SQL procedures, cursors, DECLARE, OBJECT_ID, SELECT INTO or IDENTITY_INSERT.");

            // SQLite always ends a batch at its first failing statement, as SET XACT_ABORT ON asks;
            // ExecuteNonQuery rolls back.
            sql = Regex.Replace(sql, @"\bSET\s+XACT_ABORT\s+ON\s*;", "", I);
            sql = Regex.Replace(sql, @"(\[\w+\]\.)?\[dbo\]\.|\b\w+\.dbo\.", "", I);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            if (Regex.IsMatch(sql, @"\b(CREATE|ALTER)\s+TABLE\b", I))
            {
                sql = Regex.Replace(sql, @"\b(INT|INTEGER)\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
                sql = Regex.Replace(sql, @"\bNVARCHAR\s*\(\s*max\s*\)", "NVARCHAR", I);
                sql = Regex.Replace(sql, @"\bN?VARCHAR\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", I);
                sql = Regex.Replace(sql, @"\bxml\b", "TEXT", I);
            }
            m = Regex.Match(sql, @"\bTOP\s+(\d+)\s", I);
            if (m.Success)
                sql = sql.Remove(m.Index, m.Length).TrimEnd().TrimEnd(';') + " LIMIT " + m.Groups[1].Value;
            sql = Regex.Replace(sql, @"@@IDENTITY\b", "last_insert_rowid()", I);
            m = Regex.Match(sql, @"^\s*UPDATE\s+(\w+)\s+SET\b", I);
            if (m.Success)
                sql = Regex.Replace(sql, @"\b" + m.Groups[1].Value + @"\.(\[\w+\]\s*=)", "$1", I);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", I);
            sql = Regex.Replace(sql, @"\bDATEDIFF\s*\(\s*SECOND\s*,\s*([^,()]+?)\s*,\s*([^,()]+?(\(\))?)\s*\)", "(strftime('%s', $2) - strftime('%s', $1))", I);
            sql = Regex.Replace(sql, @"\bGETUTCDATE\s*\(\s*\)", "datetime('now')", I);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now', 'localtime')", I);
            // A date compares with a datetime parameter as its midnight, as on SQL Server.
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*date\s*,\s*([^()]+?)\s*\)", "datetime(date($1))", I);
            sql = Regex.Replace(sql, @"\bMERGE\s+(\w+)\s+WITH\s*\(\s*HOLDLOCK\s*\)\s+AS\s+target\s+USING\s*\(\s*VALUES\s*\(.*?\)\s*\)\s*AS\s+source\s*\(.*?\)\s*ON\s+target\.(\w+)\s*=\s*source\.\w+\s+WHEN\s+MATCHED\s+THEN\s+UPDATE\s+SET\s+(.*?)\s+WHEN\s+NOT\s+MATCHED\s+THEN\s+INSERT\s*(\(.*?\))\s*VALUES\s*(\(.*?\))\s*;",
                "INSERT INTO $1 $4 VALUES $5 ON CONFLICT($2) DO UPDATE SET $3;", I);
            sql = Regex.Replace(sql, @"\b(\w+)\.value\s*\(\s*'\(\s*(/[\w/]+)\s*\)\[1\]'\s*,\s*'int'\s*\)", "xml_value($1, '$2')", I);
            sql = Regex.Replace(sql, @"\b(\w+)\.modify\s*\(\s*'\s*replace\s+value\s+of\s+\(\s*(/[\w/]+)/text\(\)\s*\)\[1\]\s+with\s+sql:variable\(""(@\w+)""\)\s*'\s*\)",
                "$1 = xml_replace_text($1, '$2', $3)", I);
            return sql;
        }
    }
}
