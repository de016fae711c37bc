// Stand-in for SQL Server: a small System.Data.SqlClient that runs the library's own SQL text on
// SQLite (Microsoft.Data.Sqlite). A real SQL Server needs the System.Data.SqlClient package instead.
using System;
using System.Data;

namespace System.Data.SqlClient
{
    public class SqlDataAdapter
    {
        private readonly SqlCommand command;

        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            command = new SqlCommand(selectCommandText, selectConnection);
        }

        // Adds the result's columns (also for an empty result) and its rows.
        public int Fill(DataTable dataTable)
        {
            using (SqlDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    if (!dataTable.Columns.Contains(reader.GetName(i)))
                        dataTable.Columns.Add(reader.GetName(i));
                int rows = 0;
                for (; reader.Read(); rows++)
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    dataTable.Rows.Add(values);
                }
                return rows;
            }
        }
    }
}
