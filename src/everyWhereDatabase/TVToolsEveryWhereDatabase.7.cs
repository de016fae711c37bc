/*
 * Reads and writes rows of the MapBoxMT, MediasI and MediasInfo tables in a SQL Server database,
 * and empties the MediasInfo, DeviceStates, MasterDBVersions and PPCCommands tables. Every method
 * first checks the shared ok field and does nothing unless it equals 1. It then opens its own
 * SqlConnection from myConnectionString, runs one or more commands, and closes and disposes the
 * connection in a finally block. Exceptions never leave these methods: the message is copied into
 * the caller's ref errorT string, most methods also pass it to AjouteDebugSQL, and errorT is left
 * untouched when nothing fails. Text fields and dates travel as typed parameters, while the
 * remaining fields are turned into text with ToString and placed straight into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using sources = QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Inserts one MapBoxMT row built from the item and returns the identity value that the
        /// insert generated. It returns 0 without touching the database when ok is not 1. It also
        /// returns 0 when any step throws, and in that case errorT receives the exception message.
        /// A caller can tell the two zero results apart only by whether errorT changed.
        /// </summary>
        public Int32  insertMapBoxMTItemSQL(sources.mapBoxMTItem computer, ref string errorT)
        {
            // Stays 0 unless the identity query at the end succeeds.
            Int32 idReturned = 0;
            // The shared ok flag must be exactly 1. With any other value, every method here
            // returns its default result without opening a connection.
            if (ok != 1)
            {
                return idReturned;
            }

            // Declared outside the try so that the finally block can close and dispose it even
            // when Open or a command throws.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The column list and the VALUES list are built in the same order. Their
                    // fourteen entries must stay aligned one to one whenever either list is
                    // edited.
                    string query = "INSERT INTO MapBoxMT([type],[param1],[param2],[param3],[param4],[asked],[last],[authorized],[refreshEvery],[maxCallsPerDay],[iparam1],[iparam2],[iparam3],[iparam4]";
                    query += ") VALUES (";
                    // type, authorized, refreshEvery, maxCallsPerDay and iparam1 to iparam4 go
                    // into the SQL text as quoted ToString results rather than as parameters. The
                    // server must be able to convert each of these texts to its column type; if it
                    // cannot, the insert fails and control lands in the catch.
                    query = query + "'" + computer.type.ToString() + "',";
                    query += "@param1,";
                    query += "@param2,";
                    query += "@param3,";
                    query += "@param4,";
                    // The asked and last placeholders are both bound below to the same timestamp.
                    query += "@asked,";
                    query += "@lastDate,";
                    query = query + "'" + computer.authorized.ToString() + "',";
                    query = query + "'" + computer.refreshEvery.ToString() + "',";
                    query = query + "'" + computer.maxCallsPerDay.ToString() + "',";
                    query = query + "'" + computer.iparam1.ToString() + "',";
                    query = query + "'" + computer.iparam2.ToString() +  "',";
                    query = query + "'" + computer.iparam3.ToString() +  "',";
                    query = query + "'" + computer.iparam4.ToString() +  "'";
                    query += ");"; ;
                    // A single DateTime.Now value is used for both asked and last, so a new row
                    // starts with identical times in those two columns.
                    var toto = DateTime.Now;
                    // The command is created without a connection. It is attached only just before
                    // execution, after all parameters have been added.
                    var cmd1 = new SqlCommand(query);
                    cmd1.Parameters.Add("@asked", SqlDbType.DateTime).Value = toto;
                    cmd1.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = toto;
                    // Null and empty text are both stored as an empty string, never as a database
                    // NULL. The parameter is declared with a fixed size of 255.
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        

                            // Non-empty text gets a declared size of twice its length plus one.
                            // For example, "abc" has length 3, which becomes 4, so the parameter
                            // is declared with size 8. That is larger than the three characters,
                            // so the value is sent whole.
                            Int32 length = computer.param1.Length;
                            length++;
                            cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, length * 2).Value = computer.param1;
                       
                    }
                    // Same null-or-empty rule and same size rule as param1.
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param2.Length;
                        length++;
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, length * 2).Value = computer.param2;
                    }
                    // Same null-or-empty rule and same size rule as param1.
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param3.Length;
                        length++;
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, length * 2).Value = computer.param3;
                    }
                    // Same null-or-empty rule and same size rule as param1.
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                       Int32 length = computer.param4.Length;
                        length++;
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, length * 2).Value = computer.param4;
                    }

                    cmd1.Connection = conn;
                    // This executes the INSERT. If it throws, no row was added and idReturned
                    // stays 0.
                    cmd1.ExecuteNonQuery();


                    // The same command and the same open connection are reused, so @@Identity sees
                    // the identity produced by the insert just run in this session. A separate
                    // connection would not return that value.
                    query = "Select @@Identity";
                    cmd1.CommandText = query;
                    // @@Identity comes back as a numeric value, which Convert.ToInt32 turns into
                    // the int handed to the caller. If this step throws, the row already exists
                    // but the method still returns 0.
                    idReturned = Convert.ToInt32(cmd1.ExecuteScalar());
                  

                    cmd1.Dispose();
                }


            }
            catch (Exception erreur)
            {
                // The failure is logged through AjouteDebugSQL, prefixed with the method name, and
                // also handed back through errorT. Nothing is rethrown.
                AjouteDebugSQL("insertMapBoxMTItemSQL error=" + erreur.Message);
                errorT = erreur.Message;

            }
            finally
            {
                // Runs on success and failure alike. It closes the connection only if it actually
                // reached the Open state, and then disposes it in every case.
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return idReturned;
        }

        /// <summary>
        /// Overwrites every stored column of the MapBoxMT row whose compteur equals the item's
        /// counter. It returns true once the UPDATE has executed, even when no row matched, because
        /// the affected row count is not checked. It returns false when ok is not 1 or when an
        /// exception is caught, and in the latter case the message goes into errorT.
        /// </summary>
        public bool updateMapBoxMTItemSQL(sources.mapBoxMTItem computer, ref string errorT)
        {
            bool ret = false;
            if (ok != 1)
            {
                return ret;
            }
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // As in the insert, the four text fields go through parameters. type,
                    // authorized, refreshEvery, maxCallsPerDay, iparam1 to iparam4 and the key
                    // counter are quoted ToString literals. The WHERE clause compares the compteur
                    // column with the item's counter.
                    string query = "UPDATE MapBoxMT SET " +
                        "" + " [type]='" + computer.type.ToString() + "',"
                        + "" + "[param1]=@param1,"
                        + "" + "[param2]=@param2,"
                        + "" + "[param3]=@param3,"
                        + "" + "[param4]=@param4,"
                        + "" + "[asked]=@asked,"
                        + "" + "[last]=@lastDate,"
                        + "" + "[authorized]='" + computer.authorized.ToString() + "',"
                        + "" + "[refreshEvery]='" + computer.refreshEvery.ToString() + "',"
                        + "" + "[maxCallsPerDay]='" + computer.maxCallsPerDay.ToString() + "',"
                        + "" + "[iparam1]='" + computer.iparam1.ToString() + "',"
                        + "" + "[iparam2]='" + computer.iparam2.ToString() + "',"
                        + "" + "[iparam3]='" + computer.iparam3.ToString() + "',"
                        + "" + "[iparam4]='" + computer.iparam4.ToString() + "'"
                        + " WHERE (([compteur])='" + computer.counter.ToString() + "');";
            
                    // On update, only last takes the current time. asked is written back from the
                    // item's own asked value, so a caller who wants asked kept must pass the value
                    // it previously read.
                    DateTime toto = DateTime.Now;
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Parameters.Add("@asked", SqlDbType.DateTime).Value = computer.asked;
                    cmd1.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = toto;
                    // A null or empty string overwrites the stored text with an empty string. An
                    // item whose param1 was never filled therefore clears that column.
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param1.Length;
                        length++;
                        cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, length * 2).Value = computer.param1;
                    }
                    // Same overwrite rule and size rule as param1.
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param2.Length;
                        length++;
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, length * 2).Value = computer.param2;
                    }
                    // Same overwrite rule and size rule as param1.
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param3.Length;
                        length++;
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, length * 2).Value = computer.param3;
                    }
                    // Same overwrite rule and size rule as param1.
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param4.Length;
                        length++;
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, length * 2).Value = computer.param4;
                    }

                    cmd1.Connection = conn;
                    cmd1.ExecuteNonQuery();



                    cmd1.Dispose();
                    // Set only after ExecuteNonQuery has returned, so true means the statement ran
                    // without error, not that a row changed.
                    ret = true;
                }


            }
            catch (Exception erreur)
            {
                // The failure is logged with the method name and copied to errorT, and ret stays
                // false.
                AjouteDebugSQL("updateMapBoxMTItemSQL error=" + erreur.Message);
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Deletes the MapBoxMT row whose compteur equals id. It returns true when the statement
        /// ran, including when no row had that id. It returns false when ok is not 1 or when an
        /// exception occurred.
        /// </summary>
        public bool deleteMapBoxMTItemSQL(Int32 id, ref string errorT)
        {
            bool ret = false;
            if (ok != 1)
            {
                return ret;
            }
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // id is an Int32, so its ToString is only digits, with a minus sign for
                    // negative values, when it is placed in the SQL text.
                    string query = "DELETE FROM MapBoxMT WHERE ((MapBoxMT.compteur)=" +
                       id.ToString() + ");";
                    SqlCommand cmd1 = new SqlCommand(query);
                    cmd1.Connection = conn;
                    cmd1.ExecuteNonQuery();

                    cmd1.Dispose();
                    // true only reports that the DELETE executed without error.
                    ret = true;
                }


            }
            catch (Exception erreur)
            {
                // This failure is reported only through errorT, with no AjouteDebugSQL log line.
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads every row of MediasI into TVToolsResponseMediasIEVW objects, ordered by Title. The
        /// query has no WHERE clause, so all rows come back whatever status is passed. It returns
        /// an empty list when ok is not 1. When an exception is caught, the list holds the rows
        /// already read before the failure.
        /// </summary>
        public List<sources.TVToolsResponseMediasIEVW> getMediasIListSQL(Int32 status, ref string errorT)
        {
            // Created before the ok check, so callers always receive a non-null list.
            List<sources.TVToolsResponseMediasIEVW> responses = new List<sources.TVToolsResponseMediasIEVW>();

            if (ok != 1)
            {
                return responses;
            }
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string theQuery = "";

                   
                        // SELECT * is read by column position below, so MediasI must have its
                        // columns in this order: compteur, idTVT, Title, filename, startD, endD,
                        // maxCount, param1, param2, param3, param4. Adding or moving a column
                        // shifts every ordinal after it.
                        theQuery = "SELECT * " +
                            " FROM MediasI " +
                            " ORDER BY MediasI.Title;";
                   

                    SqlCommand cmd1 = new SqlCommand(theQuery);
                    cmd1.Connection = conn;
                    SqlDataReader answer = cmd1.ExecuteReader();
                    // Each Read advances to the next row in Title order and yields one new object.
                    while (answer.Read())
                    {
                        sources.TVToolsResponseMediasIEVW theData = new sources.TVToolsResponseMediasIEVW();
                     
                        // Each column is checked with IsDBNull first, so a NULL leaves that
                        // property at the value a fresh object has. A non-NULL value of a
                        // different SQL type makes the typed getter throw, which ends the loop
                        // through the catch.
                        if (!answer.IsDBNull(0))
                        {
                            theData.compteur = answer.GetInt32(0);
                        }
                        if (!answer.IsDBNull(1))
                        {
                            theData.idTVT = answer.GetInt32(1);
                        }

                        if (!answer.IsDBNull(2))
                        {
                            theData.Title = answer.GetString(2);
                        }

                        if (!answer.IsDBNull(3))
                        {
                            theData.filename = answer.GetString(3);
                        }
                        if (!answer.IsDBNull(4))
                        {
                            // startD and endD are read with GetDateTime. The insert and save
                            // methods treat these same properties as optional through HasValue.
                            theData.startD = answer.GetDateTime(4);
                        }
                        if (!answer.IsDBNull(5))
                        {
                            theData.endD = answer.GetDateTime(5);
                        }
                        if (!answer.IsDBNull(6))
                        {
                            theData.maxCount = answer.GetInt32(6);
                        }

                        // The four text parameters take ordinals 7 to 10 and are read as strings.
                        if (!answer.IsDBNull(7))
                        {
                            theData.param1 = answer.GetString(7);
                        }
                        if (!answer.IsDBNull(8))
                        {
                            theData.param2 = answer.GetString(8);
                        }
                        if (!answer.IsDBNull(9))
                        {
                            theData.param3 = answer.GetString(9);
                        }

                        if (!answer.IsDBNull(10))
                        {
                            theData.param4 = answer.GetString(10);
                        }
                       
                        // An object is added only after all eleven columns are copied, so a row
                        // that fails midway does not appear in the list.
                        responses.Add(theData);
                    }
                    // The reader is closed here, before the finally block closes the connection.
                    answer.Close();
                    answer.Dispose();
                }

            }
            catch (Exception erreur)
            {
                // The error is logged and copied to errorT, and the partly filled list is still
                // returned below.
                AjouteDebugSQL("getMediasIListSQL error=" + erreur.Message);
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }


            return responses;
        }

        /// <summary>
        /// Inserts one MediasI row and returns its new identity, or 0 when ok is not 1 or when an
        /// exception is caught. startD and endD are optional. Each is added to both the column list
        /// and the VALUES list only when it has a value, so an absent date is left for the database
        /// to fill.
        /// </summary>
        public Int32 insertMediasISQL(sources.TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            Int32 idReturned = 0;
            if (ok != 1)
            {
                return idReturned;
            }

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string query = "INSERT INTO MediasI([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    // Optional columns are appended in the fixed order startD then endD, matching
                    // the order of @maDate and @maDate1 in the VALUES list. For an item with only
                    // endD set, the statement ends with ",[endD]) VALUES (...,
                    // @param4,@maDate1);".
                    if (
                        (computer.startD.HasValue)
                        )
                    {
                        query += ",[startD]";
                    }
                    if (
                       computer.endD.HasValue
                        )
                    {
                        query += ",[endD]";
                    }
                    query += ") VALUES (";
                    // idTVT and maxCount are written as quoted ToString literals. Title, filename
                    // and the four param fields are parameters.
                    query = query + "'" + computer.idTVT.ToString() + "',";
                    query += "@Title,";
                    query += "@filename,";
                    query = query + "'" + computer.maxCount.ToString() + "',";
                    query += "@param1,";
                    query += "@param2,";
                    query += "@param3,";
                    query += "@param4";
                    // These checks must stay identical to the column checks above. Otherwise the
                    // number of values would no longer match the number of columns.
                    if (
                        (computer.startD.HasValue)
                        )
                    {
                        query +=",@maDate";
                    }
                    if (
                       computer.endD.HasValue
                        )
                    {
                        query += ",@maDate1";
                    }

                    query += ");"; ;
                    var cmd1 = new SqlCommand(query);
                   
                    
                    // Each date parameter is added only under the same HasValue test that put its
                    // placeholder in the SQL. A placeholder with no matching parameter makes the
                    // server reject the statement.
                    if (
                       computer.startD.HasValue
                        )
                    {
                        cmd1.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.startD.Value;
                    }


                    if (
                      computer.endD.HasValue
                      )
                    {
                        cmd1.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.endD.Value;
                    }
                    // Title and filename follow the same rule as the param fields. Null or empty
                    // becomes an empty string with size 255; otherwise the size is twice the
                    // length plus one.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd1.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {

                        Int32 length = computer.Title.Length;
                        length++;
                        cmd1.Parameters.Add("@Title", SqlDbType.NVarChar, length * 2).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd1.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {

                        Int32 length = computer.filename.Length;
                        length++;
                        cmd1.Parameters.Add("@filename", SqlDbType.NVarChar, length * 2).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param1.Length;
                        length++;
                        cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, length * 2).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param2.Length;
                        length++;
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, length * 2).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param3.Length;
                        length++;
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, length * 2).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param4.Length;
                        length++;
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, length * 2).Value = computer.param4;
                    }


                    cmd1.Connection = conn;
                    cmd1.ExecuteNonQuery();


                    // Reuses the same command and connection, as insertMapBoxMTItemSQL does, so
                    // that @@Identity refers to this insert.
                    query = "Select @@Identity";
                    cmd1.CommandText = query;
                    idReturned = Convert.ToInt32(cmd1.ExecuteScalar());


                    cmd1.Dispose();
                }


            }
            catch (Exception erreur)
            {
                // Reported only through errorT, with no AjouteDebugSQL log line. idReturned stays
                // 0.
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return idReturned;
        }

        /// <summary>
        /// Updates the MediasI row whose compteur equals the item's compteur. It returns true once
        /// the UPDATE ran without error, whether or not a row matched. It returns false when ok is
        /// not 1 or when an exception was caught.
        /// </summary>
        public bool saveMediasISQL(sources.TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            bool ret = false;
            if (ok != 1)
            {
                return ret;
            }
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // idTVT is written unquoted and maxCount quoted, both as ToString literals.
                    // Title and filename are parameters.
                    string query = "UPDATE MediasI SET "
                        + "[idTVT]=" + computer.idTVT.ToString() 
                        + ",[Title]=@Title"
                        + ",[filename]=@filename";
                    // A date without a value is left out of the SET list, so the stored startD or
                    // endD is kept rather than cleared. A save therefore cannot reset a date to
                    // NULL.
                    if (
                        (computer.startD.HasValue)
                        )
                    {
                        query += ",[startD]=@maDate";
                    }
                    if (
                       computer.endD.HasValue
                        )
                    {
                        query += ",[endD]=@maDate1";
                    }

                    // This part continues the SET list after any optional date assignments. Each
                    // clause starts with a comma, so the list stays valid whether zero, one or two
                    // dates were included.
                    query += ",[maxCount]='" + computer.maxCount.ToString() + "'"
                        + ",[param1]=@param1"
                        + ",[param2]=@param2"
                        + ",[param3]=@param3"
                        + ",[param4]=@param4";
                    



                    // compteur is the row key and is placed in the text as an unquoted number.
                    query += " WHERE (([compteur])=" + computer.compteur.ToString() + ");";

                    var cmd1 = new SqlCommand(query);
                    // The date parameters mirror the SET clauses chosen above, so a parameter is
                    // added exactly when its placeholder is present.
                    if (
                       computer.startD.HasValue
                        )
                    {
                        cmd1.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.startD.Value;
                    }


                    if (
                      computer.endD.HasValue
                      )
                    {
                        cmd1.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.endD.Value;
                    }
                    // Unlike dates, text fields are always written. A null or empty Title becomes
                    // an empty string in the row.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd1.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {

                        Int32 length = computer.Title.Length;
                        length++;
                        cmd1.Parameters.Add("@Title", SqlDbType.NVarChar, length * 2).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd1.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {

                        Int32 length = computer.filename.Length;
                        length++;
                        cmd1.Parameters.Add("@filename", SqlDbType.NVarChar, length * 2).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param1.Length;
                        length++;
                        cmd1.Parameters.Add("@param1", SqlDbType.NVarChar, length * 2).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param2.Length;
                        length++;
                        cmd1.Parameters.Add("@param2", SqlDbType.NVarChar, length * 2).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param3.Length;
                        length++;
                        cmd1.Parameters.Add("@param3", SqlDbType.NVarChar, length * 2).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        Int32 length = computer.param4.Length;
                        length++;
                        cmd1.Parameters.Add("@param4", SqlDbType.NVarChar, length * 2).Value = computer.param4;
                    }


                    cmd1.Connection = conn;
                    cmd1.ExecuteNonQuery();



                    cmd1.Dispose();
                    // Reached only after the UPDATE returned without throwing.
                    ret = true;
                }


            }
            catch (Exception erreur)
            {
                // Reported only through errorT, so ret stays false.
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Empties the DeviceStates, MasterDBVersions and PPCCommands tables over one connection.
        /// Each DELETE has its own try, so a failure on one table is logged and the next table is
        /// still attempted; errorT ends up holding the message of the last failure. The deletes are
        /// separate statements with no transaction, so earlier tables stay emptied if a later one
        /// fails.
        /// </summary>
        public void deletePlayerPCTableSQL(ref string errorT)
        {
            if (ok != 1)
            {
                return;
            }
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The error1, error2 and error3 suffixes in the log text show which of the
                    // three deletes failed.
                    try
                    {
                        string query = "DELETE FROM DeviceStates;";
                        var cmd1 = new SqlCommand(query);
                        cmd1.Connection = conn;
                        cmd1.ExecuteNonQuery();

                        cmd1.Dispose();
                    }
                    catch (Exception erreur)
                    {
                        AjouteDebugSQL("deleteMediasInfoSQL error1=" + erreur.Message);
                        errorT = erreur.Message;

                    }
                    // This runs even if the DeviceStates delete failed, because that failure was
                    // caught above.
                    try
                    {
                        string query = "DELETE FROM MasterDBVersions;";
                        var cmd1 = new SqlCommand(query);
                        cmd1.Connection = conn;
                        cmd1.ExecuteNonQuery();
                        cmd1.Dispose();
                    }
                    catch (Exception erreur)
                    {
                        AjouteDebugSQL("deleteMediasInfoSQL error2=" + erreur.Message);
                        errorT = erreur.Message;

                    }
                    // This is the last delete. If it fails, its message replaces any earlier one
                    // in errorT.
                    try
                    {
                        string query = "DELETE FROM PPCCommands;";
                        var cmd1 = new SqlCommand(query);
                        cmd1.Connection = conn;
                        cmd1.ExecuteNonQuery();
                        cmd1.Dispose();
                    }
                    catch (Exception erreur)
                    {
                        AjouteDebugSQL("deleteMediasInfoSQL error3=" + erreur.Message);
                        errorT = erreur.Message;

                    }

                }


            }
            catch (Exception erreur)
            {
                // The outer catch handles failures outside the three inner blocks, such as the
                // connection failing to open. In that case no table is touched.
                AjouteDebugSQL("deleteMediasInfoSQL error=" + erreur.Message);
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

        }
        /// <summary>
        /// Deletes rows from MediasInfo. With mode 1, only rows whose startD is more than 15 days
        /// before now are removed. Any other mode value removes every row.
        /// </summary>
        public void deleteMediasInfoSQL(ref string errorT, Int32 mode)
        {
            if (ok != 1)
            {
                return;
            }
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The default statement removes every row. Only mode 1 replaces it with the
                    // filtered one.
                    string query = "DELETE FROM MediasInfo;";
                    if (mode == 1)
                    {
                        query = "DELETE FROM MediasInfo WHERE MediasInfo.startD<@maDate;";
                    }
                   
                    var cmd1 = new SqlCommand(query);
                    // Both the SQL text and the @maDate parameter depend on the same mode test, so
                    // the placeholder exists exactly when the parameter is added.
                    if (mode == 1)
                    {
                        // The cutoff is the current local time minus 15 days. A call made at noon
                        // removes rows whose startD is before noon fifteen days earlier. Rows
                        // whose startD is NULL fail the comparison and are kept in mode 1.
                        var toto = DateTime.Now;
                        toto = toto.AddDays(-15);
                        cmd1.Parameters.Add("@maDate", SqlDbType.DateTime).Value = toto;
                    }
                    cmd1.Connection = conn;
                    cmd1.ExecuteNonQuery();

                    cmd1.Dispose();
                }


            }
            catch (Exception erreur)
            {
                // The failure is logged and copied to errorT. Nothing signals success, so callers
                // rely on errorT alone.
                AjouteDebugSQL("deleteMediasInfoSQL error=" + erreur.Message);
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

        }
        /// <summary>
        /// Same reading logic as getMediasIListSQL, but over MediasInfo and sorted by startD. It
        /// returns every row whatever status is passed, an empty list when ok is not 1, and, on an
        /// exception, the rows read before it.
        /// </summary>
        public List<sources.TVToolsResponseMediasInfoEVW> getMediasInfoListSQL(Int32 status, ref string errorT)
        {
            List<sources.TVToolsResponseMediasInfoEVW> responses = new List<sources.TVToolsResponseMediasInfoEVW>();

            if (ok != 1)
            {
                return responses;
            }
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string theQuery = "";


                    // SQL Server sorts NULL first in ascending order, so rows without a startD
                    // come at the start of the list.
                    theQuery = "SELECT * " +
                        " FROM MediasInfo " +
                        " ORDER BY MediasInfo.startD;";


                    SqlCommand cmd1 = new SqlCommand(theQuery);
                    cmd1.Connection = conn;
                    SqlDataReader answer = cmd1.ExecuteReader();
                    while (answer.Read())
                    {
                        sources.TVToolsResponseMediasInfoEVW theData = new sources.TVToolsResponseMediasInfoEVW();

                        // Columns are read by position in the same expected order as MediasI. Each
                        // NULL leaves its property at the initial value of a new object.
                        if (!answer.IsDBNull(0))
                        {
                            theData.compteur = answer.GetInt32(0);
                        }
                        if (!answer.IsDBNull(1))
                        {
                            theData.idTVT = answer.GetInt32(1);
                        }

                        if (!answer.IsDBNull(2))
                        {
                            theData.Title = answer.GetString(2);
                        }

                        if (!answer.IsDBNull(3))
                        {
                            theData.filename = answer.GetString(3);
                        }
                        if (!answer.IsDBNull(4))
                        {
                            theData.startD = answer.GetDateTime(4);
                        }
                        if (!answer.IsDBNull(5))
                        {
                            theData.endD = answer.GetDateTime(5);
                        }
                        if (!answer.IsDBNull(6))
                        {
                            theData.maxCount = answer.GetInt32(6);
                        }

                        if (!answer.IsDBNull(7))
                        {
                            theData.param1 = answer.GetString(7);
                        }
                        if (!answer.IsDBNull(8))
                        {
                            theData.param2 = answer.GetString(8);
                        }
                        if (!answer.IsDBNull(9))
                        {
                            theData.param3 = answer.GetString(9);
                        }

                        if (!answer.IsDBNull(10))
                        {
                            theData.param4 = answer.GetString(10);
                        }

                        // An object is appended only once all eleven columns have been copied
                        // without error.
                        responses.Add(theData);
                    }
                    // The reader is closed before the finally block closes the connection.
                    answer.Close();
                    answer.Dispose();
                }

            }
            catch (Exception erreur)
            {
                // The error is logged with this method's name, and the rows gathered so far are
                // still returned.
                AjouteDebugSQL("getMediasInfoListSQL error=" + erreur.Message);
                errorT = erreur.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }


            return responses;
        }
    }
}
