using System;
using System.Data.SqlClient;
using System.IO;
using everyWhereDatabase;

namespace Backend.Tests
{
    /// <summary>
    /// Databases for the database tests, on the SQL stand-in (stubs/SqlClient): a temp folder is the
    /// server, schema.sql is run into its tvtoolsEVW.db, and the library opens it as TVTApplication does.
    /// </summary>
    public static class TestDb
    {
        /// <summary>A new empty temp folder (a server with no database yet).</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tvtdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A new temp folder whose tvtoolsEVW.db holds schema.sql's tables.</summary>
        public static string NewDatabase()
        {
            string folder = NewFolder();
            using (SqlConnection conn = new SqlConnection("Data Source = " + folder + "; Initial Catalog = tvtoolsEVW"))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), conn))
                    cmd.ExecuteNonQuery();
            }
            return folder;
        }

        /// <summary>Opens the database of folder exactly as TVTApplication does.</summary>
        public static TVToolsEveryWhereDatabase Open(string folder, ref string errorT)
        {
            return new TVToolsEveryWhereDatabase(folder, 2, "", "", ref errorT);
        }

        /// <summary>A new database, opened; fails the test if the opening reports an error.</summary>
        public static TVToolsEveryWhereDatabase Create()
        {
            string errorT = null;
            TVToolsEveryWhereDatabase db = Open(NewDatabase(), ref errorT);
            if (errorT != null || db.ok != 1)
                throw new InvalidOperationException("database did not open: " + errorT);
            return db;
        }

        /// <summary>Runs sql on db's database with values as @p0, @p1...; gives ExecuteScalar's result.</summary>
        public static object Scalar(TVToolsEveryWhereDatabase db, string sql, params object[] values)
        {
            using (var conn = new SqlConnection(db.myConnectionString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
