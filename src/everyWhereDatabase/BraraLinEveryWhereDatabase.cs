/*
 * Reads and writes device status rows in the DeviceStates table and version counters in the
 * MasterDBVersions table on SQL Server, as one part of a partial class. Every method first checks
 * the shared field ok and does no database work unless it equals 1. It then opens its own
 * SqlConnection from myConnectionString and runs one parameterised command, or a read followed by
 * per-row updates, before closing and disposing the connection in a finally block. Exceptions are
 * never rethrown: their message goes to AjouteDebugSQL, and the method falls back to null, an
 * empty collection, a default object or whatever it had gathered before the failure. The readers
 * map columns by position, so a SELECT's column order and the reader indexes must be changed
 * together.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using QuaviZo.sources;
#endregion

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Returns the Count and CurrentValue pair stored for one VersionId, or null when ok is not
        /// 1, when no row matches, or when a database error occurs; callers cannot tell these cases
        /// apart from the return value.
        /// </summary>
        public MasterDBVersion GetMasterDBVersion(int versionId)
        {
            // Declared outside the try so the finally block can reach it even when Open throws.
            SqlConnection conn = null;
            // Checked before the try, so with ok not 1 no connection is created and the finally
            // block never runs.
            if (ok != 1) return null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    // Open throws if the server cannot be reached; the catch then logs the message
                    // and the method returns null.
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = @"
                    SELECT Count, CurrentValue
                    FROM MasterDBVersions 
                    WHERE VersionId = @VersionId";

                        // VersionId travels as a parameter, so its value never becomes part of the
                        // SQL text.
                        command.Parameters.AddWithValue("@VersionId", versionId);

                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first row is read; if several rows share the VersionId, the
                            // others are ignored.
                            if (reader.Read())
                            {
                                // GetInt32 throws on a NULL column, which lands in the catch and
                                // makes the method return null.
                                return new MasterDBVersion(
                                    reader.GetInt32(0),
                                    reader.GetInt32(1)
                                );
                            }
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                // Only the message is logged; the exception type and stack trace are dropped.
                AjouteDebugSQL("GetMasterDBVersion error:" + oEx.Message);
            }
            finally
            {
                // Close runs only if Open succeeded; if Open itself threw, State is not Open and
                // only Dispose runs.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
            // Reached when the query returned no row or an exception was logged.
            return null;
        }
        /// <summary>
        /// Loads every MasterDBVersions row into a dictionary keyed by VersionId; with ok not 1 the
        /// new empty dictionary is returned without touching the database.
        /// </summary>
        public Dictionary<int, MasterDBVersion> GetMasterDBVersionAll()
        {
            Dictionary<int, MasterDBVersion> versions = new Dictionary<int, MasterDBVersion>();
            SqlConnection conn = null;
            if (ok != 1) return versions;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = @"
                    SELECT VersionId, Count, CurrentValue
                    FROM MasterDBVersions";

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int versionId = reader.GetInt32(0);
                                var version = new MasterDBVersion(
                                    reader.GetInt32(1),
                                    reader.GetInt32(2)
                                );
                                // Add throws when two rows carry the same VersionId; the catch
                                // logs it and the dictionary keeps only the rows read so far.
                                // Example: rows with ids 1, 2, 2 leave keys 1 and 2, holding the
                                // values of the first row 2.
                                versions.Add(versionId, version);
                            }
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                AjouteDebugSQL("GetMasterDBVersionAll error:" + oEx.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
            // The same dictionary instance is returned in every case, so an error gives a partial
            // or empty result rather than null.
            return versions;
        }
        /// <summary>
        /// Builds a short PlayerPCState for one device, where delay is the number of seconds
        /// elapsed since StartTime. It never returns null: with ok not 1, no row, or an error, a
        /// default object carrying the requested id and empty strings is returned instead.
        /// </summary>
        public PlayerPCState GetOneDeviceStateSQL(int deviceId)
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

                        using (var command = conn.CreateCommand())
                        {
                            // The ISNULL wrappers turn NULL text columns into empty strings, so
                            // the GetString calls below cannot throw on them; mess is always the
                            // empty string. TOP 1 limits the read to a single row.
                            command.CommandText = @"
                SELECT TOP 1
                    d.DeviceId as id,
                    CASE 
                        WHEN d.StartTime IS NULL THEN 0
                        ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                    END as delay,
                    ISNULL(d.CurrentState, '') as state,
                    ISNULL(d.ErrorState, '') as stateE,
                    ISNULL(d.DownloadState, '') as stateD,
                    '' as mess
                FROM DeviceStates d 
                WHERE d.DeviceId = @DeviceId";

                            // The five-second CommandTimeout set next covers only the execution of
                            // this query; the time taken by Open is governed by the connection
                            // settings.
                            command.Parameters.AddWithValue("@DeviceId", deviceId);

                            // Utiliser un timeout plus court pour les requêtes
                            command.CommandTimeout = 5;

                            using (var reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    // DATEDIFF computes delay on the server in whole seconds from
                                    // StartTime to GETUTCDATE(), so StartTime is expected to hold
                                    // UTC; a NULL StartTime gives 0.
                                    var delayValue = reader.GetInt32(1); // index 1 pour delay
                                    // A StartTime in the future makes DATEDIFF negative. For
                                    // example, a StartTime 30 seconds ahead of the server's UTC
                                    // clock yields -30, which is clamped to 0 here.
                                    if (delayValue < 0) delayValue = 0;

                                    // Because of the ISNULL wrappers, the string columns read here
                                    // never hold NULL.
                                    return new PlayerPCState
                                    {
                                        id = reader.GetInt32(0),        // index 0 pour id
                                        delay = delayValue,             // valeur calculée
                                        state = reader.GetString(2),    // index 2 pour state
                                        stateE = reader.GetString(3),   // index 3 pour stateE
                                        stateD = reader.GetString(4),   // index 4 pour stateD
                                        mess = reader.GetString(5)      // index 5 pour mess
                                    };
                                }
                            }
                        }
                    }
                }
                catch (Exception oEx)
                {
                    AjouteDebugSQL("GetOneDeviceStateSQL error=" + oEx.Message);
                }
                finally
                {
                    if (conn != null)
                    {
                        if (conn.State == ConnectionState.Open) conn.Close();
                        conn.Dispose();
                    }
                }
            }

            // S'il y a une erreur ou pas de résultat, retourner un état par défaut
            return new PlayerPCState
            {
                id = deviceId,
                delay = 0,
                state = "",
                stateE = "",
                stateD = "",
                mess = ""
            };
        }

        /// <summary>
        /// Loads the full DeviceState row for one device, or returns null when ok is not 1, the
        /// device has no row, or an error occurs.
        /// </summary>
        public DeviceState GetOneDeviceStateFullSQL(int deviceId)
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
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = @"
               SELECT TOP 1
                   DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData
               FROM DeviceStates
               WHERE DeviceId = @DeviceId";

                            command.Parameters.AddWithValue("@DeviceId", deviceId);
                            command.CommandTimeout = 5;

                            using (var reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    // Unlike the short query, NULL text columns become null rather
                                    // than empty strings. A NULL StartTime is replaced by the
                                    // current UTC time at read time, so two reads of the same row
                                    // can return different StartTime values. LastUpdateTime and
                                    // CompanyId have no NULL check, and a NULL in either throws
                                    // into the catch.
                                    var state = new DeviceState
                                    {
                                        DeviceId = reader.GetInt32(0),
                                        LastUpdateTime = reader.GetDateTime(1),
                                        CompanyId = reader.GetInt32(2),
                                        CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                        ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                        DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                        StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                    };

                                    // Gérer StateData avec Extra
                                    if (!reader.IsDBNull(7))
                                    {
                                        // StateData is assigned as raw text. When the column is
                                        // NULL, Extra is set to a new ExtraDeviceState instead, so
                                        // that case still hands callers an ExtraDeviceState to
                                        // work with.
                                        state.StateData = reader.GetString(7);
                                    }
                                    else
                                    {
                                        state.Extra = new ExtraDeviceState();
                                    }

                                    return state;
                                }
                            }
                        }
                    }
                }
                catch (Exception oEx)
                {
                    AjouteDebugSQL("GetOneDeviceStateSQL error=" + oEx.Message);
                }
                finally
                {
                    if (conn != null)
                    {
                        if (conn.State == ConnectionState.Open) conn.Close();
                        conn.Dispose();
                    }
                }
            }
            // Reached when no row matched or after a logged exception.
            return null;
        }

        /// <summary>
        /// Reads every DeviceStates row with the same column mapping as GetOneDeviceStateFullSQL.
        /// It returns an empty list when ok is not 1, and a partial list if an error interrupts the
        /// read.
        /// </summary>
        public List<DeviceState> GetAllDeviceStateFullSQL()
        {
            var states = new List<DeviceState>();
            SqlConnection conn = null;
            if (ok == 1)
            {
                try
                {
                    conn = new SqlConnection(myConnectionString);
                    if (conn != null)
                    {
                        conn.Open();
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = @"
                       SELECT 
                           DeviceId,
                           LastUpdateTime,
                           CompanyId,
                           CurrentState,
                           ErrorState,
                           DownloadState,
                           StartTime,
                           StateData
                       FROM DeviceStates";

                            // With no WHERE clause, this five-second limit covers a read of the
                            // whole table; a timeout is logged and the rows already added,
                            // possibly none, are returned.
                            command.CommandTimeout = 5;

                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Each row with a NULL StartTime gets DateTime.UtcNow at the
                                    // moment it is read, so rows in one call can differ slightly.
                                    var state = new DeviceState
                                    {
                                        DeviceId = reader.GetInt32(0),
                                        LastUpdateTime = reader.GetDateTime(1),
                                        CompanyId = reader.GetInt32(2),
                                        CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                        ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                        DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                        StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                    };

                                    // Gérer StateData comme dans la méthode précédente
                                    if (!reader.IsDBNull(7))
                                    {
                                        state.StateData = reader.GetString(7);
                                    }
                                    else
                                    {
                                        state.Extra = new ExtraDeviceState();
                                    }

                                    // Rows are added in whatever order SQL Server returns them,
                                    // because the query has no ORDER BY.
                                    states.Add(state);
                                }
                            }
                        }
                    }
                }
                catch (Exception oEx)
                {
                    AjouteDebugSQL("GetAllDeviceStateFullSQL error=" + oEx.Message);
                }
                finally
                {
                    if (conn != null)
                    {
                        if (conn.State == ConnectionState.Open) conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return states;
        }
        /// <summary>
        /// Short-form states for every device. It returns null when ok is not 1 but an empty or
        /// partial list after a database error, so callers must handle both cases.
        /// </summary>
        public List<PlayerPCState> GetAllDeviceStatesSQL()
        {
            SqlConnection conn = null;
            if (ok != 1) return null;

            var states = new List<PlayerPCState>();

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        // Same columns and ISNULL handling as the single-device short query,
                        // without TOP 1 or a WHERE clause.
                        command.CommandText = @"
               SELECT 
                   d.DeviceId as id,
                   CASE 
                       WHEN d.StartTime IS NULL THEN 0
                       ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                   END as delay,
                   ISNULL(d.CurrentState, '') as state,
                   ISNULL(d.ErrorState, '') as stateE,
                   ISNULL(d.DownloadState, '') as stateD,
                   '' as mess
               FROM DeviceStates d";

                        command.CommandTimeout = 5;

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Calculer le délai en secondes
                                var delayValue = reader.GetInt32(1); // index 1 pour delay
                        if (delayValue < 0) delayValue = 0;         // ne jamais descendre en dessous de 0

                        // Each row becomes its own PlayerPCState, so a DeviceId that appears twice
                        // gives two entries.
                        states.Add(new PlayerPCState
                                {
                                    id = reader.GetInt32(0),       // index 0 pour id
                            delay = delayValue,           // valeur calculée
                            state = reader.GetString(2),          // index 2 pour state
                            stateE = reader.GetString(3),          // index 3 pour stateE
                            stateD = reader.GetString(4),          // index 4 pour stateD
                            mess = reader.GetString(5)           // index 5 pour mess
                        });
                            }
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                AjouteDebugSQL("GetAllDeviceStates error=" + oEx.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            // The list is returned whether or not the read finished, since errors are only logged.
            return states;
        }

        /// <summary>
        /// Runs the same query as GetAllDeviceStatesSQL but indexes the results by device id. It
        /// returns null when ok is not 1, and otherwise a dictionary that may be empty or partial.
        /// </summary>
        public Dictionary<int, PlayerPCState> GetAllDeviceStatesDicSQL()
        {
            SqlConnection conn = null;
            if (ok != 1) return null;

            var states = new Dictionary<int, PlayerPCState>();

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = @"
               SELECT 
                   d.DeviceId as id,
                   CASE 
                       WHEN d.StartTime IS NULL THEN 0
                       ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                   END as delay,
                   ISNULL(d.CurrentState, '') as state,
                   ISNULL(d.ErrorState, '') as stateE,
                   ISNULL(d.DownloadState, '') as stateD,
                   '' as mess
               FROM DeviceStates d";

                        command.CommandTimeout = 5;

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Calculer le délai en secondes
                                var delayValue = reader.GetInt32(1); // index 1 pour delay
                                if (delayValue < 0) delayValue = 0;         // ne jamais descendre en dessous de 0

                                // The indexer assignment below replaces an earlier entry with the
                                // same id instead of throwing, so the last row read wins. For
                                // example, two rows for device 7 with delays 10 and then 20 leave
                                // delay 20.
                                var playerState = new PlayerPCState
                                {
                                    id = reader.GetInt32(0),       // index 0 pour id
                                    delay = delayValue,           // valeur calculée
                                    state = reader.GetString(2),          // index 2 pour state
                                    stateE = reader.GetString(3),          // index 3 pour stateE
                                    stateD = reader.GetString(4),          // index 4 pour stateD
                                    mess = reader.GetString(5)           // index 5 pour mess
                                };

                                // Utiliser l'id comme clé dans le dictionnaire
                                states[playerState.id] = playerState;
                            }
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                AjouteDebugSQL("GetAllDeviceStates error=" + oEx.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return states;
        }
        /// <summary>
        /// Inserts or updates the DeviceStates row for state.DeviceId in one MERGE. It changes the
        /// passed object before writing: it replaces out-of-range dates, calls UpdateExtraState,
        /// and resets StartTime when mode is 0, so the caller sees those changes afterwards.
        /// </summary>
        public void UpdateDeviceStateSQL(DeviceState state, int mode)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            // One timestamp serves both date corrections, so they agree when both apply.
            DateTime now = DateTime.UtcNow;

            // Validation des dates
            if (state.LastUpdateTime < new DateTime(1753, 1, 1) || state.LastUpdateTime > new DateTime(9999, 12, 31))
            {
                // AddWithValue sends a DateTime as SqlDbType.DateTime, whose range runs from
                // 1753-01-01 to 9999-12-31. The default DateTime value 0001-01-01 falls below that
                // range and is replaced with now. The upper bound is midnight on 9999-12-31, so
                // any later time on that day is replaced as well.
                state.LastUpdateTime = now;
            }

            if (state.StartTime < new DateTime(1753, 1, 1) || state.StartTime > new DateTime(9999, 12, 31))
            {
                // StartTime gets the same bounds check; when mode is 0 it is overwritten again
                // after the connection opens.
                state.StartTime = now;
            }

            // Mettre à jour l'Extra state si nécessaire
            state.UpdateExtraState();
            // The value of Extra is read and discarded, so only what the property getter itself
            // does matters here.
            _ = state.Extra;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // StateData is read after UpdateExtraState has run and is captured once for
                    // the parameter below.
                    string stateData = state.StateData;
                    // Mode 0 restarts the elapsed-time clock. StartTime becomes the current UTC
                    // time, so the delay computed by the read queries is about 0 right after this
                    // write. Any other mode keeps the caller's validated StartTime.
                    if (mode == 0)
                    {
                        state.StartTime = DateTime.UtcNow;
                    }

                    using (var command = conn.CreateCommand())
                    {
                        // HOLDLOCK keeps the key range locked between the MERGE's match test and
                        // its insert, so two concurrent writers for a new DeviceId do not both
                        // take the NOT MATCHED branch. Both branches write every column, so the
                        // row ends up matching the parameters either way.
                        command.CommandText = @"
                MERGE DeviceStates WITH (HOLDLOCK) AS target
                USING (VALUES (@DeviceId, @LastUpdateTime, @CompanyId, 
                             @CurrentState, @ErrorState, @DownloadState,
                             @StartTime, @StateData)) 
                AS source (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                          ErrorState, DownloadState, StartTime, StateData)
                ON target.DeviceId = source.DeviceId
                WHEN MATCHED THEN
                    UPDATE SET 
                        -- Champs indexés en premier pour optimisation
                        LastUpdateTime = @LastUpdateTime,
                        CurrentState = @CurrentState,
                        ErrorState = @ErrorState,
                        DownloadState = @DownloadState,
                        -- Autres champs
                        CompanyId = @CompanyId,
                        StartTime = @StartTime,
                        StateData = @StateData
                WHEN NOT MATCHED THEN
                    INSERT 
                        (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                         ErrorState, DownloadState, StartTime, StateData)
                    VALUES 
                        (@DeviceId, @LastUpdateTime, @CompanyId, @CurrentState,
                         @ErrorState, @DownloadState, @StartTime, @StateData);";

                        command.Parameters.AddWithValue("@DeviceId", state.DeviceId);
                        command.Parameters.AddWithValue("@LastUpdateTime", state.LastUpdateTime);
                        // Null strings are turned into DBNull.Value, because a parameter whose
                        // value is a plain null counts as not supplied and makes the command fail.
                        command.Parameters.AddWithValue("@CurrentState", (object)state.CurrentState ?? DBNull.Value);
                        command.Parameters.AddWithValue("@ErrorState", (object)state.ErrorState ?? DBNull.Value);
                        command.Parameters.AddWithValue("@DownloadState", (object)state.DownloadState ?? DBNull.Value);
                        command.Parameters.AddWithValue("@CompanyId", state.CompanyId);
                        command.Parameters.AddWithValue("@StartTime", state.StartTime);
                        command.Parameters.AddWithValue("@StateData", (object)stateData ?? DBNull.Value);

                        command.CommandTimeout = 5;
                        // The affected-row count is not used; a failure shows up only as an
                        // exception, which the catch logs.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception oEx)
            {
                AjouteDebugSQL("UpdateDeviceStateSQL error=" + oEx.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// In one UPDATE, sets NotificationStatus inside the StateData XML of every row that has
        /// StateData, then logs how many rows the statement reported.
        /// </summary>
        public void UpdateAllDevicesNotificationStatusSQL(int status)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        // Utiliser sql:variable pour convertir explicitement la valeur
                        command.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData is not null";

                        // sql:variable brings the @Status parameter into the XQuery expression.
                        // replace value of changes only an existing text node, so a document with
                        // no NotificationStatus element, or with an empty one, keeps its XML
                        // unchanged.
                        command.Parameters.AddWithValue("@Status", status);
                        command.CommandTimeout = 5;

                        int rowsAffected = command.ExecuteNonQuery();
                        // rowsAffected is the count ExecuteNonQuery reports for the UPDATE,
                        // meaning the rows that passed the WHERE filter.
                        AjouteDebugSQL($"UpdateAllDevicesNotificationStatus: {rowsAffected} devices updated to status {status}");
                    }
                }
            }
            catch (Exception oEx)
            {
                AjouteDebugSQL("UpdateAllDevicesNotificationStatus error:" + oEx.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// Sets NotificationStatus to 1 only in rows whose StateData holds a scheduleLevel equal to
        /// level; the status written is the fixed value 1, not a parameter of the method.
        /// </summary>
        public void UpdateNotificationStatusForLevelSQL(int level)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        // Utiliser sql:variable pour convertir explicitement les valeurs
                        command.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                        // Example: level 2 matches a row whose XML holds scheduleLevel 2. A row
                        // with no scheduleLevel element gives NULL from value(), so the comparison
                        // is not true and the row is skipped. A scheduleLevel text that cannot
                        // convert to int makes the whole statement fail, and the error is logged.
                        command.Parameters.AddWithValue("@Status", 1);
                        command.Parameters.AddWithValue("@Level", level);
                        command.CommandTimeout = 5;

                        int rowsAffected = command.ExecuteNonQuery();
                        // The level is logged with the count on success too, so the log shows the
                        // effect of each call.
                        AjouteDebugSQL($"UpdateNotificationStatusForLevel: {rowsAffected} devices updated for level {level}");
                    }
                }
            }
            catch (Exception oEx)
            {
                AjouteDebugSQL($"UpdateNotificationStatusForLevel error for level {level}:" + oEx.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// Sets command as the PendingCommand in the Extra state of each device in roomId whose
        /// DeviceType is not 1 and that has no pending command yet. It reads the matching rows
        /// first, then writes each changed StateData back with its own UPDATE on the same
        /// connection.
        /// </summary>
        public void UpdatePendingCommandForRoomSQL(int roomId, string command)
        {
            SqlConnection conn = null;
            if (ok != 1) return;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // Récupérer tous les devices de la room (exclure type 1)
                    var devicesToUpdate = new List<DeviceState>();

                    // The reader is fully consumed and disposed before any UPDATE runs. Without
                    // MARS a SqlConnection allows only one open reader, and running another
                    // command while it is open throws. This is why matching devices are collected
                    // in devicesToUpdate first.
                    using (var cmd = conn.CreateCommand())
                    {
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
                    AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1
                    AND StateData.value('(/ExtraDeviceState/RoomId)[1]', 'int') = @RoomId";

                        // Rows with no RoomId or DeviceType element yield NULL from value(), fail
                        // the comparisons, and are never selected. A value that will not convert
                        // to int makes the query throw into the catch.
                        cmd.Parameters.AddWithValue("@RoomId", roomId);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Uses the same column mapping and NULL handling as
                                // GetOneDeviceStateFullSQL.
                                var state = new DeviceState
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
                                    state.StateData = reader.GetString(7);
                                }
                                else
                                {
                                    state.Extra = new ExtraDeviceState();
                                }

                                // Seulement ajouter s'il n'y a pas déjà une commande pending
                                if (string.IsNullOrEmpty(state.Extra.PendingCommand))
                                {
                                    // A device that already has a PendingCommand keeps it
                                    // unchanged and is left out of this call's updates.
                                    devicesToUpdate.Add(state);
                                }
                            }
                        }
                    }

                    // Mettre à jour chaque device
                    foreach (var device in devicesToUpdate)
                    {
                        // CommandTime is taken as each device is processed, so devices in one room
                        // can get slightly increasing times.
                        device.Extra.PendingCommand = command;
                        device.Extra.CommandTime = DateTime.UtcNow;
                        // UpdateExtraState runs after the Extra edits and before StateData is read
                        // for the parameter, the same order UpdateDeviceStateSQL uses.
                        device.UpdateExtraState();

                        using (var updateCmd = conn.CreateCommand())
                        {
                            // Only StateData changes; LastUpdateTime, the state columns and
                            // StartTime of the row keep their values.
                            updateCmd.CommandText = @"
                        UPDATE DeviceStates 
                        SET StateData = @StateData 
                        WHERE DeviceId = @DeviceId";

                            updateCmd.Parameters.AddWithValue("@DeviceId", device.DeviceId);
                            updateCmd.Parameters.AddWithValue("@StateData", device.StateData);
                            // Each UPDATE is a separate statement with no surrounding transaction.
                            // If one throws, the catch logs it, later devices are not processed,
                            // and devices already written keep the new command. No CommandTimeout
                            // is set on these commands or on the SELECT, so SqlCommand's default
                            // of 30 seconds applies.
                            updateCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                AjouteDebugSQL("UpdatePendingCommandForRoomSQL error:" + oEx.Message);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
        }

    }
}
