/*
 * Runs SQL Server statements for stats and map tables: it deletes statsMDB rows, reads, inserts
 * and deletes statsMDBSub and statsDiffs rows, reads, inserts, updates and deletes MapBox rows,
 * and reads MapBoxMT rows. Each method returns at once unless the shared field ok equals 1,
 * otherwise opens its own connection from myConnectionString, runs its statement, and closes and
 * disposes the connection in finally. Readers copy each row by column position into a new object,
 * skipping NULL columns. Failures never propagate: the exception message goes into the ref errorT
 * and the method returns false, 0 or the list built so far.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.XPath;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Deletes the statsMDB row whose compteur equals id. It returns true once the DELETE has
        /// run, even if no row matched, and false when the gate is closed or any step throws; this
        /// method does not call AjouteDebugSQL on failure.
        /// </summary>
        public bool deleteStatsMDBSQL(int id, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            // This local ok shadows the field of the same name, so the gate below has to name the
            // field as this.ok.
            Boolean ok = false;

            // With the gate closed the method returns false without touching errorT or opening a
            // connection.
            if (this.ok != 1)
                return ok;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement;

                    // The id is written into the SQL as a bare integer literal; for example, id 42
                    // gives "DELETE FROM statsMDB WHERE ((statsMDB.compteur)=42);".
                    statement = "DELETE FROM statsMDB WHERE ((statsMDB.compteur)=" + id.ToString() + ");";
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;
                    // The affected-row count from ExecuteNonQuery is discarded, so true only means
                    // the statement ran without an exception.
                    command.ExecuteNonQuery();
                    command.Dispose();

                    ok = true;

                }
            }

            catch (System.Exception e)
            {
                // errorT is assigned only here, so a message left in the caller's variable by an
                // earlier failed call is still there after a successful one.
                errorT = e.Message;
            }
            finally
            {
                // The finally block runs on success and on failure; Close is called only for an
                // open connection because Open itself may have thrown, while Dispose is always
                // called.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ok;
        }

        /// <summary>
        /// Returns the statsMDBSub rows of one parent, or every row when statsMDBId is 0. An empty
        /// list can mean no rows, a closed gate or an error, so callers must check errorT to tell
        /// them apart.
        /// </summary>
        public List<statsMDBSub> getStatsMDBSubSQL(int statsMDBId, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            List<statsMDBSub> myItem = new List<statsMDBSub>();

            if (this.ok != 1)
                return myItem;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement = "";
                    // Zero selects the whole table; any other value filters on it, e.g. 7 gives
                    // "WHERE statsMDBSub.statsMDBId='7'", a quoted literal that SQL Server
                    // converts for the comparison.
                    if (statsMDBId == 0)
                    {
                        statement = "SELECT * FROM statsMDBSub;";
                    }
                    else
                        statement = "SELECT * FROM statsMDBSub WHERE statsMDBSub.statsMDBId='" + statsMDBId.ToString() + "';";

                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;


                    // Because the query is SELECT *, the ordinals below depend on the table's
                    // column order: 0 counter, 1 statsMDBId, 2 idComputer, 3 startD, 4 version.
                    System.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        statsMDBSub server = new statsMDBSub();

                        // Each column is copied only when it is not NULL, so a NULL leaves
                        // whatever value the new statsMDBSub starts with.
                        if (dataReader.IsDBNull(0) == false)
                            server.counter = (int)dataReader.GetInt32(0);

                        if (dataReader.IsDBNull(1) == false)
                            server.statsMDBId = (int)dataReader.GetInt32(1);

                        if (dataReader.IsDBNull(2) == false)
                            server.idComputer = (int)dataReader.GetInt32(2);

                        if (dataReader.IsDBNull(3) == false)
                            server.startD = (DateTime)dataReader.GetDateTime(3);

                        if (dataReader.IsDBNull(4) == false)
                            server.version = (int)dataReader.GetInt32(4);



                        myItem.Add(server);

                    }

                    // The reader is closed here only on the normal path; an exception while
                    // reading skips these calls and the finally block closes the connection.
                    dataReader.Close();
                    dataReader.Dispose();

                }
            }

            catch (System.Exception e)
            {
                // The list is still returned after a failure and holds every row that was added
                // before the exception.
                AjouteDebugSQL("getStatsMDBSubSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myItem;
        }

        /// <summary>
        /// Inserts a statsMDBSub row and returns its new identity value, or 0 when the gate is
        /// closed or the insert fails. The item's counter and startD are not used: the key comes
        /// from the table and startD is stamped with the current local time.
        /// </summary>
        public int insertStatsMDBSubSQL(statsMDBSub computer, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            int id = 0;

            if (this.ok != 1)
                return 0;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String statement = "INSERT INTO statsMDBSub([statsMDBId],[idComputer],[startD],[version]";
                    statement += ") VALUES (";

                    // The integer fields are written as quoted literals, e.g. statsMDBId 3,
                    // idComputer 12 and version 2 give "VALUES ('3','12',@startD,'2');".
                    statement += "'" + computer.statsMDBId + "',";
                    statement += "'" + computer.idComputer + "',";
                    statement += "@startD,";
                    statement += "'" + computer.version + "'";
                    statement += ");";


                    // The timestamp is read from this machine's local clock at the time of the
                    // call, not from the database server.
                    DateTime myStartD = DateTime.Now;
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Parameters.Add("@startD", System.Data.SqlDbType.DateTime).Value = myStartD;
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();

                    // The identity query reuses the same command and open connection, so
                    // @@Identity is read in the same session right after the INSERT; ExecuteScalar
                    // returns it as a decimal, which Convert.ToInt32 turns into an int.
                    statement = "Select @@Identity";
                    command.CommandText = statement;
                    id = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();

                }
            }

            catch (System.Exception e)
            {
                // If the INSERT succeeded but the identity read then threw, the row exists while
                // the method still returns 0, because id is assigned only after ExecuteScalar
                // returns.
                AjouteDebugSQL("insertStatsMDBSubSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return id;
        }

        /// <summary>
        /// Deletes every statsMDBSub row belonging to one parent and returns true even if none
        /// matched. Unlike getStatsMDBSubSQL, 0 is not a wildcard here: it deletes only rows whose
        /// statsMDBId is 0.
        /// </summary>
        public Boolean deleteStatsMDBSubSQL(int statsMDBId, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            Boolean ok = false;

            if (this.ok != 1)
                return ok;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement;

                    // A parent id of 5 gives "DELETE FROM statsMDBSub WHERE
                    // ((statsMDBSub.statsMDBId)=5);".
                    statement = "DELETE FROM statsMDBSub WHERE ((statsMDBSub.statsMDBId)=" + statsMDBId.ToString() + ");";
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    ok = true;

                }
            }

            catch (System.Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ok;
        }

        /// <summary>
        /// Reads statsDiffs rows in one of four shapes chosen by type; the type decides which of
        /// id, idDiff and the two dates are used.
        /// </summary>
        public List<statsDiffs> getStatsDiffsSQL(int id, int idDiff, int type, DateTime startDate, DateTime endDate, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            List<statsDiffs> myItem = new List<statsDiffs>();

            // There is no local ok in this method, so the bare name refers to the field.
            if (ok != 1)
                return myItem;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String statement = "";

                    switch (type)
                    {

                        // Type 0 returns every row for mdbId = id whose lastModified date falls in
                        // the range; idDiff is ignored.
                        case 0:
                            statement = "SELECT * FROM statsDiffs WHERE (mdbId='" + id.ToString() + "' AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;
                        // Type 1 narrows type 0 to a single diffId.
                        case 1:
                            statement = "SELECT * FROM statsDiffs WHERE (mdbId='" + id.ToString() + "' AND diffId='" + idDiff.ToString() + "' AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;

                        // Type 2 returns the distinct diffId and mdbId pairs among rows with
                        // mdbType 0; id, idDiff and both dates are ignored.
                        case 2:
                            statement = "SELECT DISTINCT diffId,mdbId FROM statsDiffs WHERE mdbType=0;";
                            break;

                        // Type 3 is type 1 further restricted to rows with mdbType 0.
                        case 3:
                            statement = "SELECT * FROM statsDiffs WHERE (mdbType=0 AND mdbId='" + id.ToString() + "' AND diffId='" + idDiff.ToString() + "' AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;

                    }
                    // For a type outside 0 to 3 the statement stays empty, so executing it throws
                    // and the catch logs the error and returns an empty list with errorT set.
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;


                    // Only type 2 has no date placeholders; every other statement needs both
                    // parameters bound or it fails.
                    if (type != 2)
                    {
                        // BETWEEN includes both ends and CONVERT keeps only the date of
                        // lastModified, which is compared as midnight of that day; a startDate
                        // with a time after midnight therefore excludes rows from its own day,
                        // while any endDate includes rows from its own day.
                        command.Parameters.Add("@maStartDate", System.Data.SqlDbType.DateTime).Value = startDate;
                        command.Parameters.Add("@maEndDate", System.Data.SqlDbType.DateTime).Value = endDate;
                    }

                    System.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        statsDiffs server = new statsDiffs();
                        // The type 2 result has only two columns, so it uses ordinals 0 and 1 for
                        // diffId and mdbId; counter, mdbType and lastModified keep the object's
                        // initial values.
                        if (type == 2)
                        {
                            if (dataReader.IsDBNull(0) == false)
                                server.diffId = dataReader.GetInt32(0);
                            if (dataReader.IsDBNull(1) == false)
                                server.mdbId = dataReader.GetInt32(1);

                        }
                        else
                        {

                            // Full rows rely on the table's column order: 0 counter, 1 diffId, 2
                            // mdbId, 3 mdbType, 4 lastModified.
                            if (dataReader.IsDBNull(0) == false)
                                server.counter = dataReader.GetInt32(0);

                            if (dataReader.IsDBNull(1) == false)
                                server.diffId = dataReader.GetInt32(1);

                            if (dataReader.IsDBNull(2) == false)
                                server.mdbId = dataReader.GetInt32(2);

                            if (dataReader.IsDBNull(3) == false)
                                server.mdbType = dataReader.GetInt32(3);

                            if (dataReader.IsDBNull(4) == false)
                                server.lastModified = dataReader.GetDateTime(4);
                        }

                        myItem.Add(server);

                    }

                    dataReader.Close();
                    dataReader.Dispose();

                }


            }

            catch (System.Exception e)
            {
                AjouteDebugSQL("getStatsDiffsSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myItem;
        }

        /// <summary>
        /// Inserts a statsDiffs row and returns its identity value, or 0 on failure. Unlike
        /// insertStatsMDBSubSQL, the timestamp comes from the caller's dt and not from the clock.
        /// </summary>
        public int insertStatsDiffsSQL(int diffId, int mdbId, int mdbType, DateTime dt, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            int id = 0;

            if (this.ok != 1)
                return 0;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String statement = "INSERT INTO statsDiffs([diffId],[mdbId],[mdbType],[lastModified]";
                    statement += ") VALUES (";

                    // For example, diffId 5, mdbId 9 and mdbType 0 give "VALUES
                    // ('5','9','0',@lastModified);".
                    statement += "'" + diffId + "',";
                    statement += "'" + mdbId + "',";
                    statement += "'" + mdbType + "',";
                    statement += "@lastModified";
                    statement += ");";


                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = dt;

                    command.Connection = myConnection;
                    command.ExecuteNonQuery();

                    // The identity is read on the same connection right after the INSERT, as in
                    // insertStatsMDBSubSQL.
                    statement = "Select @@Identity";
                    command.CommandText = statement;
                    id = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();

                }
            }

            catch (System.Exception e)
            {
                AjouteDebugSQL("insertStatsMDBSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return id;
        }

        /// <summary>
        /// Removes every statsDiffs row with mdbType 0, whatever its date, which are the rows
        /// getStatsDiffsSQL reads for types 2 and 3; rows of any other mdbType are kept.
        /// </summary>
        public Boolean deleteStatsDiffsSQL(ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            Boolean ok = false;

            if (this.ok != 1)
                return ok;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement;

                    statement = "DELETE FROM statsDiffs WHERE mdbType=0;";
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    ok = true;

                }
            }

            catch (System.Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ok;
        }

        /// <summary>
        /// Purges statsDiffs rows of every mdbType by age rather than by type, and returns true
        /// even if nothing was deleted.
        /// </summary>
        public Boolean menageStatsDiffsSQL(ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            Boolean ok = false;

            if (this.ok != 1)
                return ok;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement;

                    statement = "DELETE FROM statsDiffs WHERE lastModified < @maDate;";
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;
                    // The cutoff is the local time minus 94 days; a call at noon deletes rows last
                    // modified before noon 94 days earlier, and a row stamped exactly at the
                    // cutoff survives because the test is a strict less-than.
                    DateTime myDate = DateTime.Now;
                    myDate = myDate.AddDays(-94);
                    command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = myDate;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    ok = true;

                }
            }

            catch (System.Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ok;
        }

        /// <summary>
        /// Returns MapBox rows whose param1 exactly equals param, or the whole table when param is
        /// the empty string; param is sent as a parameter and is never placed in the SQL text.
        /// </summary>
        public List<mapBoxItem> getMapboxItemSQL(String param, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            List<mapBoxItem> myItem = new List<mapBoxItem>();

            if (this.ok != 1)
                return myItem;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement = "";
                    if (param == "")
                    {
                        statement = "SELECT * FROM MapBox;";
                    }
                    else
                        statement = "SELECT * FROM MapBox WHERE MapBox.param1=@myParam;";

                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;

                    // The parameter is added only in the branch whose statement references it,
                    // with a size of 4000.
                    if (param != "")
                        command.Parameters.Add("@myParam", System.Data.SqlDbType.NVarChar, 4000).Value = param;

                    System.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // Rows are mapped by position: 0 counter, 1 type, 2 to 5 param1 to param4,
                        // 6 asked, 7 last.
                        mapBoxItem server = new mapBoxItem();

                        if (dataReader.IsDBNull(0) == false)
                            server.counter = (int)dataReader.GetInt32(0);

                        if (dataReader.IsDBNull(1) == false)
                            server.type = (int)dataReader.GetInt32(1);

                        if (dataReader.IsDBNull(2) == false)
                            server.param1 = dataReader.GetString(2);

                        if (dataReader.IsDBNull(3) == false)
                            server.param2 = dataReader.GetString(3);

                        if (dataReader.IsDBNull(4) == false)
                            server.param3 = dataReader.GetString(4);

                        if (dataReader.IsDBNull(5) == false)
                            server.param4 = dataReader.GetString(5);

                        if (dataReader.IsDBNull(6) == false)
                            server.asked = (DateTime)dataReader.GetDateTime(6);

                        if (dataReader.IsDBNull(7) == false)
                            server.last = (DateTime)dataReader.GetDateTime(7);

                        myItem.Add(server);

                    }

                    dataReader.Close();
                    dataReader.Dispose();

                }
            }

            catch (System.Exception e)
            {
                AjouteDebugSQL("getMapboxItemSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myItem;
        }

        /// <summary>
        /// Inserts a MapBox row and returns its identity value, or 0 on failure. Only type, param1,
        /// param2, asked and last are written; counter, param3 and param4 of the item are not used.
        /// </summary>
        public int insertMapboxItemSQL(mapBoxItem computer, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            int id = 0;

            if (this.ok != 1)
                return 0;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String statement = "INSERT INTO MapBox([type],[param1],[param2],[asked],[last]";
                    statement += ") VALUES (";

                    statement += "'" + computer.type + "',";
                    statement += "@param1,";
                    statement += "@param2,";
                    statement += "@asked,";
                    statement += "@lastDate";
                    statement += ");";


                    // A single reading of the clock is used for both asked and last, so a new row
                    // starts with the two timestamps equal.
                    DateTime now = DateTime.Now;
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Parameters.Add("@asked", System.Data.SqlDbType.DateTime).Value = now;
                    command.Parameters.Add("@lastDate", System.Data.SqlDbType.DateTime).Value = now;

                    // Null and empty values are both stored as an empty string rather than NULL,
                    // so getMapboxItemSQL reads them back as "".
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The parameter size is (Length + 1) * 2 characters, e.g. "abc" gives 4
                        // and then 8; because this is always larger than the value's length, the
                        // value is not truncated.
                        int len = computer.param1.Length;
                        len++;

                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param1;
                    }

                    if ((computer.param2 == null) || (computer.param2 == ""))
                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int len = computer.param2.Length;
                        len++;

                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param2;
                    }



                    command.Connection = myConnection;
                    command.ExecuteNonQuery();

                    // The new key is read with @@Identity on the same connection, as in the other
                    // inserts.
                    statement = "Select @@Identity";
                    command.CommandText = statement;
                    id = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();

                }
            }

            catch (System.Exception e)
            {
                AjouteDebugSQL("insertMapboxItemSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return id;
        }

        /// <summary>
        /// Overwrites every column of the MapBox row whose compteur equals the item's counter and
        /// returns true even if no row matched. asked is copied from the item and last is set to
        /// the current local time; a NULL param3 or param4 becomes "" after a read and update round
        /// trip.
        /// </summary>
        public Boolean updateMapboxItemSQL(mapBoxItem computer, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            Boolean ok = false;

            if (this.ok != 1)
                return ok;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String statement = "";
                    // type and counter are written as quoted integer literals, e.g. type 1 and
                    // counter 10 give "[type]='1'" and "WHERE (([compteur])='10')".
                    statement = "UPDATE MapBox SET " +
                        " [type]='" + computer.type + "'" +
                        ",[param1]=@param1" +
                        ",[param2]=@param2" +
                        ",[param3]=@param3" +
                        ",[param4]=@param4" +
                        ",[asked]=@asked" +
                        ",[last]=@lastDate" +
                        " WHERE (([compteur])='" + computer.counter + "');";

                    // Only last is stamped here; asked keeps the value the caller supplies, which
                    // normally comes from an earlier read.
                    DateTime now = DateTime.Now;
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Parameters.Add("@asked", System.Data.SqlDbType.DateTime).Value = computer.asked;
                    command.Parameters.Add("@lastDate", System.Data.SqlDbType.DateTime).Value = now;

                    // The four text parameters follow the same rule as in insertMapboxItemSQL:
                    // null or empty becomes "", and any other value gets a size of (Length + 1) *
                    // 2.
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int len = computer.param1.Length;
                        len++;

                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param1;
                    }

                    if ((computer.param2 == null) || (computer.param2 == ""))
                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int len = computer.param2.Length;
                        len++;

                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param2;
                    }

                    if ((computer.param3 == null) || (computer.param3 == ""))
                        command.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int len = computer.param3.Length;
                        len++;

                        command.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param3;
                    }

                    if ((computer.param4 == null) || (computer.param4 == ""))
                        command.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int len = computer.param4.Length;
                        len++;

                        command.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param4;
                    }


                    command.Connection = myConnection;
                    command.ExecuteNonQuery();

                    command.Dispose();
                    ok = true;
                }
            }

            catch (System.Exception e)
            {
                AjouteDebugSQL("updateMapboxItemSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ok;
        }

        /// <summary>
        /// Deletes the MapBox row whose compteur equals id, with id written as an integer literal;
        /// it returns true even if no row matched, and it does not call AjouteDebugSQL on failure.
        /// </summary>
        public Boolean deleteMapboxItemSQL(int id, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            Boolean ok = false;

            if (this.ok != 1)
                return ok;


            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement;

                    statement = "DELETE FROM MapBox WHERE ((MapBox.compteur)=" + id.ToString() + ");";
                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    ok = true;
                }

            }

            catch (System.Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return ok;
        }


        /// <summary>
        /// Reads MapBoxMT rows with the same filter rule as getMapboxItemSQL: an empty param
        /// returns every row, any other value must equal param1 exactly. The first eight columns
        /// follow MapBox's layout, and the rest are integer settings.
        /// </summary>
        public List<mapBoxMTItem> getMapBoxMTItemSQL(String param, ref String errorT)
        {

            System.Data.SqlClient.SqlConnection myConnection = null;
            List<mapBoxMTItem> myItem = new List<mapBoxMTItem>();

            if (this.ok != 1)
                return myItem;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String statement = "";
                    if (param == "")
                    {
                        statement = "SELECT * FROM MapBoxMT;";
                    }
                    else
                        statement = "SELECT * FROM MapBoxMT WHERE MapBoxMT.param1=@myParam;";

                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(statement);
                    command.Connection = myConnection;

                    if (param != "")
                        command.Parameters.Add("@myParam", System.Data.SqlDbType.NVarChar, 4000).Value = param;

                    System.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        mapBoxMTItem server = new mapBoxMTItem();

                        if (dataReader.IsDBNull(0) == false)
                            server.counter = (int)dataReader.GetInt32(0);

                        if (dataReader.IsDBNull(1) == false)
                            server.type = (int)dataReader.GetInt32(1);

                        if (dataReader.IsDBNull(2) == false)
                            server.param1 = dataReader.GetString(2);

                        if (dataReader.IsDBNull(3) == false)
                            server.param2 = dataReader.GetString(3);

                        if (dataReader.IsDBNull(4) == false)
                            server.param3 = dataReader.GetString(4);

                        if (dataReader.IsDBNull(5) == false)
                            server.param4 = dataReader.GetString(5);

                        if (dataReader.IsDBNull(6) == false)
                            server.asked = (DateTime)dataReader.GetDateTime(6);

                        if (dataReader.IsDBNull(7) == false)
                            server.last = (DateTime)dataReader.GetDateTime(7);


                        // Columns 8 to 14 are read in order into authorized, refreshEvery,
                        // maxCallsPerDay and iparam1 to iparam4, so adding or reordering table
                        // columns shifts every field after the change.
                        if (dataReader.IsDBNull(8) == false)
                            server.authorized = (int)dataReader.GetInt32(8);

                        if (dataReader.IsDBNull(9) == false)
                            server.refreshEvery = (int)dataReader.GetInt32(9);

                        if (dataReader.IsDBNull(10) == false)
                            server.maxCallsPerDay = (int)dataReader.GetInt32(10);

                        if (dataReader.IsDBNull(11) == false)
                            server.iparam1 = (int)dataReader.GetInt32(11);

                        if (dataReader.IsDBNull(12) == false)
                            server.iparam2 = (int)dataReader.GetInt32(12);

                        if (dataReader.IsDBNull(13) == false)
                            server.iparam3 = (int)dataReader.GetInt32(13);

                        if (dataReader.IsDBNull(14) == false)
                            server.iparam4 = (int)dataReader.GetInt32(14);

                        myItem.Add(server);

                    }

                    dataReader.Close();
                    dataReader.Dispose();

                }
            }

            catch (System.Exception e)
            {
                AjouteDebugSQL("getMapBoxMTItemSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myItem;
        }
    }
}
