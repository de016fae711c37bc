/*
 * Brings the SQL Server schema up to a target version by reading the stored number from
 * databaseVersion. When that row is missing or holds a lower number, it runs a fixed series of
 * table, column and index creations and then records the new version. The reader on
 * databaseVersion is closed before any other command runs on the shared connection, and the UPDATE
 * or INSERT text built at the start is kept in SQL until the end. errorT carries failures out, and
 * the version is written only if errorT is still null after every step, so a failing run repeats
 * its whole block on the next call. Any exception is logged and copied into errorT instead of
 * propagating.
 */
using System;
using System.Data.SqlClient;
namespace everyWhereDatabase;
public partial class TVToolsEveryWhereDatabase
{
    /// <summary>
    /// update some tables in TV SQLServer
    /// </summary>
    /// <param name="myConnection"></param>
    /// <param name="errorT"></param>
    public void updateDatabaseDefinitionSQL(ref SqlConnection myConnection, ref string errorT)
    // ---------------------------------
    {
        try
        {
            // SELECT * relies on the version number being the table's second column, since it is
            // read by ordinal below.
            string SQL = "SELECT * FROM databaseVersion;";
            SqlCommand MyCommand = new SqlCommand(SQL);
            MyCommand.Connection = myConnection;

            // Target schema version: a database whose stored number is below this runs the whole
            // block below, and one at or above it skips every step. Schema steps added to the
            // block therefore reach existing databases only when this number is raised. For
            // example, a stored 19 leads to an UPDATE to 20, while a stored 20 does nothing.
            Int32 curVersion = 20;
            Int32 curVersionDB = 0;
            Int32 dbChanged = 0;
            // Without MARS a connection allows only one open reader at a time, so the reader is
            // closed in both branches before any later command uses myConnection.
            SqlDataReader myReader = MyCommand.ExecuteReader();
            if (myReader.Read())
            {
                string txtVersion = myReader["version"].ToString();
                // Column ordinal 1 is read as an Int32; if it is NULL, curVersionDB stays 0, which
                // is below the target and forces the upgrade.
                if (!myReader.IsDBNull(1))
                {
                    curVersionDB = myReader.GetInt32(1);
                }
                // The reader is released before the comparison, so it is closed even when no
                // upgrade is needed.
                myReader.Close(); myReader.Dispose();
                if (curVersionDB < curVersion)
                {
                    // The UPDATE has no WHERE clause and so sets every row of databaseVersion; it
                    // is only built here and runs at the very end.
                    SQL = "UPDATE databaseVersion SET databaseVersion.[version]=" + curVersion.ToString() + ";";
                    dbChanged = 1;
                }
            }
            else
            {
                // An empty databaseVersion table is treated like version 0: an INSERT is prepared
                // and the full block runs.
                myReader.Close();
                myReader.Dispose();
                SQL = "INSERT INTO databaseVersion([version]) VALUES (";
                SQL = SQL + "'" + curVersion.ToString() + "');";
                dbChanged = 1;
            }
            // dbChanged stays 0 only when a row exists and its version is already at least the
            // target.
            if (dbChanged == 1)
            {
                AjouteDebugSQL("updateDatabaseDefinitionSQL");//---DEBUG
                // Every call below runs regardless of what earlier calls put in errorT, because
                // errorT is checked only once, just before the version write. createTableSQL gets
                // no errorT argument; its second argument is 'compteur' for every table here and
                // 'id' for RefreshTokens.
                createTableSQL(ref myConnection, "Customers", "compteur");
                createFieldSQL(ref myConnection, "Customers", "Title", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "FirstName", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "LastName", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Address1", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Address2", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Town", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "ZIP", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "State", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Country", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Language", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Location", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Tariff", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "Status", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "PIN", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "RightStart", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "RightEnd", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "LocationName", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "TariffName", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "customerGroup", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "customerGroupName", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "company", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "companyName", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "Customers", "kodiLanguage", "INT", ref errorT);
                // MediasInfo, further down, is created with the same column names and types as
                // MediasI.
                createTableSQL(ref myConnection, "MediasI", "compteur");
                createFieldSQL(ref myConnection, "MediasI", "idTVT", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "Title", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "filename", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "startD", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "endD", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "maxCount", "INT", ref errorT);
                // 4000 is the largest explicit length SQL Server allows for NVARCHAR; longer
                // values would need NVARCHAR(MAX).
                createFieldSQL(ref myConnection, "MediasI", "param1", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "param2", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "param3", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MediasI", "param4", "NVARCHAR(4000)", ref errorT);
                createTableSQL(ref myConnection, "subMediasI", "compteur");
                // Columns such as idMediasI are created only as INT columns, and these statements
                // add no foreign-key constraint linking them to another table.
                createFieldSQL(ref myConnection, "subMediasI", "idMediasI", "INT", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "idComputer", "INT", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "startD", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "endD", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "maxCount", "INT", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "curCount", "INT", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "param1", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "param2", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "param3", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "subMediasI", "param4", "NVARCHAR(4000)", ref errorT);
                // statsMDB uses NVARCHAR(512) for mdbName and NVARCHAR(4000) for Title, wider than
                // the 255 used for names in the other tables.
                createTableSQL(ref myConnection, "statsMDB", "compteur");
                createFieldSQL(ref myConnection, "statsMDB", "mdbId", "INT", ref errorT);
                createFieldSQL(ref myConnection, "statsMDB", "mdbName", "NVARCHAR(512)", ref errorT);
                createFieldSQL(ref myConnection, "statsMDB", "mdbRecordId", "INT", ref errorT);
                createFieldSQL(ref myConnection, "statsMDB", "Title", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "statsMDB", "lastModified", "DATETIME", ref errorT);
                createTableSQL(ref myConnection, "statsMDBSub", "compteur");
                createFieldSQL(ref myConnection, "statsMDBSub", "statsMDBId", "INT", ref errorT);
                createFieldSQL(ref myConnection, "statsMDBSub", "idComputer", "INT", ref errorT);
                createFieldSQL(ref myConnection, "statsMDBSub", "startD", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "statsMDBSub", "version", "INT", ref errorT);

                // Besat and BesatLogs share the idMEI and idSEI INT columns; BesatLogs has
                // dateDiff and mode in place of nbreP and nbreR.
                createTableSQL(ref myConnection, "Besat", "compteur");
                createFieldSQL(ref myConnection, "Besat", "idMEI", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Besat", "idSEI", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Besat", "nbreP", "INT", ref errorT);
                createFieldSQL(ref myConnection, "Besat", "nbreR", "INT", ref errorT);
                createTableSQL(ref myConnection, "BesatLogs", "compteur");
                createFieldSQL(ref myConnection, "BesatLogs", "idMEI", "INT", ref errorT);
                createFieldSQL(ref myConnection, "BesatLogs", "idSEI", "INT", ref errorT);
                createFieldSQL(ref myConnection, "BesatLogs", "dateDiff", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "BesatLogs", "mode", "INT", ref errorT);
                createTableSQL(ref myConnection, "MapBox", "compteur");
                createFieldSQL(ref myConnection, "MapBox", "type", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBox", "param1", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBox", "param2", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBox", "param3", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBox", "param4", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBox", "asked", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "MapBox", "last", "DATETIME", ref errorT);
                // MapBoxMT repeats every MapBox column and adds seven INT columns, from authorized
                // through iparam4.
                createTableSQL(ref myConnection, "MapBoxMT", "compteur");
                createFieldSQL(ref myConnection, "MapBoxMT", "type", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "param1", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "param2", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "param3", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "param4", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "asked", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "last", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "authorized", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "refreshEvery", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "maxCallsPerDay", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "iparam1", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "iparam2", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "iparam3", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MapBoxMT", "iparam4", "INT", ref errorT);
                createTableSQL(ref myConnection, "MediasInfo", "compteur");
                createFieldSQL(ref myConnection, "MediasInfo", "idTVT", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "Title", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "filename", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "startD", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "endD", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "maxCount", "INT", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "param1", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "param2", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "param3", "NVARCHAR(4000)", ref errorT);
                createFieldSQL(ref myConnection, "MediasInfo", "param4", "NVARCHAR(4000)", ref errorT);
                // statsDiffs, like statsMDB, records a lastModified DATETIME against an mdbId INT.
                createTableSQL(ref myConnection, "statsDiffs", "compteur");
                createFieldSQL(ref myConnection, "statsDiffs", "diffId", "INT", ref errorT);
                createFieldSQL(ref myConnection, "statsDiffs", "mdbId", "INT", ref errorT);
                createFieldSQL(ref myConnection, "statsDiffs", "mdbType", "INT", ref errorT);
                createFieldSQL(ref myConnection, "statsDiffs", "lastModified", "DATETIME", ref errorT);

                // Create RefreshTokens table for JWT token management
                createTableSQL(ref myConnection, "RefreshTokens", "id");
                // 255 characters is 510 bytes, within SQL Server's index key size limit, so this
                // column can carry the unique index created below.
                createFieldSQL(ref myConnection, "RefreshTokens", "token", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "RefreshTokens", "user_id", "INT", ref errorT);
                createFieldSQL(ref myConnection, "RefreshTokens", "username", "NVARCHAR(255)", ref errorT);
                createFieldSQL(ref myConnection, "RefreshTokens", "issued_at", "DATETIME", ref errorT);
                createFieldSQL(ref myConnection, "RefreshTokens", "expires_at", "DATETIME", ref errorT);
                // BIT stores 0 or 1 in SQL Server, and any nonzero value written to it is stored
                // as 1.
                createFieldSQL(ref myConnection, "RefreshTokens", "is_revoked", "BIT", ref errorT);
                createFieldSQL(ref myConnection, "RefreshTokens", "device_info", "NVARCHAR(1000)", ref errorT);
                // 50 characters covers the longest textual IPv6 address, which is 45 characters.
                createFieldSQL(ref myConnection, "RefreshTokens", "ip_address", "NVARCHAR(50)", ref errorT);
                // user_id, expires_at and jwt_id each get a non-unique index below; only token is
                // unique.
                createFieldSQL(ref myConnection, "RefreshTokens", "jwt_id", "NVARCHAR(255)", ref errorT);

                // Add indexes for performance
                string indexSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_Token') " +
                                 "CREATE UNIQUE INDEX IX_RefreshTokens_Token ON RefreshTokens(token);";
                // Each statement checks sys.indexes by index name only, across the whole database,
                // so reruns skip an index that already exists. The unique index on token cannot be
                // built while duplicate tokens are present; the exception then goes to the catch
                // below and the version stays unwritten.
                MyCommand = new SqlCommand(indexSQL, myConnection);
                MyCommand.ExecuteNonQuery();
                MyCommand.Dispose();

                indexSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_UserId') " +
                          "CREATE INDEX IX_RefreshTokens_UserId ON RefreshTokens(user_id);";
                // The index commands do not report through errorT: a throw from any of them skips
                // every later step, including the version write.
                MyCommand = new SqlCommand(indexSQL, myConnection);
                MyCommand.ExecuteNonQuery();
                MyCommand.Dispose();

                indexSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_ExpiresAt') " +
                          "CREATE INDEX IX_RefreshTokens_ExpiresAt ON RefreshTokens(expires_at);";
                MyCommand = new SqlCommand(indexSQL, myConnection);
                MyCommand.ExecuteNonQuery();
                MyCommand.Dispose();

                indexSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_JwtId') " +
                          "CREATE INDEX IX_RefreshTokens_JwtId ON RefreshTokens(jwt_id);";
                MyCommand = new SqlCommand(indexSQL, myConnection);
                MyCommand.ExecuteNonQuery();
                MyCommand.Dispose();

                // The version is written last, and only when every step above succeeded, so that
                // a failed step runs again on the next opening.
                if (errorT == null)
                {
                    // SQL still holds the UPDATE or INSERT chosen above, since nothing after that
                    // point reassigns it. A caller that passes in a non-null errorT never gets the
                    // version written.
                    MyCommand = new SqlCommand(SQL, myConnection);
                    MyCommand.ExecuteNonQuery();
                    MyCommand.Dispose();
                }
            } // if (dbChanged==1)
        }
        catch (Exception erreur)
        {
            // Any exception from the read, a helper or an index lands here; the message replaces
            // whatever errorT held, and the remaining steps, including the version write, are
            // skipped.
            AjouteDebugSQL("updateDatabaseDefinitionSQL1 error=" + erreur.Message);//---DEBUG
            errorT = erreur.Message;
        }
    }
}
