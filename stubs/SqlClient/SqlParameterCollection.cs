// Stand-in for SQL Server: a small System.Data.SqlClient that runs the library's own SQL text on
// SQLite (Microsoft.Data.Sqlite). A real SQL Server needs the System.Data.SqlClient package instead.
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlParameterCollection
    {
        private readonly SqliteParameterCollection inner;

        internal SqlParameterCollection(SqliteParameterCollection inner) { this.inner = inner; }

        public SqliteParameter AddWithValue(string parameterName, object value) => inner.AddWithValue(parameterName, value);

        // NVarChar and DateTime are both stored as text (dates as yyyy-MM-dd HH:mm:ss.FFFFFFF);
        // a size cuts longer text, as SqlClient does.
        public SqliteParameter Add(string parameterName, SqlDbType sqlDbType) => inner.Add(parameterName, SqliteType.Text);
        public SqliteParameter Add(string parameterName, SqlDbType sqlDbType, int size) => inner.Add(parameterName, SqliteType.Text, size);
    }
}
