/*
 * Provides the partial class's SQL Server work on device state, company licensing and registered
 * computers. Each method opens its own connection from myConnectionString and closes it before
 * returning. DeviceStates rows keep per-device data in an XML column, StateData, which the queries
 * filter with XQuery value() calls under the ExtraDeviceState root. Company rows hold a key that
 * insertPlayerPCSQL and findAndroidSQL read through searchKeySQL and decode with extraitMatru, to
 * cap how many Computers rows of a type may exist, with a floor of two. Most methods do nothing
 * unless the ok field equals 1. Exceptions inside their try blocks are caught and reported through
 * AjouteDebugSQL or an error ref string, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Text;
using System.Timers;
using QuaviZo.sources;
using Newtonsoft.Json;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Stores command as the pending command of each non-type-1 device that has none yet. A
        /// device whose ExtraDeviceState already holds a non-empty PendingCommand is left out of
        /// the write, so its waiting command is never replaced. Nothing happens when ok is not 1,
        /// and any failure is logged through AjouteDebugSQL and not rethrown.
        /// </summary>
        public void UpdatePendingCommandForAllDevicesSQL(string command)
        {
            if (ok != 1) return;

            try
            {
                using (SqlConnection conn = new SqlConnection(myConnectionString))
                {
                    conn.Open();

                    // Matching rows are collected here before any UPDATE runs because the reader
                    // has to be closed first. Without multiple active result sets, a SqlConnection
                    // cannot execute another command while a data reader is open on it.
                    List<DeviceState> devicesToUpdate = new List<DeviceState>();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {

                        // Rows whose XML lacks a DeviceType node give NULL from value(), and NULL
                        // != 1 is not true in SQL. Such rows are therefore skipped, along with
                        // type-1 devices and rows with no StateData.
                        cmd.CommandText = @"
                   SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates 
                   WHERE StateData IS NOT NULL
                   AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1";
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL StartTime is replaced with the current UTC time. The
                                // three text state columns stay null when NULL.
                                var deviceState = new DeviceState
                                {
                                    DeviceId = reader.GetInt32(0),
                                    LastUpdateTime = reader.GetDateTime(1),
                                    CompanyId = reader.GetInt32(2),
                                    CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                    StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                };

                                if (!reader.IsDBNull(7))
                                {
                                    deviceState.StateData = reader.GetString(7);
                                }
                                else
                                {
                                    deviceState.Extra = new ExtraDeviceState();
                                }

                                // Ne pas écraser commande en cours (ne Pas changer sur la BD )
                                if (String.IsNullOrEmpty(deviceState.Extra.PendingCommand))
                                {
                                    devicesToUpdate.Add(deviceState);
                                }

                            }
                        }
                    }

                    // all devices to be updated
                    foreach (var deviceState in devicesToUpdate)
                    {
                        // mis a jour local object
                        deviceState.Extra.PendingCommand = command;
                        deviceState.Extra.CommandTime = DateTime.UtcNow;
                        // UpdateExtraState runs after PendingCommand and CommandTime are changed
                        // and before deviceState.StateData is read for the @StateData parameter
                        // below.
                        deviceState.UpdateExtraState();

                        // Each device is written in its own UPDATE with no surrounding
                        // transaction. An exception part way through leaves earlier devices
                        // already updated, while the catch only logs the message.
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = @"
                       UPDATE DeviceStates 
                       SET StateData = @StateData 
                       WHERE DeviceId = @DeviceId";

                            cmd.Parameters.AddWithValue("@DeviceId", deviceState.DeviceId);
                            cmd.Parameters.AddWithValue("@StateData", deviceState.StateData);

                            cmd.ExecuteNonQuery();
                        }
                    }

                    // The logged count is the number of devices selected for the write, e.g. 12
                    // when 12 rows had no pending command. It is only reached when every UPDATE
                    // completed.
                    AjouteDebugSQL(
                        $"UpdatePendingCommandForAllDevices: {devicesToUpdate.Count} devices updated with command {command}"
                    );
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"UpdatePendingCommandForAllDevices error:{ex.Message}");
            }
        }

        // Compte les devices par schedule level
        public int CountDevicesByScheduleLevelSQL(int level)
        {
            // Returns the number of DeviceStates rows whose XML scheduleLevel equals level. 0
            // comes back both for a real zero and when ok is not 1 or the query fails, so callers
            // cannot tell these cases apart.
            SqlConnection conn = null;
            int count = 0;
            if (ok == 1)
            {


                try
                {
                    conn = new SqlConnection(myConnectionString);
                    if (conn != null)
                    {
                        conn.Open();

                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // Rows with no scheduleLevel node yield NULL from value(), which never
                            // equals @Level, so they are not counted.
                            cmd.CommandText = @"
                       SELECT COUNT(*)
                       FROM DeviceStates
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                            cmd.Parameters.AddWithValue("@Level", level);
                            // Five-second limit. A timeout raises an exception that the catch
                            // logs, leaving count at 0.
                            cmd.CommandTimeout = 5;

                            // COUNT(*) returns a SQL int, which ExecuteScalar boxes as Int32, so
                            // the direct cast holds.
                            count = (int)cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"CountDevicesByScheduleLevel error for level {level}:{ex.Message}");
                }
                finally
                {
                    // An open connection is closed and then disposed. This finally pattern ends
                    // most methods in this file and runs whether the work succeeded or threw.
                    if (conn != null)
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Same shape as the schedule-level count, but matches the DeviceType value in StateData.
        /// Rows missing that node, or with NULL StateData, are not counted, and 0 is returned when
        /// ok is not 1 or on any error.
        /// </summary>
        public int CountDevicesOfTypeSQL(int deviceType)
        {
            SqlConnection conn = null;
            int count = 0;
            if (ok == 1)
            {


                try
                {
                    conn = new SqlConnection(myConnectionString);
                    if (conn != null)
                    {
                        conn.Open();

                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = @"
                        SELECT COUNT(*)
                        FROM DeviceStates
                        WHERE StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') = @DeviceType
                        AND StateData is not null";

                            cmd.Parameters.AddWithValue("@DeviceType", deviceType);
                            cmd.CommandTimeout = 5;

                            count = (int)cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"CountDevicesOfType error for type {deviceType} : {ex.Message}");
                }
                finally
                {
                    if (conn != null)
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Removes the DeviceStates row with the given DeviceId. A missing row produces only a
        /// debug line, and exceptions are logged without reaching the caller.
        /// </summary>
        public void DeleteDeviceStateSQL(int deviceId)
        {
            SqlConnection conn = null;
            if (ok == 1)
            {

                try
                {
                    conn = new SqlConnection(myConnectionString);
                    if (conn != null)
                    {
                        conn.Open();

                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "DELETE FROM DeviceStates WHERE DeviceId = @DeviceId";
                            cmd.Parameters.AddWithValue("@DeviceId", deviceId);
                            cmd.CommandTimeout = 5;

                            int rowsAffected = cmd.ExecuteNonQuery();

                            // DeviceId is the table's primary key, so rowsAffected is either 0 or
                            // 1.
                            if (rowsAffected == 0)
                            {
                                AjouteDebugSQL($"DeleteDeviceStateSQL: device{deviceId} not found");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"DeleteDeviceStateSQL error for device {deviceId} error={ex.Message}");
                }
                finally
                {
                    if (conn != null)
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }
                }

            }
        }

        /// <summary>
        /// Empties DeviceStates entirely, with no filter, and logs how many rows were removed.
        /// Nothing happens when ok is not 1.
        /// </summary>
        public void DeleteAllDeviceStatesSQL()
        {
            SqlConnection conn = null;
            if (ok == 1)
            {

                try
                {
                    conn = new SqlConnection(myConnectionString);
                    if (conn != null)
                    {
                        conn.Open();

                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "DELETE FROM DeviceStates";
                            cmd.CommandTimeout = 5;

                            int rowsAffected = cmd.ExecuteNonQuery();
                            AjouteDebugSQL($"DeleteAllDeviceStatesSQL:{rowsAffected} devices deleted");
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"DeleteAllDeviceStatesSQL error:{ex.Message}");
                }
                finally
                {
                    if (conn != null)
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }
                }

            }
        }

        /// <summary>
        /// Creates the DeviceStates, PPCCommands and MasterDBVersions tables when they are absent,
        /// then hands the open connection to the overload taking ref SqlConnection. Unlike most
        /// methods here it does not check ok, and it returns "0" in every case. The outcome shows
        /// only in the debug log and, for connection-level failures, in errorT.
        /// </summary>
        public string updateDatabaseDefinitionSQL(ref string errorT)
        {
            string result = "0";
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // table is using Xml named StateData
                    try
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // sys.objects type 'U' marks user tables, so each script creates its
                            // table only when no dbo table of that name exists. Later runs are
                            // no-ops, and an existing table with different columns is left as it
                            // is.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[DeviceStates]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE DeviceStates (
                        DeviceId int PRIMARY KEY,
                        LastUpdateTime datetime NOT NULL,
                        CompanyId int NOT NULL,
                        CurrentState nvarchar(max),
                        ErrorState nvarchar(max),
                        DownloadState nvarchar(max),
                        StartTime datetime,
                        StateData xml
                    );
                END";
                            cmd.ExecuteNonQuery();
                        }

                        // Creation de table PPCCommands
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // The CreatedTime index is created inside the same BEGIN block, so it
                            // is only built together with a newly created table; the
                            // MasterDBVersions index works the same way.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[PPCCommands]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE PPCCommands (
                        PPCID int PRIMARY KEY,
                        EndFlag int NOT NULL DEFAULT 0,
                        CreatedTime datetime NOT NULL,
                        StateData xml
                    );

                    CREATE INDEX IX_PPCCommands_CreatedTime 
                    ON PPCCommands(CreatedTime DESC);
                END";
                            cmd.ExecuteNonQuery();
                        }


                        // creation de table MasterDBVersions
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[MasterDBVersions]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE MasterDBVersions (
                        VersionId int PRIMARY KEY,
                        Count int NOT NULL,
                        CurrentValue int NOT NULL,
                        LastUpdateTime datetime NOT NULL
                    );

                    CREATE INDEX IX_MasterDBVersions_LastUpdate 
                    ON MasterDBVersions(LastUpdateTime DESC);
                END";
                            cmd.ExecuteNonQuery();
                        }

                    }
                    catch (Exception ex)
                    {
                        // An error from any of the three scripts lands here and skips the scripts
                        // after it in the block. The message is only logged, errorT is not set,
                        // and the overload below still runs.
                        AjouteDebugSQL("updateDatabaseDefinitionSQL error1=" + ex.Message);
                    }

                    // The overload receives the same open connection by reference. The finally
                    // below closes and disposes whatever conn refers to when the overload returns.
                    updateDatabaseDefinitionSQL(ref conn, ref errorT);
                }

            }
            catch (Exception ex)
            {
                AjouteDebugSQL("updateDatabaseDefinitionSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the Companies row whose companyID equals id and returns its key column as text.
        /// "0" is returned when ok is not 1, when no row matches, or when the query fails, in which
        /// case errorT receives the message. A NULL key comes back as an empty string, because
        /// DBNull.ToString() yields "".
        /// </summary>
        public string searchKeySQL(int id, ref string errorT)
        {
            string result = "0";
            SqlConnection conn = null;
            if (ok != 1)
            {
                return result;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // id is an int, so the concatenated text is only digits and a possible minus
                    // sign.
                    string query = @"SELECT * FROM Companies WHERE ((Companies.companyID)=" + id.ToString() + ");";

                    SqlCommand command1 = new SqlCommand(query);
                    command1.Connection = conn;

                    // CloseConnection makes closing the reader also close conn, so the finally
                    // below sees a closed connection and only disposes it.
                    SqlDataReader sqlreader = command1.ExecuteReader(CommandBehavior.CloseConnection);
                    if (sqlreader.Read())
                    {
                        result = sqlreader["key"].ToString();
                    }
                    sqlreader.Close();
                    sqlreader.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("searchKeySQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Sets Name and password on the company with the given companyID, storing "" for null
        /// arguments. The return is "OK changeCompany" even when the update fails or matches no
        /// row. Failures show only in errorT, and nothing is logged.
        /// </summary>
        public string changeCompanySQL(int id, string company, string password, ref string errorT)
        {
            SqlConnection conn = null;
            if (ok != 1)
            {
                return "not ok";
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string query = @"UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=" + id.ToString() + ");";

                    SqlCommand command1 = new SqlCommand(query);
                    command1.Parameters.AddWithValue("@Name", company ?? "");
                    command1.Parameters.AddWithValue("@password", password ?? "");
                    command1.Connection = conn;
                    command1.ExecuteNonQuery();

                    command1.Dispose();
                }
            }
            catch (Exception ex)
            {
                // erreur SQL 
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return "OK changeCompany";

        }

        /// <summary>
        /// Overwrites Name, password and key on every row of Companies, since the UPDATE has no
        /// WHERE clause. Returns true only once ExecuteNonQuery has completed. error is cleared on
        /// entry and holds the exception message on failure.
        /// </summary>
        public bool forceCompanySQL(string company, string password, string key, ref string error)
        {
            SqlConnection conn = null;
            // This local shadows the ok field, which is why the guard below reads this.ok.
            bool ok = false;
            error = "";
            if (this.ok != 1)
            {
                return false;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string query = @"UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password,Companies.[key]=@key;";

                    SqlCommand command1 = new SqlCommand(query);
                    command1.Parameters.AddWithValue("@Name", company ?? "");
                    command1.Parameters.AddWithValue("@password", password ?? "");

                    if ((key == null) || (key == ""))
                        command1.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    else
                    {
                        // Parameter size is (length + 1) * 2 characters, e.g. a 20-character key
                        // gives 21 * 2 = 42, which leaves room for the whole value. An empty or
                        // null key is sent as "" with size 50.
                        int lk = key.Length;
                        lk++;
                        command1.Parameters.Add("@key", SqlDbType.NVarChar, lk * 2).Value = key;
                    }
                    command1.Connection = conn;


                    command1.ExecuteNonQuery();

                    command1.Dispose();

                    ok = true;

                }
            }
            catch (Exception ex)
            {
                // erreur SQL 
                error = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            return ok;
        }

        /// <summary>
        /// Writes name into the key column: of every company when id is 0, otherwise only of the
        /// row whose companyID equals id. The parameter size follows the same (length + 1) * 2 rule
        /// as forceCompanySQL, e.g. 9 characters gives 20. After the ok check it returns "OK
        /// changeCompany" whatever the outcome, with failures reported only through errorT.
        /// </summary>
        public string changeKeySQL(int id, string name, ref string errorT)
        {
            SqlConnection conn = null;
            if (ok != 1)
            {
                return "not ok";
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();


                    string query;
                    // id 0 selects the unfiltered update, so a company whose companyID is 0 cannot
                    // be targeted on its own.
                    if (id == 0)
                        query = @"UPDATE Companies SET Companies.[key]=@key;";
                    else
                    {
                        query = @"UPDATE Companies SET Companies.[key]=@key";
                        query += " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    }

                    SqlCommand command = new SqlCommand(query);
                    if ((name == null) || (name == ""))
                        command.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    else
                    {
                        int ln = name.Length;
                        ln++;
                        command.Parameters.Add("@key", SqlDbType.NVarChar, ln * 2).Value = name;
                    }
                    command.Connection = conn;
                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // erreur SQL 
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return "OK changeCompany";

        }

        /// <summary>
        /// Returns the passwordforRegister column of the company with companyID myCompanyID. It
        /// returns "0" when ok is not 1, when the company is missing or when the query throws. As
        /// in searchKeySQL, closing the reader also closes the connection.
        /// </summary>
        public string findCompanyRegisterPasswordSQL(int myCompanyID, ref string errorT)
        {
            SqlConnection conn = null;
            string result = "0";	// result = no license
            if (this.ok != 1)
            {
                return result;
            }
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string query = @"SELECT * FROM Companies WHERE (((Companies.companyID)=" + myCompanyID.ToString() + "));";

                    SqlCommand command1 = new SqlCommand(query);
                    command1.Connection = conn;

                    SqlDataReader sqlreader = command1.ExecuteReader(CommandBehavior.CloseConnection);
                    if (sqlreader.Read())
                    {
                        result = sqlreader["passwordforRegister"].ToString();
                    }

                    sqlreader.Close();
                    sqlreader.Dispose();

                }
            }
            catch (Exception ex)
            {
                // erreur SQL 
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

			return result;
        }

        /// <summary>
        /// Finds or registers a computer in Computers and returns its counterID as a string, with
        /// "0" meaning nothing was found or inserted. nameComplet may hold several names separated
        /// by '¤'. The first is the name used for lookup and for the row whose ID is returned. Each
        /// later one becomes its own row, named first-name + "-" + segment, with the same
        /// machineCode, type and company.
        /// </summary>
        public string insertPlayerPCSQL(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {
            int result = 0;	// error
            SqlConnection conn = null;
            if (this.ok != 1)
            {
                return result.ToString();
            }

            try
            {
                // extrait dabord le premier nom de pc <=================
                string name;
                // A null nameComplet throws here. The outer catch puts the message in errorT and
                // the method returns "0".
                int headerIndex = nameComplet.IndexOf('¤');

                if (headerIndex != -1)
                {
                    name = nameComplet.Substring(0, headerIndex);
                }
                else
                {
                    name = nameComplet;
                }

                //extrait le nombre de device autorisees (matru 4v2.180)
                int maxPC = 2; //par defaut au cas ou
                // The company key is decoded with extraitMatru, and here its subscription field
                // sets the limit; findAndroidSQL reads amounthDevices instead. A missing key, a
                // failed decode or an unparsable number keeps the default of 2. searchKeySQL may
                // already write errorT.
                string key = searchKeySQL(myCompanyID, ref errorT);
                if (key != "0")
                {
                    string sku = "";
                    string amounthDevices = "";
                    string subscriptionT = "";
                    string explicationT = "";
                    string moduleT = "";
                    string defaultUserT = "";
                    string defaultPasswordT = "";

                    bool ok = extraitMatru(key, ref sku, ref amounthDevices, ref subscriptionT, ref explicationT, ref moduleT, ref defaultUserT, ref defaultPasswordT, ref errorT);

                    if (ok)
                    {
                        try
                        {
                            maxPC = myIntParse(subscriptionT);
                        }
                        catch
                        {
                        }
                    }
                }

                // Limits below 2, including 0 or negative values from the key, are raised to 2.
                // With amount >= maxPC as the refusal test, a type holding 0 or 1 rows can
                // therefore always take a new computer.
                if (maxPC < 2)
                    maxPC = 2;

                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string PCName = name;

                    // A match needs PCName, machineCode and type all equal. Only type is
                    // concatenated into the text, and it is an int.
                    string query = @"SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.machineCode)=@machineCode) AND ((Computers.type)=" + type.ToString() + "));";

                    SqlCommand command1 = new SqlCommand(query);
                    command1.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = PCName;
                    command1.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = (object)machineCode ?? "";
                    command1.Connection = conn;

                    SqlDataReader sqlreader = command1.ExecuteReader();
                    if (sqlreader.Read())
                    {
                        // An existing row returns its counterID without touching the extra '¤'
                        // names or the device limit.
                        result = myIntParse(sqlreader["counterID"].ToString());

                        sqlreader.Close();
                        sqlreader.Dispose();
                    }
                    else
                    {
                        sqlreader.Close();
                        sqlreader.Dispose();

                        //verifie s'il n'a pas depassé le nombre de devices permis
                        int amount = 0;
                        // The count covers the computers of this type across all companies, since
                        // the query has no company_ID filter. For example, with maxPC 5 and five
                        // type-1 rows already present, a new type-1 computer is refused.
                        query = @"SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type.ToString() + ");";
                        try
                        {
                            command1 = new SqlCommand(query);
                            command1.Connection = conn;
                            amount = Convert.ToInt32(command1.ExecuteScalar());

                            command1.Dispose();
                        }
                        catch (Exception ex)
                        {
                            // If counting fails, amount stays 0, so the insert below still goes
                            // ahead while errorT carries the counting error.
                            errorT = @"insertPlayerPC error getting number of devices in Computers " + ex.Message;
                        }

                        if (amount >= maxPC)
                        {
                            // When the limit is reached, nothing is inserted, result stays 0, and
                            // errorT reports the amount against maxPC, e.g. (5/5).
                            errorT = @"insertPlayerPC error inserting Device: too many devices! (" + amount.ToString() + "/" + maxPC.ToString() + ")";
                        }
                        else
                        {
                            // l'insert
                            query = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) " +
                                "VALUES (@PCName, @machineCode,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";

                            command1 = new SqlCommand(query);
                            command1.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                            command1.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                            command1.Connection = conn;
                            command1.ExecuteNonQuery();

                            //recupere le ID
                            string query2 = @"Select @@Identity";
                            // @@IDENTITY gives the last identity value generated on this
                            // connection. It is read right after the insert on the same connection
                            // to obtain the new row's counterID; Convert.ToInt32 accepts the
                            // numeric type it returns.
                            command1.CommandText = query2;
                            result = Convert.ToInt32(command1.ExecuteScalar());

                            command1.Dispose();


                            // scan les autres si name a plusieurs valeurs
                            headerIndex = nameComplet.IndexOf('¤');
                            if (headerIndex != -1)
                            {
                                // Trace for "PC1¤A¤B": after "PC1" is inserted, the loop sees
                                // "A¤B" and inserts "PC1-A". It then sees "B", inserts "PC1-B" and
                                // sets nameComplet to null to stop. A trailing '¤' leaves an empty
                                // last segment, which becomes a row named "PC1-".
                                nameComplet = nameComplet.Substring(headerIndex + 1);
                                while (nameComplet != null)
                                {
                                    headerIndex = nameComplet.IndexOf('¤');
                                    if (headerIndex != -1)
                                    {
                                        PCName = nameComplet.Substring(0, headerIndex);
                                        nameComplet = nameComplet.Substring(headerIndex + 1);
                                    }
                                    else
                                    {
                                        PCName = nameComplet;
                                        nameComplet = null;
                                    }

                                    query = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) " +
                                        "VALUES (@PCName, @machineCode,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";

                                    command1 = new SqlCommand(query);
                                    // These extra rows are not counted against maxPC, and their
                                    // IDs are not returned. An exception here reaches the outer
                                    // catch after the first row is stored, so result still carries
                                    // that first row's ID.
                                    command1.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name + "-" + PCName;
                                    command1.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                                    command1.Connection = conn;
                                    command1.ExecuteNonQuery();
                                    command1.Dispose();

                                }

                            }


                        }

                    }

                }

            }
            catch (Exception ex)
            {
                // erreur SQL 
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Finds or registers an Android device (type 2) by name and returns its counterID as a
        /// string, or "0" on error, refusal or limit. mustSetIP is only ever set to true here,
        /// never cleared. It keeps the caller's value unless a new row, a differing IP or a
        /// differing MAC sets it.
        /// </summary>
        public string findAndroidSQL(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
        {
            int result = 0;    // result = 0 error

            SqlConnection conn = null;
            // An empty machineCode becomes the placeholder "Android", which the duplicate-name
            // check below accepts against any stored code. A null machineCode is not replaced.
            if (machineCode == "")
                machineCode = "Android"; // impose un nom 

            int type = 2;
            if (this.ok != 1)
            {
                return result.ToString();
            }

            //extrait le nombre de device autorisees (matru 4v2.180)
            int maxPC = 2; //par defaut au cas ou
            // The limit comes from the decoded amounthDevices field. A missing key or failed
            // decode keeps 2, and the floor of 2 below still applies. This step sits outside the
            // try block, so anything it throws is not caught by this method.
            string key = searchKeySQL(myCompanyID, ref errorT);
            if (key != "0")
            {
                string sku = "";
                string amounthDevices = "";
                string subscriptionT = "";
                string explicationT = "";
                string moduleT = "";
                string defaultUserT = "";
                string defaultPasswordT = "";

                bool ok = extraitMatru(key, ref sku, ref amounthDevices, ref subscriptionT, ref explicationT, ref moduleT, ref defaultUserT, ref defaultPasswordT, ref errorT);

                if (ok)
                {
                    try
                    {
                        maxPC = myIntParse(amounthDevices);
                    }
                    catch
                    {
                    }
                }
            }

            if (maxPC < 2)
                maxPC = 2;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // Single quotes are doubled before name goes into the SQL literal, e.g. O'Neil
                    // becomes O''Neil. A null name throws here, and the outer catch returns "0".
                    string androidName = name.Replace("'", "''");

                    //look for if it is already here
                    string query = @"SELECT * FROM Computers WHERE (((Computers.PCName)='" + androidName + "') AND ((Computers.type)=" + type.ToString() + "));";

                    // The lookup matches on name and type only, so a row registered under the same
                    // name by another machine is found and then checked below.
                    SqlCommand command1 = new SqlCommand(query);
                    command1.Connection = conn;

                    String machineCodeT = "";
                    String ipCT = "";
                    String macT = "";

                    SqlDataReader sqlreader = command1.ExecuteReader();
                    if (sqlreader.Read())
                    {
                        // trouvé le appareil Android!
                        try
                        {
                            // If reading a column throws, the catch records it in errorT, and the
                            // checks below run with the values read before the failure and "" for
                            // the rest.
                            result = myIntParse(sqlreader["counterID"].ToString());
                            machineCodeT = sqlreader["machineCode"].ToString();
                            ipCT = sqlreader["S4"].ToString();
                            macT = sqlreader["S5"].ToString();

                            sqlreader.Close();
                            sqlreader.Dispose();
                        }
                        catch (Exception ex)
                        {
                            errorT = "findAndroid: error in Parse " + ex.Message;
                        }

                        // controle si le machine code est le meme sinon le device a possiblement des le meme nom
                        if ((machineCode != "Android") && (machineCode != machineCodeT) && (machineCodeT != "Android"))
                        {
                            // Rejection happens only when the incoming and stored codes are both
                            // real (neither is "Android") and they differ. For example, incoming
                            // "X1" against stored "Android" is accepted. The IP and MAC checks
                            // below still run after a rejection.
                            errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                            result = 0;
                        }

                        // controle que les infos sont les memes sinon on met mustSetIP true 
                        string ipT = "";
                        // mustSetIP turns true when the value getArgument takes from S4 at index 4
                        // differs from a non-empty ipC, or when nothing is stored but ipC is
                        // given. An empty ipC never triggers it through this check.
                        if ((ipCT != null) && (ipCT != ""))
                        {
                            ipT = getArgument(ipCT, 4);   // ip variable 
                            if ((ipC != "") && (ipT != ipC))
                            {
                                mustSetIP = true;
                            }
                        }
                        else
                        {
                            if (ipC != "")
                            {
                                mustSetIP = true;	// mustSetIP parce que on a pas d'info
                            }
                        }

                        // Any difference between mac and the value getArgument takes from S5 at
                        // index 1 sets mustSetIP, including when S5 is empty but mac is not.
                        string macTT = getArgument(macT, 1);   // mac primaire c'est 1 
                        if (mac != macTT)
                        {
                            mustSetIP = true;	// mustSetIP parce que changement ou bien on a pas d'info
                        }

                    }
                    else
                    {

                        //controle le nombre de pc
                        sqlreader.Close();
                        sqlreader.Dispose();

                        int amount = 0;
                        // Same limit check as insertPlayerPCSQL, counting type-2 rows across all
                        // companies. A failed count leaves amount at 0, and the insert proceeds.
                        query = @"SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type.ToString() + ");";
                        try
                        {
                            command1 = new SqlCommand(query);
                            command1.Connection = conn;
                            amount = Convert.ToInt32(command1.ExecuteScalar());

                            command1.Dispose();
                        }
                        catch (Exception ex)
                        {
                            errorT = @" findAndroid error getting number of device in Computers " + ex.Message;
                        }

                        if (amount >= maxPC)
                        {
                            errorT = @" findAndroid error inserting Device: too many android devices! (" + amount.ToString() + "/" + maxPC.ToString() + ")";
                        }
                        else
                        {
                            //pas trouvé alors il faut le create
                            mustSetIP = true;	// non trouvé on le créé
                            query = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) " +
                            "VALUES (@PCName, @machineCode,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";

                            // The unmodified name goes in as a parameter, so it is stored without
                            // the quote doubling used in the lookup text.
                            command1 = new SqlCommand(query);
                            command1.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                            command1.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                            // An insert error is caught here with its own errorT message and
                            // leaves result at 0. mustSetIP has already been set to true by then.
                            try
                            {
                                command1.Connection = conn;
                                command1.ExecuteNonQuery();

                                string query2 = @"Select @@Identity";
                                command1.CommandText = query2;
                                result = Convert.ToInt32(command1.ExecuteScalar());

                                command1.Dispose();
                            }
                            catch (Exception ex)
                            {
                                errorT = @" findAndroid error inserting Device: must be already inserted with a different company or different machine code" + " error=" + ex.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorT = "findAndroid " + ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return result.ToString();
        }
    }
}
