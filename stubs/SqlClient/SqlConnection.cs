// Stand-in for SQL Server: a small System.Data.SqlClient that runs the library's own SQL text on
// SQLite (Microsoft.Data.Sqlite). A real SQL Server needs the System.Data.SqlClient package instead.
// Data Source = a folder on this machine (empty or "." = current folder), Initial Catalog = the
// file <catalog>.db in it; other keys are accepted and ignored.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : DbConnection
    {
        internal readonly SqliteConnection inner = new SqliteConnection();
        private string connectionString;
        internal SqlDataReader openReader;

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                string folder = "", catalog = "";
                foreach (string part in (value ?? "").Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq < 0) continue;
                    string key = part.Substring(0, eq).Trim(), val = part.Substring(eq + 1).Trim();
                    if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase)) folder = val;
                    else if (key.Equals("Initial Catalog", StringComparison.OrdinalIgnoreCase)) catalog = val;
                }
                inner.ConnectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder == "" ? "." : folder, catalog + ".db") }.ToString();
            }
        }

        public override string Database => inner.Database;
        public override string DataSource => inner.DataSource;
        public override string ServerVersion => inner.ServerVersion;
        public override ConnectionState State => inner.State;

        /// <summary>
        /// Besides opening the SQLite file, each Open registers xml_value and xml_replace_text,
        /// which SqlCommand's rewrites of .value and .modify call. SqlClient's Open only connects
        /// to the server.
        /// </summary>
        public override void Open()
        {
            inner.Open();
            inner.CreateFunction<string, string, object>("xml_value", (xml, path) =>
            {
                XElement e = xml == null ? null : XDocument.Parse(xml).XPathSelectElement(path);
                return e == null ? DBNull.Value : int.Parse(e.Value, CultureInfo.InvariantCulture);
            });
            inner.CreateFunction<string, string, object, string>("xml_replace_text", (xml, path, value) =>
            {
                if (xml == null) return null;
                XDocument doc = XDocument.Parse(xml);
                XText text = doc.XPathSelectElement(path)?.Nodes().OfType<XText>().FirstOrDefault();
                if (text == null) return xml;
                text.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                return doc.ToString();
            });
        }

        public override void Close() => inner.Close();
        /// <summary>
        /// This throws, whereas SqlClient switches the open connection to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException("ChangeDatabase is not supported by the SQLite stand-in.");
        /// <summary>
        /// This returns the SQLite transaction object, not the SqlTransaction that SqlClient
        /// returns, so a cast to SqlTransaction fails.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => CreateCommand();
        public new SqlCommand CreateCommand() => new SqlCommand(null, this);

        // Only the "Tables" collection, restricted by table name (catalog and schema are ignored).
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            if (!collectionName.Equals("Tables", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("GetSchema(\"" + collectionName + "\") is not supported by the SQLite stand-in.");
            SqliteCommand cmd = inner.CreateCommand();
            cmd.CommandText = "SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' AND (@name IS NULL OR name = @name COLLATE NOCASE)";
            cmd.Parameters.AddWithValue("@name", (object)restrictionValues?.ElementAtOrDefault(2) ?? DBNull.Value);
            DataTable table = new DataTable("Tables");
            using (SqliteDataReader reader = cmd.ExecuteReader())
                table.Load(reader);
            return table;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
