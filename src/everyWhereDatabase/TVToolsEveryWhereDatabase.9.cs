/*
 * Provides the SQL Server access for a partial class: finding the computers of a schedule level,
 * loading and saving a company's row of numbered options, checking for and creating tables and
 * columns, building and checking a consolidated copy of the statsDiffs table, and emptying
 * DeviceStates. Each public method that does not take a connection builds its own from
 * myConnectionString, opens it, runs its statements and closes it in a finally block. Failures are
 * not thrown to the caller but reported through a ref errorT string or through AjouteDebugSQL.
 * chargeOptionsSQL sets this.ok to 1 once it reads a row, and
 * chercheDiffuseurForCurrentScheduleLevelSQL returns 0 until then, so options must be loaded
 * first. The test table from CreateTestTable must exist before RunTestStoredProcedure or
 * CompareResults can work, because both read statsDiffs_Test.
 */
using System;
using System.Data;
using System.Linq;
using QuaviZo.sources;
using System.Data.SqlClient;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Data.Common;
namespace everyWhereDatabase

{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <returns>
        /// numero de la machine active
        /// </returns>

        public int chercheDiffuseurForCurrentScheduleLevelSQL(int scheduleLevel, ref String name, ref int nbre, ref String errorT)
        {
            // Until chargeOptionsSQL has read an options row, ok is not 1, so the method returns 0
            // at once and leaves name, nbre and errorT untouched.
            if (this.ok != 1) {
                return 0;
            }
            SqlConnection SqlConnexion = null;

            // Stays 0 when no computer has this level or when the counterID of the first row
            // cannot be parsed, so a caller cannot tell those two cases apart from the return
            // value alone.
            int hostNumber = 0;

            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);
                if (SqlConnexion != null)
                {
                    ((DbConnection)SqlConnexion).Open();
                    // Selects every computer whose Level matches; with no ORDER BY, which matching
                    // row comes first is up to the server.
                    String RQ = "SELECT * FROM Computers WHERE ((Computers.Level)='" + scheduleLevel.ToString() + "');";
                    using (SqlCommand cmd = new SqlCommand(RQ))
                    {
                        cmd.Connection = SqlConnexion;//Linking constructor to connection
                        using (SqlDataReader readerSQL = cmd.ExecuteReader())
                        {
                            //on va chercher les ordinateurs correspondant à au scheduleLevel
                            Boolean first = true;
                            // Walks all matching rows: only the first supplies the host number and
                            // PCName, while every row adds one to nbre. For example, with nbre at
                            // 0 and three computers at this level, nbre ends at 3 and name holds
                            // the first row's PCName.
                            while (readerSQL.Read())
                            {
                                if (first)
                                {
                                    first = false;
                                    try
                                    {
                                        // If myIntParse throws, the error goes into errorT,
                                        // hostNumber keeps 0 and the loop goes on, so name is
                                        // still set and nbre still counted.
                                        hostNumber = myIntParse((String)readerSQL["counterID"].ToString());
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = "chercheDiffuseurForCurrentScheduleLevelCE: error in Parse " + e.Message;
                                    }
                                    name = readerSQL["PCName"].ToString();
                                }
                                // nbre is added to rather than reset, so the caller must set its
                                // starting value, normally 0, before the call.
                                nbre = nbre + 1;
                            }
                            readerSQL.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Replaces any parse message written earlier; the method still returns whatever
                // hostNumber held before the exception.
                errorT = "chercheDiffuseurForCurrentScheduleLevelCE " + ex.Message;
            }
            finally
            {
                // Closes only a connection that reached the Open state, so a failure in the
                // constructor or in Open does not trigger a second exception here.
                if (((IDisposable)SqlConnexion) != null && ((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }//on ferme la connexion la lecteur
            }

            return hostNumber;

        }

        public TVTOptionsEVW chargeOptionsSQL(int company_ID,ref String errorT)
        {
            // This object is returned even on failure, keeping whatever defaults its constructor
            // set for the fields the reader did not reach.
            TVTOptionsEVW tvto = new TVTOptionsEVW();
            // Cleared first so that a null errorT after the call means the read went through
            // without an exception.
            errorT = null;
            SqlConnection SqlConnexion = null;

            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);

                if (SqlConnexion != null)
                {
                    String RQ = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    using (SqlCommand cmd = new SqlCommand(RQ))
                    {
                        SqlConnexion.Open();
                        cmd.Connection = SqlConnexion;//Linking constructor to connection;
                        // CloseConnection makes closing the reader close the connection too; the
                        // finally block still checks State and disposes the connection.
                        using (SqlDataReader readerSQL = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                        {

                            int fields = readerSQL.FieldCount;
                            // Only the first row for the company is used; when no row exists, ok
                            // is not set and tvto keeps its defaults.
                            if (readerSQL.Read())
                            {
                                //mainOptions
                                if (readerSQL["tvtoolsLocalDir"] != null)
                                {
                                    tvto.tvtoolsLocalDir = readerSQL["tvtoolsLocalDir"].ToString();
                                }
                                else { tvto.tvtoolsLocalDir = null; }
                                int j = 0;
                                // The option columns are numbered from 1, so j = 0 reads bufSX1
                                // and bufVX1, up to bufSX{optionsNumber}; a missing column makes
                                // the indexer throw, which lands in the catch with tvto partly
                                // filled and ok not set.
                                for (j = 0; j < tvto.optionsNumber; j++)
                                {
                                    string keyS = "bufSX" + (j + 1).ToString();
                                    if (readerSQL[keyS] != null)
                                    {
                                        tvto.bufSX[j] = readerSQL[keyS].ToString();
                                    }
                                    else { tvto.bufSX[j] = null; }

                                    keyS = "bufVX" + (j + 1).ToString();
                                    if (readerSQL[keyS] != null)
                                    {
                                        string result = readerSQL[keyS].ToString();
                                        // The numeric option is read as text and converted by
                                        // myIntParse, so its column type only has to print as a
                                        // number.
                                        tvto.bufVX[j] = myIntParse(result);
                                    }
                                    else { tvto.bufVX[j] = 0; }
                                }
                                // Marks the options as loaded;
                                // chercheDiffuseurForCurrentScheduleLevelSQL checks this flag
                                // before querying.
                                this.ok = 1;
                            }
                            readerSQL.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is the only signal of failure; the partly filled tvto is
                // still returned.
                errorT = ex.Message;
            }
            finally
            {
                if (SqlConnexion != null)
                {
                    if (((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }
                    ((DbConnection)SqlConnexion).Dispose();
                }//on ferme la connexion et le lecteur
            }

            return tvto;

        }  

        //----------------
        public void sauveOptionsSQL(TVTOptionsEVW tvto, int company_ID, ref String errorT)
        {
            // Cleared first so a null errorT after the call means the UPDATE ran without an
            // exception.
            errorT = null;
            SqlConnection SqlConnexion = null;
            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);
                if (SqlConnexion != null)
                {
                    SqlConnexion.Open();
                    // Builds one UPDATE for all options. With optionsNumber 2, bufVX {5, 7} and
                    // company 3 the text becomes: UPDATE mainOptions SET
                    // tvtoolsLocalDir=@tvtoolsLocalDir, mainOptions.[bufSX1]=@bufSX1,
                    // mainOptions.[bufVX1]='5', mainOptions.[bufSX2]=@bufSX2,
                    // mainOptions.[bufVX2]='7' WHERE ((mainOptions.company_ID)=3);
                    String requete = "UPDATE mainOptions SET ";

                    requete += "tvtoolsLocalDir=@tvtoolsLocalDir,";
                    int j;
                    for (j = 0; j < tvto.optionsNumber; j++)
                    {
                        String bufS = "@bufSX" + (j + 1).ToString();
                        requete = requete + " mainOptions.[bufSX" + (j + 1).ToString() + "]=" + bufS + ",";
                        // Numeric options are written into the text as quoted literals, while the
                        // string options go through the @bufSX parameters added below.
                        requete = requete + " mainOptions.[bufVX" + (j + 1).ToString() + "]='" + tvto.bufVX[j].ToString();
                        // optionsNumber must be at least 1: the closing quote, the WHERE clause
                        // and the end of the SET list are only appended on the last pass.
                        if (j != (tvto.optionsNumber - 1))
                        {
                            requete += "',";
                        }
                        else
                        {
                            requete = requete + "' WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                        }
                    }
                    using (SqlCommand sqlQ = new SqlCommand(requete))
                    {
                        // Parameters are added under the same @bufSXn names the loop above put
                        // into the text, so both loops must use the same numbering.
                        sqlQ.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;
                        for (j = 0; j < tvto.optionsNumber; j++)
                        {
                            String bufS = "@bufSX" + (j + 1).ToString();
                            // A null string option is stored as an empty string.
                            if (tvto.bufSX[j] == null)
                            {
                                sqlQ.Parameters.Add(bufS, SqlDbType.NVarChar, 255).Value = "";
                            }
                            else
                            {
                                sqlQ.Parameters.Add(bufS, SqlDbType.NVarChar, 255).Value = tvto.bufSX[j];
                            }
                        }
                        // The number of rows affected is not checked, so a company with no
                        // mainOptions row leads to no update and no error.
                        sqlQ.Connection = SqlConnexion;
                        ((DbCommand)sqlQ).ExecuteNonQuery();
                        ((DbCommand)sqlQ).Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in building, opening or executing ends up here as the message text.
                errorT = ex.Message;
            }
            finally
            {
                if (SqlConnexion != null)
                {
                    if (((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }
                    ((DbConnection)SqlConnexion).Dispose();
                }//on ferme la connexion access
            }
        }

        //-------------
        //
        //   DoesTableExistSQL: checks for the existence of a table with name tblName
        //   
        //   return
        //     true : the table exists
        //------------
        public bool DoesTableExistSQL(ref SqlConnection myConnection, string tblName)
        {
            // The caller must pass an open connection because GetSchema queries the server; the
            // method does not open or close it.
            bool blnReturn = false;
            // The Tables restrictions are catalog, schema, table name and table type in that
            // order; null means no filter, so a table with this name in any schema counts.
            string[] strRestricts = {
                    null, null, tblName

                    };
            DataTable schemaTable = myConnection.GetSchema("Tables", strRestricts);
            // One or more schema rows means the table exists.
            if (schemaTable.Rows.Count == 0)
            {
                blnReturn = false;
            }
            else
            {
                blnReturn = true;
            }
            schemaTable.Dispose();
            return blnReturn;
        }
        //   DoesFieldExistSQL: checks for the existence of a field with name fldName in the table with name tblName
        //   
        //   return
        //     true : the field exists
        //------------
        public bool DoesFieldExistSQL(ref SqlConnection myConnection, String tblName, String fldName)
        {
            bool blnReturn = false;
            DataTable tbl = new DataTable();


            // Fetching at most one row is enough because Fill builds the column list from the
            // result's metadata even when the table is empty.
            string selectQ = "Select TOP 1 * from " + tblName;

            // A missing table makes Fill throw, and the exception is not caught here but goes to
            // the caller, as createFieldSQL does.
            SqlDataAdapter adp = new SqlDataAdapter(selectQ, myConnection);
            adp.Fill(tbl);

            int column =
            tbl.Columns.IndexOf(fldName);
            // IndexOf returns -1 when no column of that name is in the result.
            if (column == -1)
            {
                blnReturn = false;
            }
            else
            {
                blnReturn = true;
            }
            tbl.Dispose();
            return blnReturn;
        }
        //---------------

        public void createTableSQL(ref SqlConnection myConnection, string tableName,string indexName)
        {
            // An existing table is left as it is, even if it has no column named indexName.
            if (DoesTableExistSQL(ref myConnection, tableName) == false)
            {
                // The new table has only the key column, numbered from 1 in steps of 1; other
                // columns are added later through createFieldSQL. For example, tableName T and
                // indexName id give CREATE TABLE T ([id] INTEGER IDENTITY(1,1) PRIMARY KEY);
                string requete = "CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                using (SqlCommand sqlQ = new SqlCommand(requete))
                {
                    sqlQ.Connection = myConnection;
                    ((DbCommand)sqlQ).ExecuteNonQuery();
                    ((DbCommand)sqlQ).Dispose();
                }
            }
        }
        //---------------
        public void createFieldSQL(ref SqlConnection myConnection, string tableName, string fieldName, string fieldType, ref String errorT)
        {

            try
            {
                // Checks first so that calling again for a column that already exists does
                // nothing.
                if (DoesFieldExistSQL(ref myConnection, tableName, fieldName) == false)
                {//create the field
                    // fieldType is pasted in as the SQL type text; for example tableName T,
                    // fieldName x and fieldType NVARCHAR(255) give ALTER TABLE T ADD [x]
                    // NVARCHAR(255);
                    string requete = "ALTER TABLE " + tableName + " ADD [" + fieldName + "] " + fieldType + ";";

                    using (SqlCommand sqlQ = new SqlCommand(requete))
                    {
                        sqlQ.Connection = myConnection;
                        ((DbCommand)sqlQ).ExecuteNonQuery();
                        ((DbCommand)sqlQ).Dispose();

                    }
                }
            }
            catch (Exception ex)
            {
                // errorT is only written on failure and never cleared on success, so the caller
                // must reset it before the call.
                errorT = ex.Message;
                AjouteDebugSQL("createFieldSQL error:" + errorT);
            }
        }

        public void CreateTestStoredProcedure()
        {
            SqlConnection SqlConnexion = null;
            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);
                if (SqlConnexion != null)
                {
                    SqlConnexion.Open();
                    
                    // OBJECT_ID returns NULL when no object has that name, and ExecuteScalar hands
                    // that NULL back as DBNull.Value.
                    bool procExists = false;
                    using (var checkCmd = new SqlCommand("SELECT OBJECT_ID('sp_ConcateneStatsDiffs_Test')", SqlConnexion))
                    {
                        procExists = checkCmd.ExecuteScalar() != DBNull.Value;
                    }
                    
                    // ALTER is used when the procedure already exists, because CREATE PROCEDURE
                    // fails on an existing name; this lets the method be run again.
                    string dropAndCreateScript = procExists ? "ALTER" : "CREATE";
                    // The procedure works inside one transaction. For each distinct diffId/mdbId
                    // pair with mdbType 0 rows, it counts those rows for today and each of the
                    // three days before. It adds each nonzero count to a row for the same pair and
                    // day whose mdbType is above 0, or inserts such a row dated at midnight. The
                    // mdbType 0 rows are kept, so a second run adds their counts again: 5 rows
                    // today for pair (2, 7) give a new row with mdbType 5, and running again makes
                    // it 10. On error it rolls back and raises the message at severity 16.
                    string sqlProcedure = $@"
        {dropAndCreateScript} PROCEDURE sp_ConcateneStatsDiffs_Test
        AS
        BEGIN
            SET NOCOUNT ON;
            
            DECLARE @ErrorMsg NVARCHAR(MAX);
            DECLARE @Today DATE = CAST(GETDATE() AS DATE);
            
            BEGIN TRY
                BEGIN TRANSACTION;
                
                -- Obtenir tous les couples diffId/mdbId distincts qui ont des enregistrements avec mdbType=0
                DECLARE @StatsCouples TABLE (diffId INT, mdbId INT);
                INSERT INTO @StatsCouples (diffId, mdbId)
                SELECT DISTINCT diffId, mdbId 
                FROM [tvtoolsEVW].[dbo].[statsDiffs_Test] 
                WHERE mdbType = 0;
                
                -- Pour chaque couple diffId/mdbId, traiter les données
                DECLARE @diffId INT, @mdbId INT;
                DECLARE @Count INT;
                DECLARE @CurrentDate DATE;
                
                DECLARE CouplesCursor CURSOR FOR
                SELECT diffId, mdbId FROM @StatsCouples;
                
                OPEN CouplesCursor;
                FETCH NEXT FROM CouplesCursor INTO @diffId, @mdbId;
                
                WHILE @@FETCH_STATUS = 0
                BEGIN
                    -- Traiter jour par jour jusqu'à 4 jours en arrière
                    SET @CurrentDate = @Today;
                    
                    DECLARE @DayCounter INT = 0;
                    WHILE @DayCounter < 4
                    BEGIN
                        -- Compter les enregistrements de type 0 pour ce jour
                        SELECT @Count = COUNT(*) 
                        FROM [tvtoolsEVW].[dbo].[statsDiffs_Test] 
                        WHERE mdbType = 0 
                          AND diffId = @diffId 
                          AND mdbId = @mdbId 
                          AND CONVERT(DATE, lastModified) = @CurrentDate;
                        
                        IF @Count > 0
                        BEGIN
                            -- Vérifier s'il existe déjà un enregistrement consolidé pour ce jour
                            DECLARE @ExistingCount INT = 0;
                            DECLARE @ExistingId INT = NULL;
                            
                            SELECT @ExistingId = compteur, @ExistingCount = mdbType
                            FROM [tvtoolsEVW].[dbo].[statsDiffs_Test]
                            WHERE diffId = @diffId 
                              AND mdbId = @mdbId 
                              AND mdbType > 0
                              AND CONVERT(DATE, lastModified) = @CurrentDate;
                            
                            IF @ExistingId IS NULL
                            BEGIN
                                -- Créer un nouvel enregistrement consolidé
                                INSERT INTO [tvtoolsEVW].[dbo].[statsDiffs_Test] (diffId, mdbId, mdbType, lastModified)
                                VALUES (@diffId, @mdbId, @Count, @CurrentDate);
                            END
                            ELSE
                            BEGIN
                                -- Mettre à jour l'enregistrement existant
                                UPDATE [tvtoolsEVW].[dbo].[statsDiffs_Test]
                                SET mdbType = @ExistingCount + @Count
                                WHERE compteur = @ExistingId;
                            END
                        END
                        
                        -- Passer au jour précédent
                        SET @CurrentDate = DATEADD(DAY, -1, @CurrentDate);
                        SET @DayCounter = @DayCounter + 1;
                    END
                    
                    FETCH NEXT FROM CouplesCursor INTO @diffId, @mdbId;
                END
                
                CLOSE CouplesCursor;
                DEALLOCATE CouplesCursor;
                
                COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
                IF @@TRANCOUNT > 0
                    ROLLBACK TRANSACTION;
                    
                SET @ErrorMsg = ERROR_MESSAGE();
                RAISERROR(@ErrorMsg, 16, 1);
            END CATCH
        END";

                    // The script must be sent as its own batch because CREATE or ALTER PROCEDURE
                    // must be the first statement of a batch.
                    using (SqlCommand cmd = new SqlCommand(sqlProcedure, SqlConnexion))
                    {
                        cmd.ExecuteNonQuery();
                        AjouteDebugSQL("Procédure sp_ConcateneStatsDiffs_Test " + (procExists ? "modifiée" : "créée"));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller gets no sign that the procedure is missing
                // or out of date.
                AjouteDebugSQL("CreateTestStoredProcedure error=" + ex.Message);
            }
            finally
            {
                if (SqlConnexion != null)
                {
                    if (((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }
                    ((DbConnection)SqlConnexion).Dispose();
                }
            }
        }

        public void CompareResults()
        {
            SqlConnection SqlConnexion = null;
            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);
                if (SqlConnexion != null)
                {
                    SqlConnexion.Open();
                    
                    AjouteDebugSQL("Comparaison des résultats...");
                    
                    // Gets both row counts in one query so the log shows how many rows the
                    // consolidation added to the test table.
                    string sqlGlobalCount = @"
            SELECT 
                (SELECT COUNT(*) FROM [tvtoolsEVW].[dbo].[statsDiffs]) AS OriginalCount,
                (SELECT COUNT(*) FROM [tvtoolsEVW].[dbo].[statsDiffs_Test]) AS TestCount";
                    
                    int originalCount = 0, testCount = 0;
                    using (SqlCommand cmd = new SqlCommand(sqlGlobalCount, SqlConnexion))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                originalCount = reader.GetInt32(0);
                                testCount = reader.GetInt32(1);
                            }
                        }
                    }
                    
                    AjouteDebugSQL($"Nombre d'enregistrements - Original: {originalCount}, Test: {testCount}");
                    
                    // Full outer join of the consolidated rows (mdbType above 0) of both tables on
                    // pair and calendar day. The IS NULL tests are needed because comparing
                    // mdbType with a missing side gives no result. Only rows present on one side
                    // or with different counts are kept, labelled by Status.
                    string sqlDiff = @"
            SELECT 
                CASE 
                    WHEN o.compteur IS NULL THEN 'Seulement dans Test'
                    WHEN t.compteur IS NULL THEN 'Seulement dans Original'
                    WHEN o.mdbType <> t.mdbType THEN 'Différence de mdbType'
                    ELSE 'Identique'
                END AS Status,
                ISNULL(o.diffId, t.diffId) AS diffId,
                ISNULL(o.mdbId, t.mdbId) AS mdbId,
                CONVERT(DATE, ISNULL(o.lastModified, t.lastModified)) AS lastModified,
                o.mdbType AS OriginalType,
                t.mdbType AS TestType
            FROM 
                (SELECT * FROM [tvtoolsEVW].[dbo].[statsDiffs] WHERE mdbType > 0) o
                FULL OUTER JOIN
                (SELECT * FROM [tvtoolsEVW].[dbo].[statsDiffs_Test] WHERE mdbType > 0) t
                ON o.diffId = t.diffId AND o.mdbId = t.mdbId 
                    AND CONVERT(DATE, o.lastModified) = CONVERT(DATE, t.lastModified)
            WHERE o.mdbType <> t.mdbType OR o.compteur IS NULL OR t.compteur IS NULL
            ORDER BY Status, diffId, mdbId, lastModified";
                    
                    int diffCount = 0;
                    using (SqlCommand cmd = new SqlCommand(sqlDiff, SqlConnexion))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                diffCount++;
                                // Every difference is counted, but only the first ten in the ORDER
                                // BY order are written to the log.
                                if (diffCount <= 10) // Limiter l'affichage aux 10 premières différences
                                {
                                    string status = reader.GetString(0);
                                    int diffId = reader.GetInt32(1);
                                    int mdbId = reader.GetInt32(2);
                                    DateTime date = reader.GetDateTime(3);
                                    // Column 4 or 5 is NULL for rows present in one table only, so
                                    // each is checked before GetInt32.
                                    object originalType = reader.IsDBNull(4) ? "NULL" : reader.GetInt32(4).ToString();
                                    object testType = reader.IsDBNull(5) ? "NULL" : reader.GetInt32(5).ToString();
                                    
                                    AjouteDebugSQL($"Différence: {status}, diffId={diffId}, mdbId={mdbId}, date={date.ToString("yyyy-MM-dd")}, " +
                                        $"Original={originalType}, Test={testType}");
                                }
                            }
                        }
                    }
                    
                    if (diffCount == 0)
                    {
                        AjouteDebugSQL("Aucune différence trouvée dans les enregistrements consolidés!");
                    }
                    else
                    {
                        AjouteDebugSQL($"Total des différences: {diffCount}");
                    }
                    
                    // Vérifier les totaux pour chaque jour
                    string sqlTotals = @"
            SELECT 
                'Original' AS Source,
                CONVERT(DATE, lastModified) AS Date,
                SUM(mdbType) AS TotalCount
            FROM [tvtoolsEVW].[dbo].[statsDiffs]
            WHERE mdbType > 0
            GROUP BY CONVERT(DATE, lastModified)
            
            UNION ALL
            
            SELECT 
                'Test' AS Source,
                CONVERT(DATE, lastModified) AS Date,
                SUM(mdbType) AS TotalCount
            FROM [tvtoolsEVW].[dbo].[statsDiffs_Test]
            WHERE mdbType > 0
            GROUP BY CONVERT(DATE, lastModified)
            
            ORDER BY Date, Source";
                    
                    AjouteDebugSQL("Totaux par jour:");
                    using (SqlCommand cmd = new SqlCommand(sqlTotals, SqlConnexion))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Pairs rows by day: an Original row stores its date and total, and a
                            // following Test row for the same date logs both totals and their
                            // difference. For example, (Original, D, 40) then (Test, D, 42) logs
                            // Original 40, Test 42, Différence 2; a day present in only one table
                            // is not logged.
                            DateTime? lastDate = null;
                            int? originalTotal = null;
                            
                            while (reader.Read())
                            {
                                string source = reader.GetString(0);
                                DateTime date = reader.GetDateTime(1);
                                int total = reader.GetInt32(2);
                                
                                if (lastDate.HasValue && lastDate.Value == date && source == "Test" && originalTotal.HasValue)
                                {
                                    AjouteDebugSQL($"Date: {date.ToString("yyyy-MM-dd")}, Original: {originalTotal}, Test: {total}, " +
                                        $"Différence: {total - originalTotal}");
                                    
                                    // Réinitialiser pour la prochaine paire Original/Test
                                    originalTotal = null;
                                }
                                else if (source == "Original")
                                {
                                    lastDate = date;
                                    originalTotal = total;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from a missing statsDiffs_Test table, is only logged.
                AjouteDebugSQL("CompareResults error=" + ex.Message);
            }
            finally
            {
                if (SqlConnexion != null)
                {
                    if (((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }
                    ((DbConnection)SqlConnexion).Dispose();
                }
            }
        }

        public void RunTestStoredProcedure()
        {
            SqlConnection SqlConnexion = null;
            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);
                if (SqlConnexion != null)
                {
                    SqlConnexion.Open();
                    
                    AjouteDebugSQL("Exécution de la procédure stockée de test...");
                    
                    // Runs the procedure built by CreateTestStoredProcedure; if it was never
                    // created, the server error is logged in the catch below.
                    using (SqlCommand cmd = new SqlCommand("EXEC sp_ConcateneStatsDiffs_Test", SqlConnexion))
                    {
                        // CommandTimeout is in seconds, so 3600 allows one hour before the client
                        // gives up.
                        cmd.CommandTimeout = 3600; // Augmenter le timeout à 1 heure pour les grandes tables
                        cmd.ExecuteNonQuery();
                    }
                    AjouteDebugSQL("Procédure stockée de test terminée");
                }
            }
            catch (Exception ex)
            {
                // An error raised by the procedure's CATCH block arrives here as a SqlException,
                // after the procedure has rolled back its own transaction.
                AjouteDebugSQL("RunTestStoredProcedure error=" + ex.Message);
            }
            finally
            {
                if (SqlConnexion != null)
                {
                    if (((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }
                    ((DbConnection)SqlConnexion).Dispose();
                }
            }
        }

        public void CreateTestTable()
        {
            SqlConnection SqlConnexion = null;
            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);
                if (SqlConnexion != null)
                {
                    SqlConnexion.Open();
                    
                    // Vérifier si la table de test existe déjà et la supprimer si nécessaire
                    bool tableExists = false;
                    // Uses the same existence test as the procedure check, with a three-part name
                    // so the check does not depend on the connection's current database.
                    using (SqlCommand cmd = new SqlCommand("SELECT OBJECT_ID('tvtoolsEVW.dbo.statsDiffs_Test')", SqlConnexion))
                    {
                        tableExists = cmd.ExecuteScalar() != DBNull.Value;
                    }
                    
                    if (tableExists)
                    {
                        // Dropping the existing copy means each run starts again from the current
                        // statsDiffs, and earlier test results are lost.
                        using (SqlCommand cmd = new SqlCommand("DROP TABLE [tvtoolsEVW].[dbo].[statsDiffs_Test]", SqlConnexion))
                        {
                            cmd.ExecuteNonQuery();
                            AjouteDebugSQL("Table statsDiffs_Test supprimée");
                        }
                    }
                    
                    // Créer la table de test en copiant la structure
                    string sqlCreateTable = @"
            SELECT *
            INTO [tvtoolsEVW].[dbo].[statsDiffs_Test]
            FROM [tvtoolsEVW].[dbo].[statsDiffs]
            WHERE 1 = 0";

                    using (SqlCommand cmd = new SqlCommand(sqlCreateTable, SqlConnexion))
                    {
                        cmd.ExecuteNonQuery();
                        AjouteDebugSQL("Table statsDiffs_Test créée");
                    }
                    
                    // Ajouter une clé primaire à la table de test
                    string sqlAddPrimaryKey = @"
            IF NOT EXISTS (SELECT * FROM sys.key_constraints 
                           WHERE name = 'PK_statsDiffs_Test' 
                           AND parent_object_id = OBJECT_ID('tvtoolsEVW.dbo.statsDiffs_Test'))
            ALTER TABLE [tvtoolsEVW].[dbo].[statsDiffs_Test] 
            ADD CONSTRAINT PK_statsDiffs_Test PRIMARY KEY (compteur)";

                    using (SqlCommand cmd = new SqlCommand(sqlAddPrimaryKey, SqlConnexion))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    
                    // Copier les données
                    string sqlCopyData = @"
            SET IDENTITY_INSERT [tvtoolsEVW].[dbo].[statsDiffs_Test] ON;
            
            INSERT INTO [tvtoolsEVW].[dbo].[statsDiffs_Test] 
                (compteur, diffId, mdbId, mdbType, lastModified)
            SELECT 
                compteur, diffId, mdbId, mdbType, lastModified 
            FROM [tvtoolsEVW].[dbo].[statsDiffs];
            
            SET IDENTITY_INSERT [tvtoolsEVW].[dbo].[statsDiffs_Test] OFF;";
                    
                    using (SqlCommand cmd = new SqlCommand(sqlCopyData, SqlConnexion))
                    {
                        cmd.ExecuteNonQuery();
                        AjouteDebugSQL("Données copiées dans statsDiffs_Test");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure at any step stops the later ones; for example, if the copy fails after
                // the table is created, an empty statsDiffs_Test is left behind.
                AjouteDebugSQL("CreateTestTable error=" + ex.Message);
            }
            finally
            {
                if (SqlConnexion != null)
                {
                    if (((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }
                    ((DbConnection)SqlConnexion).Dispose();
                }
            }
        }
        /// <summary>
        /// nettoyage de la base (DeviceStates)
        /// </summary>
        public void cleanDatabaseSQL()
        {
            SqlConnection SqlConnexion = null;
            try
            {
                SqlConnexion = new SqlConnection(myConnectionString);

                if (SqlConnexion != null)
                {
                    SqlConnexion.Open();
                    // Removes every row of DeviceStates with no condition.
                    String RQ = "DELETE FROM DeviceStates;";
                    using (SqlCommand sqlWrite = new SqlCommand(RQ))
                    {
                        sqlWrite.Connection = SqlConnexion;//Linking constructor to connection
                        ((DbCommand)sqlWrite).ExecuteNonQuery();
                        ((DbCommand)sqlWrite).Dispose();//ferme le curseur writer (pas de close pour ce type)
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("cleanDatabaseSQL error=" + ex.Message);
            }
            finally
            {
                if (SqlConnexion != null)
                {
                    if (((DbConnection)SqlConnexion).State == ConnectionState.Open) { ((DbConnection)SqlConnexion).Close(); }
                    ((DbConnection)SqlConnexion).Dispose();
                }//on ferme la connexion
            }
            // Appels au nettoyage des tables d'authentification
            CleanupExpiredTokens();
            // These calls come after the finally block, so they run whether or not the delete
            // worked, and because they are outside the try, anything they throw goes to the
            // caller.
            CleanupExpiredRegistrationCodes();
        } 
    }
}
