/*
 * Reads and writes SQL Server rows through ADO.NET: MediasInfo records, refresh tokens, expired
 * registration codes, and the BesatLogs and Besat tables. Each method opens its own SqlConnection
 * from myConnectionString, runs one or a few commands, and closes and releases the connection in a
 * finally block or using scope, so no connection is shared between calls. The MediasInfo and Besat
 * methods return early unless the field ok equals 1 and report failures through the ref errorT
 * string, leaving the result at its initial value. The refresh-token and cleanup methods skip that
 * check, log errors through AjouteDebugSQL, and return false or null. The Besat methods form a
 * set: metBesatInfosSQL updates or inserts the counts for an idMEI/idSEI pair,
 * chercheBesatInfosSQL reads one pair, and chercheBesatInfosFullSQL reads every pair for an idSEI,
 * falling back to rows stored under idSEI 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /************************************* access database ************************************/
        public int insertMediasInfoSQL(TVToolsResponseMediasInfoEVW computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            int newId = 0;
            // Returns 0 without touching the database unless ok equals 1. 0 is also the result
            // when any later step throws, and the exception message is then placed in errorT.
            if (ok != 1)
                return 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The column list and the VALUES list are built in the same order. startD and
                    // endD are added only when the nullable has a value, so an absent date is not
                    // written by this INSERT.
                    string sql1 = "INSERT INTO MediasInfo([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    if (computer.startD.HasValue == true)
                        sql1 = sql1 + ",[startD]";
                    if (computer.endD.HasValue == true)
                        sql1 = sql1 + ",[endD]";
                    sql1 = sql1 + ") VALUES (";

                    // idTVT and maxCount are formatted into the SQL text as quoted literals. The
                    // text fields and the dates go through parameters instead.
                    sql1 = sql1 + "'" + computer.idTVT.ToString() + "',";
                    sql1 = sql1 + "@Title,";
                    sql1 = sql1 + "@filename,";
                    sql1 = sql1 + "'" + computer.maxCount.ToString() + "',";

                    sql1 = sql1 + "@param1,";
                    sql1 = sql1 + "@param2,";
                    sql1 = sql1 + "@param3,";
                    sql1 = sql1 + "@param4";
                    // These placeholders sit behind the same HasValue tests as the columns and the
                    // parameter additions below. All three checks must stay in step, because a
                    // placeholder with no matching parameter makes ExecuteNonQuery throw.
                    if (computer.startD.HasValue == true)
                        sql1 = sql1 + ",@maDate";
                    if (computer.endD.HasValue == true)
                        sql1 = sql1 + ",@maDate1";
                    sql1 = sql1 + ");";
                    SqlCommand myCommand = new SqlCommand(sql1);
                    if (computer.startD.HasValue == true)
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD.HasValue == true)
                        myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.endD.Value;
                    // A null or empty Title is sent as an empty string with size 255, not as
                    // DBNull. Otherwise the declared size is twice (length + 1): a 3-character
                    // title gives n = 4 and size 8. The same pattern repeats for filename and
                    // param1 to param4.
                    if (computer.Title == null || computer.Title == "")
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.Title.Length;
                        n++;
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, n * 2).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.filename.Length;
                        n++;
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, n * 2).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param1.Length;
                        n++;
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, n * 2).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param2.Length;
                        n++;
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, n * 2).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param3.Length;
                        n++;
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, n * 2).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param4.Length;
                        n++;
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, n * 2).Value = computer.param4;
                    }
                    // The command was created without a connection, so it is attached here once
                    // all parameters are in place.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The same command object is reused for the identity query on the still-open
                    // connection. The old parameters stay attached, but the new text does not
                    // reference them. @@Identity gives the last identity value generated in this
                    // session, which becomes newId.
                    sql1 = "Select @@Identity";
                    myCommand.CommandText = sql1;
                    newId = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, and newId stays at its last value. If the insert
                // succeeded but the identity query failed, that value is still 0.
                errorT = ex.Message;
            }
            finally
            {
                // This runs on both the success path and the exception path. The connection is
                // closed only if it actually opened, then disposed in either case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return newId;
        }
        /// <summary>
        /// Updates the MediasInfo row whose compteur equals computer.compteur with the same fields
        /// that insertMediasInfoSQL writes. bRet becomes true as soon as ExecuteNonQuery returns,
        /// even when no row matches the key.
        /// </summary>
        public bool saveMediasInfoSQL(TVToolsResponseMediasInfoEVW computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool bRet = false;
            if (ok != 1)
                return bRet;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // construct
                    string sql1 = "UPDATE MediasInfo SET [idTVT]=" + computer.idTVT.ToString() + ",[Title]=@Title,[filename]=@filename";
                    // Dates are assigned only when present. An absent startD or endD leaves the
                    // stored value unchanged rather than clearing it.
                    if (computer.startD.HasValue == true)
                        sql1 = sql1 + ",[startD]=@maDate";
                    if (computer.endD.HasValue == true)
                        sql1 = sql1 + ",[endD]=@maDate1";
                    // As in the insert, maxCount is embedded as a quoted literal and the four
                    // param fields are parameters.
                    sql1 = sql1 + ",[maxCount]='" + computer.maxCount.ToString() + "',[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4";
                    // The row key compteur is the only filter. An unknown or 0 key updates nothing
                    // and still reports success.
                    sql1 = sql1 + " WHERE (([compteur])=" + computer.compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(sql1);
                    if (computer.startD.HasValue == true)
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.startD.Value;
                    if (computer.endD.HasValue == true)
                        myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.endD.Value;
                    // Null or empty strings become an empty string with size 255, and other values
                    // get size 2 × (length + 1). This matches insertMediasInfoSQL, so both methods
                    // store the same text for the same input.
                    if (computer.Title == null || computer.Title == "")
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.Title.Length;
                        n++;
                        myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, n * 2).Value = computer.Title;
                    }
                    if (computer.filename == null || computer.filename == "")
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.filename.Length;
                        n++;
                        myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, n * 2).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param1.Length;
                        n++;
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, n * 2).Value = computer.param1;
                    }
                    if (computer.param2 == null || computer.param2 == "")
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param2.Length;
                        n++;
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, n * 2).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param3.Length;
                        n++;
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, n * 2).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int n = computer.param4.Length;
                        n++;
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, n * 2).Value = computer.param4;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return bRet;
        }

        /// <summary>
        /// Inserts one RefreshTokens row and returns true once ExecuteNonQuery completes. Any
        /// exception is logged through AjouteDebugSQL and turned into false. This method does not
        /// check ok.
        /// </summary>
        public bool StoreRefreshToken(RefreshToken token)
        {
            using (var connection = new SqlConnection(this.myConnectionString))
            {
                try
                {
                    connection.Open();
                    
                    // AddWithValue infers each SQL type from the .NET type of the value, so the
                    // property types of RefreshToken decide how the columns are sent.
                    string sql = @"
                    INSERT INTO RefreshTokens 
                    (token, user_id, username, issued_at, expires_at, is_revoked, device_info, ip_address, jwt_id)
                    VALUES 
                    (@token, @userId, @username, @issuedAt, @expiresAt, @isRevoked, @deviceInfo, @ipAddress, @jwtId)";

                    using (var command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@token", token.Token);
                        command.Parameters.AddWithValue("@userId", token.UserId);
                        command.Parameters.AddWithValue("@username", token.Username);
                        command.Parameters.AddWithValue("@issuedAt", token.IssuedAt);
                        command.Parameters.AddWithValue("@expiresAt", token.ExpiresAt);
                        command.Parameters.AddWithValue("@isRevoked", token.IsRevoked);
                        // The cast to object lets ?? combine a string with DBNull.Value, so a null
                        // DeviceInfo or IpAddress is stored as SQL NULL.
                        command.Parameters.AddWithValue("@deviceInfo", (object)token.DeviceInfo ?? DBNull.Value);
                        command.Parameters.AddWithValue("@ipAddress", (object)token.IpAddress ?? DBNull.Value);
                        command.Parameters.AddWithValue("@jwtId", token.JwtId);

                        command.ExecuteNonQuery();
                        // The return inside the using blocks still runs the finally below. That
                        // finally closes the connection before the using disposes it.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("StoreRefreshToken error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Looks up a token by exact value and maps only the first matching row. It returns null
        /// both when no row matches and when an error occurs, so callers cannot tell the two apart.
        /// </summary>
        public RefreshToken GetRefreshToken(string tokenValue)
        {
            using (var connection = new SqlConnection(this.myConnectionString))
            {
                try
                {
                    connection.Open();
                    
                    string sql = "SELECT * FROM RefreshTokens WHERE token = @token";
                    using (var command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@token", tokenValue);

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // device_info and ip_address are the only columns mapped with a
                                // DBNull check. A NULL in any other column makes its Convert call
                                // throw, and the catch below then returns null.
                                return new RefreshToken
                                {
                                    Id = Convert.ToInt32(reader["id"]),
                                    Token = reader["token"].ToString(),
                                    UserId = Convert.ToInt32(reader["user_id"]),
                                    Username = reader["username"].ToString(),
                                    IssuedAt = Convert.ToDateTime(reader["issued_at"]),
                                    ExpiresAt = Convert.ToDateTime(reader["expires_at"]),
                                    IsRevoked = Convert.ToBoolean(reader["is_revoked"]),
                                    DeviceInfo = reader["device_info"] != DBNull.Value ? reader["device_info"].ToString() : null,
                                    IpAddress = reader["ip_address"] != DBNull.Value ? reader["ip_address"].ToString() : null,
                                    JwtId = reader["jwt_id"].ToString()
                                };
                            }
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("GetRefreshToken error: " + ex.Message);
                    return null;
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Sets is_revoked to 1 on every row with this token value. The reason argument does not
        /// enter the SQL.
        /// </summary>
        public bool RevokeRefreshToken(string tokenValue, string reason = "Révocation explicite")
        {
            using (var connection = new SqlConnection(this.myConnectionString))
            {
                try
                {
                    connection.Open();
                    
                    string sql = "UPDATE RefreshTokens SET is_revoked = 1 WHERE token = @token";
                    using (var command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@token", tokenValue);
                        int rowsAffected = command.ExecuteNonQuery();
                        // True when at least one row matched. A token that is already revoked
                        // still matches, so revoking it again also returns true.
                        return rowsAffected > 0;
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("RevokeRefreshToken error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Revokes every token of the user in one UPDATE. The result is true even when the user has
        /// no tokens and zero rows change, and false only on an exception.
        /// </summary>
        public bool RevokeAllUserRefreshTokens(int userId)
        {
            using (var connection = new SqlConnection(this.myConnectionString))
            {
                try
                {
                    connection.Open();
                    
                    string sql = "UPDATE RefreshTokens SET is_revoked = 1 WHERE user_id = @userId";
                    using (var command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@userId", userId);
                        command.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("RevokeAllUserRefreshTokens error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes refresh tokens whose expires_at is earlier than the current UTC time. The cutoff
        /// is only correct if expiry times are stored in UTC. Errors are logged and never reach the
        /// caller.
        /// </summary>
        public void CleanupExpiredTokens()
        {
            using (var connection = new SqlConnection(this.myConnectionString))
            {
                try
                {
                    connection.Open();
                    
                    string sql = "DELETE FROM RefreshTokens WHERE expires_at < @now";
                    using (var command = new SqlCommand(sql, connection))
                    {
                        // The cutoff is taken from the application clock, not the database clock,
                        // so rows are compared against the time on this machine.
                        command.Parameters.AddWithValue("@now", DateTime.UtcNow);
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("CleanupExpiredTokens error: " + ex.Message);
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Uses the same UTC cutoff against DeviceRegistrationCodes.ExpiresAt. The count of deleted
        /// rows is read but not passed back, and errors are only logged.
        /// </summary>
        public void CleanupExpiredRegistrationCodes()
        {
            using (var connection = new SqlConnection(this.myConnectionString))
            {
                try
                {
                    connection.Open();
                    
                    string sql = "DELETE FROM DeviceRegistrationCodes WHERE ExpiresAt < @now";
                    using (var command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@now", DateTime.UtcNow);
                        int rowsDeleted = command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("CleanupExpiredRegistrationCodes error: " + ex.Message);
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns null only when ok is not 1. When a query fails, it returns whatever rows were
        /// read before the exception, possibly an empty list, with errorT set.
        /// </summary>
        public List<TVToolsResponseSubMediasIEVW> chercheBesatLogsSQL(int idME, int idSEI, ref string errorT) {
            SqlConnection myConnection = null;
            if (ok != 1)
                return null;
            List<TVToolsResponseSubMediasIEVW> ret = new List<TVToolsResponseSubMediasIEVW>();
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql1 = "";
                    // The filter is chosen by which ids are 0. (0, 0) reads every row. (5, 0)
                    // keeps rows with idMEI = 5. (0, 7) keeps rows with idMEI = 0 and idSEI = 7,
                    // so idME is still applied as a filter when idSEI is non-zero.
                    if (idME == 0 && idSEI == 0) {
                        sql1 = "SELECT * FROM BesatLogs;";
                    }
                    else if (idSEI == 0) {
                        sql1 = "SELECT * FROM BesatLogs WHERE ((BesatLogs.idMEI)=" + idME.ToString() + ");";
                    }
                    else {
                        sql1 = "SELECT * FROM BesatLogs WHERE (((BesatLogs.idMEI)=" + idME.ToString() + ") AND ((BesatLogs.idSEI)=" + idSEI.ToString() + "));";
                    }
                    SqlCommand myCommand = new SqlCommand(sql1);
                    myCommand.Connection = myConnection;
                    SqlDataReader MyReader1 = myCommand.ExecuteReader();
                    // Columns are read by position from SELECT *, so the indexes must follow the
                    // BesatLogs column order. Fields 1 and 2 go to idMediasI and idComputer, and
                    // the labelled columns 3 and 4 go to startD and maxCount. GetInt32 and
                    // GetDateTime throw if a column holds another type.
                    while (MyReader1.Read()) {
                        TVToolsResponseSubMediasIEVW wk = new TVToolsResponseSubMediasIEVW();
                        // A NULL column is skipped, and the field keeps its default value.
                        if (!(MyReader1.IsDBNull(0)))
                            wk.compteur = MyReader1.GetInt32(0);
                        if (!(MyReader1.IsDBNull(1)))
                            wk.idMediasI = MyReader1.GetInt32(1);
                        if (!(MyReader1.IsDBNull(2)))
                            wk.idComputer = MyReader1.GetInt32(2);
                        //[dateDiff]
                        if (!(MyReader1.IsDBNull(3)))
                            wk.startD = MyReader1.GetDateTime(3);
                        //[mode]
                        if (!(MyReader1.IsDBNull(4)))
                        	wk.maxCount = MyReader1.GetInt32(4);
                        
                        ret.Add(wk);
                    }
                    MyReader1.Close();
                    MyReader1.Dispose();
                }
            }
            catch (Exception ex) {
                errorT = ex.Message;
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Appends one BesatLogs row on every call, so calling it twice with the same arguments
        /// stores two rows. The ids and mode are quoted literals, and the date goes through a
        /// DateTime parameter. Failure is reported only through errorT.
        /// </summary>
        public void metBesatLogsSQL(int idME, int idSEI, DateTime dt, int mode, ref string errorT) {
            SqlConnection myConnection = null;
            if (ok != 1)
                return;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql1 = "INSERT INTO BesatLogs([idMEI],[idSEI],[dateDiff],[mode]) VALUES (";
                    sql1 = sql1 + "'" + idME.ToString() + "',";
                    sql1 = sql1 + "'" + idSEI.ToString() + "',";
                    sql1 = sql1 + "@maDate,";
                    sql1 = sql1 + "'" + mode.ToString() + "');";
                    SqlCommand myCommand = new SqlCommand(sql1);
                     myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex) {
                errorT = ex.Message;
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores nbreP and nbreR for an idMEI/idSEI pair. It updates the existing row or inserts a
        /// new one depending on whether the SELECT finds one. The mode argument does not enter the
        /// SQL.
        /// </summary>
        public void metBesatInfosSQL(int mode, int idME, int nbreP, int idSEI, int nbreR, ref string errorT) {
            SqlConnection myConnection = null;
            if (ok != 1)
                return;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql1 = "";
                    // Only the first matching row is examined. If several rows share the pair,
                    // only the first one read is updated.
                    sql1 = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    SqlCommand myCommand1 = new SqlCommand(sql1);
                    myCommand1.Connection = myConnection;
                    SqlDataReader MyReader1 = myCommand1.ExecuteReader();
                    // Column 0 is read as the row key compteur; an existing row with key 0 is not
                    // updated, and errorT is set instead. The reader is closed before the UPDATE or
                    // INSERT runs on the same connection.
                    if (MyReader1.Read()) {
                        int oldC = 0;
                        if (!(MyReader1.IsDBNull(0)))
                            oldC = MyReader1.GetInt32(0);
                        // The reader must be closed here before the UPDATE. A SqlConnection
                        // without multiple active result sets cannot run another command while a
                        // reader is open.
                        MyReader1.Close();
                        if (oldC != 0) {
                            // The new counts overwrite the stored ones rather than being added to
                            // them.
                            sql1 = "UPDATE Besat SET Besat.[nbreP]='" + nbreP.ToString() + "', Besat.[nbreR]='" + nbreR.ToString() + "' WHERE ((Besat.compteur)=" + oldC.ToString() + ");";
                            SqlCommand myCommand = new SqlCommand(sql1);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                        else
                            errorT = "metBesatInfosCE: cannot find compteur!";
                    }
                    else {
                        MyReader1.Close();
                        // This branch runs when no row exists for the pair, so the first call for
                        // a pair creates it and later calls go through the UPDATE path.
                        sql1 = "INSERT INTO Besat([idMEI],[idSEI],[nbreP],[nbreR]) VALUES (";
                        sql1 = sql1 + "'" + idME.ToString() + "',";
                        sql1 = sql1 + "'" + idSEI.ToString() + "',";
                        sql1 = sql1 + "'" + nbreP.ToString() + "',";
                        sql1 = sql1 + "'" + nbreR.ToString() + "');";
                        SqlCommand myCommand = new SqlCommand(sql1);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex) {
                errorT = ex.Message;
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns true when a Besat row exists for the pair, and copies its nbreP and nbreR into
        /// the ref arguments. With no row, both ref values are left exactly as the caller passed
        /// them.
        /// </summary>
        public bool chercheBesatInfosSQL(int mode, int idME, ref int nbreP, int idSEI, ref int nbreR, ref string errorT) {
            SqlConnection myConnection = null;
            if (ok != 1)
                return false;
            bool ret = false;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql1 = "";
                    sql1 = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    SqlCommand myCommand1 = new SqlCommand(sql1);
                    myCommand1.Connection = myConnection;
                    SqlDataReader MyReader1 = myCommand1.ExecuteReader();
                    if (MyReader1.Read()) {
                        ret = true;
                        // Each count is parsed separately, and a parse failure is swallowed. A
                        // NULL column becomes "" through ToString, int.Parse throws, and that ref
                        // value keeps its incoming value while ret is still true.
                        string z = MyReader1["nbreP"].ToString();
                        try { nbreP = int.Parse(z); }
                        catch { }
                        z = MyReader1["nbreR"].ToString();
                        try { nbreR = int.Parse(z); }
                        catch { }
                    }
                    MyReader1.Close();
                    MyReader1.Dispose();
                }
            }
            catch (Exception ex) {
                errorT = ex.Message;
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns one entry per idMEI, built in two passes over Besat. The first pass takes rows
        /// stored for idSEI. The second pass fills gaps with rows stored under idSEI 0, which act
        /// as defaults. Returns null only when ok is not 1.
        /// </summary>
        public List<besatResult> chercheBesatInfosFullSQL(int idSEI, List<int> ids, ref string errorT) {
            SqlConnection myConnection = null;
            if (ok != 1)
                return null;
            List<besatResult> bRet = new List<besatResult>();
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    string sql1 = "";
                    // First pass. Example: ids = [3, 4], idSEI = 7, with a row (idMEI 3, nbreP 10,
                    // nbreR 2) for idSEI 7 and rows (3, 5) and (4, 8) under idSEI 0. The result is
                    // (3, 10, 2) from this pass and (4, 8, 8) from the second.
                    sql1 = "SELECT * FROM Besat WHERE ((Besat.idSEI)=" + idSEI.ToString() + ");";
                    SqlCommand myCommand1 = new SqlCommand(sql1);
                    myCommand1.Connection = myConnection;
                    SqlDataReader MyReader1 = myCommand1.ExecuteReader();
                    while (MyReader1.Read()) {
                        besatResult v = new besatResult();
                        string z = MyReader1["nbreP"].ToString();
                        try { v.nbreP = int.Parse(z); }
                        catch { }
                        z = MyReader1["nbreR"].ToString();
                        try { v.nbreR = int.Parse(z); }
                        catch { }
                        z = MyReader1["idMEI"].ToString();
                        try { v.idME = int.Parse(z); }
                        catch { }
                        bool found = false;
                        // A null or empty ids list means no filter, and every row is kept.
                        // Otherwise a row is kept only if its parsed idME appears in ids.
                        if (ids != null && ids.Count > 0) {
                            for (int n = 0; n < ids.Count; n++) {
                                if (ids[n] == v.idME) {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        else
                            found = true;
                        if (found)
                            bRet.Add(v);
                    }
                    MyReader1.Close();
                    // Second pass, over the default rows stored under idSEI 0. When idSEI is
                    // itself 0, the first pass has already returned these rows, and the duplicate
                    // check below drops them all here.
                    sql1 = "SELECT * FROM Besat WHERE ((Besat.idSEI)=0);";
                    myCommand1 = new SqlCommand(sql1);
                    myCommand1.Connection = myConnection;
                    MyReader1 = myCommand1.ExecuteReader();
                    while (MyReader1.Read()) {
                        besatResult v = new besatResult();
                        string z = MyReader1["nbreP"].ToString();
                        try {
                            // A default row has only nbreP to use, so nbreR is set to the same
                            // value. Both assignments share one try, so when nbreP fails to parse,
                            // nbreR is not set either.
                            v.nbreP = int.Parse(z); v.nbreR = v.nbreP;
                        }
                        catch { }
                        z = MyReader1["idMEI"].ToString();
                        try {
                            v.idME = int.Parse(z);
                        }
                        catch { }
                        bool found = false;
                        if (ids != null && ids.Count > 0) {
                            for (int n = 0; n < ids.Count; n++) {
                                if (ids[n] == v.idME) {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        else
                            found = true;
                        if (found) {
                            // The duplicate check covers entries from the first pass and default
                            // rows added earlier in this loop. An idMEI therefore appears at most
                            // once from this pass, and a first-pass entry always wins.
                            if (bRet.Count > 0) {
                                // may add if no same value
                                for (int n = 0; n < bRet.Count; n++) {
                                    if (bRet[n].idME == v.idME) {
                                        found = false;
                                        break;
                                    }
                                }
                            }
                            if (found)
                                bRet.Add(v);
                        }
                    }
                    MyReader1.Close();
                    MyReader1.Dispose();
                }
            }
            catch (Exception ex) {
                // Any failure in either pass keeps the entries collected so far and returns them,
                // with errorT set.
                errorT = ex.Message;
            }
            finally {
                if (myConnection != null) {
                    if (myConnection.State == ConnectionState.Open) {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return bRet;
        }
    }
}
