/*
 * Finds, creates, reads and updates device rows in the Computers table, and lists rows of the
 * Companies table, on SQL Server. Each method opens its own connection from myConnectionString and
 * closes and disposes it in a finally block. A device is looked up first by exact name and type,
 * then by a case-insensitive name scan within the company, and only then inserted, after a device
 * count is checked against a limit read from the company key. Two readers copy a whole Computers
 * row into a TVToolsResponseComputersEVW by column position, and another method renames a row and
 * moves it to a company. Exceptions raised inside the database work are caught and returned as
 * text, through errorT or, for the company list, the response's error field.
 */
using System;
using System.Data;
using System.Data.SqlClient;


using System.Net.Mail;
using System.IO.Compression;

using ICSharpCode.SharpZipLib.Zip;

using System.ComponentModel;
using System.Drawing.Imaging;
using System.Collections.Generic;



using System.Xml.Serialization;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Finds a device by name and type, falling back to a case-insensitive name match within
        /// the company, or inserts it when the licence limit allows. Returns the counterID as a
        /// string, which is "0" when nothing was found or inserted. mustSetIP becomes true when a
        /// reported value differs from the stored one. scheduleLevel is replaced by a non-empty
        /// stored S1; an empty stored S1 is set to scheduleLevel.
        /// </summary>
        public string findDeviceSQL(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref string scheduleLevel, int myCompanyID, string ipC, ref bool mustSetIP, ref int level, string vars0, string vars1, string vars2, ref string errorT)
        {
            // findIDV is the value returned as a string. It stays 0 unless a row is found or
            // inserted, so the caller receives "0" when no device is known.
            int findIDV = 0;
            SqlConnection myConnection = null;
            // An empty machineCode is replaced by a fixed label for types 2, 4 and 5, and any
            // other type keeps the empty string. These three labels later exempt the device from
            // the machine-code match check, and the label is the value stored when a new row is
            // inserted.
            if (machineCode == "")
            {
                if (type == 2)
                {
                    machineCode = "Android";
                }
                else if (type == 4)
                {
                    machineCode = "Samsung";
                }
                else if (type == 5)
                {
                    machineCode = "HTML5";
                }
            }

            // Unless ok equals 1, the method returns "0" before touching the database, and errorT
            // is left unchanged.
            if (ok != 1)
            {
                return findIDV.ToString();
            }
            //number of Android & co allowed per account ( could be change in the previous request according the key )
            int myMaxNumberOfDevice = 2;
            // A result of "0" from searchKeySQL means there is no key, and the default limit of 2
            // is kept. Otherwise the key is split by extraitMatru, and only its second field,
            // param2, is used here.
            String keyReceived = searchKeySQL(myCompanyID, ref errorT);
            //search the key in the database
            if (keyReceived != "0")
            {
                String param1 = "", param2 = "", param3 = "", param4 = "", param5 = "", param6 = "", param7 = "";

                //extract myKey into the different parameters
                bool isGood = extraitMatru(keyReceived, ref param1, ref param2, ref param3, ref param4, ref param5, ref param6, ref param7, ref errorT);
                // The limit changes only when the key splits successfully. If parsing param2 fails
                // inside the try, the default of 2 remains.
                if (isGood == true)
                {
                    /*the maximum number of devices is read from the second parameter of the key*/
                    try
                    {
                        myMaxNumberOfDevice = myIntParse(param2);
                    }
                    catch { }
                }
            }
            // Whatever the key gives, the limit is never below 2. For example, a key whose second
            // field parses to 0 or 1 still allows 2 devices.
            if (myMaxNumberOfDevice < 2)
            {
                myMaxNumberOfDevice = 2;
            }


            try
            {
                //prepare the connection with sql
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //prepare the search in the database by PCName (=name in the table)
                    String myRequest = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.type)=" + type + "));";

                    // This is the first lookup, an exact PCName match restricted to the same type.
                    // Only the first matching row is read.
                    SqlCommand com = new SqlCommand(myRequest);
                    com.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                    com.Connection = myConnection;
                    // These hold the columns of the matched row. They start empty, so the
                    // comparisons below still work when a column read fails and leaves its value
                    // unset.
                    string oldDeviceMachineCode = "";
                    string deviceSchedules = "";
                    string deviceIP = "";
                    string deviceInfo = "";
                    SqlDataReader dr = com.ExecuteReader();
                    //if we have the PCName in the table
                    if (dr.Read())
                    {
                        try
                        {
                            // counterID is the row identity used by the S1 UPDATE below and
                            // returned to the caller. machineCode is read so it can be compared
                            // with the reported code.
                            findIDV = myIntParse(dr["counterID"].ToString());
                            oldDeviceMachineCode = dr["machineCode"].ToString();
                            // Each optional column is read in its own try, so a failure on one
                            // column leaves that value empty while the others are still read.
                            try
                            {
                                deviceSchedules = dr["S1"].ToString();
                            }
                            catch { }
                            if (deviceSchedules == null)
                            {
                                deviceSchedules = "";
                            }
                            try
                            {
                                // S4 holds the delimited address string. Its field 4, the external
                                // IP in the numbered list below, is compared with ipC.
                                deviceIP = dr["S4"].ToString();
                            }
                            catch { }
                            if (deviceIP == null)
                            {
                                deviceIP = "";
                            }
                            // Level is read outside an inner try, so a missing column jumps to the
                            // catch below. If Int32.Parse fails, level keeps the value the caller
                            // passed in.
                            string levelS = dr["Level"].ToString();
                            try
                            {

                                level = Int32.Parse(levelS);

                            }
                            catch { }
                            try
                            {
                                // S5 holds the delimited device info. Fields 1 to 3 and 5 to 7 of
                                // the numbered list are compared below with the reported values.
                                deviceInfo = dr["S5"].ToString();
                            }
                            catch { }
                            if (deviceInfo == null)
                            {
                                deviceInfo = "";
                            }



                            // The reader must be closed before the same connection can run the S1
                            // UPDATE below. If an exception skips this step, the catch sets
                            // errorT, and the errorT check then skips the UPDATE.
                            dr.Close();
                            dr.Dispose();
                        }
                        catch (Exception ez)
                        {
                            errorT = "findDeviceCE: error in Parse " + ez.Message;
                        }
                        //check if the machineCode is the same 
                        if (machineCode != "Samsung" &&
                           machineCode != "HTML5" &&
                            machineCode != "Android")
                        {
                            if (machineCode != oldDeviceMachineCode &&
                                oldDeviceMachineCode != "Android" &&
                                oldDeviceMachineCode != "HTML5" &&
                                oldDeviceMachineCode != "Samsung")
                            {
                                errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                            }

                        }
                        // Everything below runs only while errorT is empty. A machine-code
                        // mismatch, a parse error, or text already in errorT on entry therefore
                        // skips the comparisons and the S1 write. findIDV is still returned as the
                        // found id in those cases.
                        if (errorT == null || errorT == "")
                        {

                            //get IP from host device in db  
                            string ipDevice = "";
                            /*
                             * 1        mac
                             * 2        FreeDiskSpace
                             * 3        ipLocal
                             * 4        externalIp
                             * 5        vars0
                             * 6        vars1
                             * 7        vars2
                             */
                            if (deviceIP != "" && deviceIP != null)
                            {
                                // Field 4 of the stored address string is taken by getArgument,
                                // using the numbering in the list above.
                                ipDevice = getArgument(deviceIP, 4);
                                // mustSetIP is only ever set to true here, never reset to false,
                                // so the caller's initial value survives when nothing differs. An
                                // empty reported value never counts as a change.
                                if (ipC != "" && ipDevice != ipC)
                                {
                                    mustSetIP = true;
                                }

                            }
                            else
                            {
                                // When no address string is stored, any non-empty ipC counts as a
                                // change, so the caller is asked to send its addresses.
                                if (ipC != "")
                                {
                                    mustSetIP = true;
                                }
                            }
                            //get mac in db
                            string macTemp = getArgument(deviceInfo, 1);
                            // macTemp is reused for each S5 field in turn: 1 is the mac, 2 the
                            // free space, 3 the local IP, and 5 to 7 are vars0 to vars2. For
                            // example, a stored free space of "10" with freeSpace "12" sets
                            // mustSetIP, while freeSpace "" does not.
                            if (mac != "" && mac != macTemp)
                            {
                                mustSetIP = true;
                            }

                            //get freeSpace in db
                            macTemp = getArgument(deviceInfo, 2);
                            if (freeSpace != "" && freeSpace != macTemp)
                            {
                                mustSetIP = true;
                            }

                            //get ipLocal in db
                            macTemp = getArgument(deviceInfo, 3);
                            if (ipLocal != "" && ipLocal != macTemp)
                            {
                                mustSetIP = true;
                            }

                            //get vars0 in db
                            macTemp = getArgument(deviceInfo, 5);
                            if (vars0 != "" && vars0 != macTemp)
                            {
                                mustSetIP = true;
                            }

                            //get vars1 in db
                            macTemp = getArgument(deviceInfo, 6);
                            if (vars1 != "" && vars1 != macTemp)
                            {
                                mustSetIP = true;
                            }

                            //get vars2 in db
                            macTemp = getArgument(deviceInfo, 7);
                            if (vars2 != "" && vars2 != macTemp)
                            {
                                mustSetIP = true;
                            }


                            //get scheduleLevel in db for return it                            
                            if (deviceSchedules != null && deviceSchedules != "")
                            {
                                // A non-empty stored S1 always wins over the caller's
                                // scheduleLevel and is handed back through the ref parameter.
                                if (deviceSchedules != scheduleLevel)
                                {
                                    scheduleLevel = deviceSchedules;
                                }
                            }
                            else
                            {
                                // When the stored S1 is empty, the caller's scheduleLevel is
                                // written into the row by counterID, so later calls receive it
                                // back through the branch above.
                                String myRequest2 = "UPDATE Computers SET [S1]=@S1";
                                myRequest2 += " WHERE (([counterID])=" + findIDV + ");";
                                com = new SqlCommand(myRequest2);
                                com.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                com.Connection = myConnection;
                                // This UPDATE reuses the open connection, which works only because
                                // the reader was closed before the comparisons.
                                com.ExecuteNonQuery();
                                com.Dispose();

                            }


                        }
                    }
                    else
                    {
                        //not found by its PCName, so:
                        dr.Close();
                        dr.Dispose();
                        // search2 stays true unless the case-insensitive scan below finds the
                        // name. Only when it stays true is the device count checked and an insert
                        // attempted.
                        bool search2 = true;


                        //we pass through the devices of the company to find the same name, ignoring case

                        myRequest = "SELECT * FROM Computers WHERE (Computers.company_ID=" + myCompanyID + ") ORDER BY Computers.PCName;";

                        // This is the second lookup. It reads every row of the company, sorted by
                        // name and of any type, and compares the names in code with
                        // OrdinalIgnoreCase. For example, a stored "Lobby" matches the name
                        // "LOBBY".
                        com = new SqlCommand(myRequest);
                        com.Connection = myConnection;
                        dr = com.ExecuteReader();

                        while (dr.Read())
                        {
                            // Column 1 is read by position as PCName, the same ordinal the row
                            // readers below use. GetString throws on a database null, and the
                            // outer catch then ends the whole call.
                            string theNameInDatabase = dr.GetString(1);
                            if (String.Compare(theNameInDatabase, name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // The first matched row is handled exactly like the exact-name
                                // branch above: the same column reads, the same machine-code rule,
                                // the same change detection and the same S1 rule.
                                search2 = false;

                                try
                                {
                                    findIDV = myIntParse(dr["counterID"].ToString());
                                    oldDeviceMachineCode = dr["machineCode"].ToString();
                                    try
                                    {
                                        deviceSchedules = dr["S1"].ToString();
                                    }
                                    catch { }
                                    if (deviceSchedules == null)
                                    {
                                        deviceSchedules = "";
                                    }
                                    try
                                    {
                                        deviceIP = dr["S4"].ToString();
                                    }
                                    catch { }
                                    if (deviceIP == null)
                                    {
                                        deviceIP = "";
                                    }
                                    string levelS = dr["Level"].ToString();
                                    try
                                    {

                                        level = Int32.Parse(levelS);

                                    }
                                    catch { }
                                    try
                                    {
                                        deviceInfo = dr["S5"].ToString();
                                    }
                                    catch { }
                                    if (deviceInfo == null)
                                    {
                                        deviceInfo = "";
                                    }


                                    // Closing the reader inside the loop lets the S1 UPDATE run on
                                    // this connection. The break after the match keeps the closed
                                    // reader from being read again.
                                    dr.Close();
                                    dr.Dispose();
                                }
                                catch (Exception ez)
                                {
                                    errorT = "findDeviceCE: error in Parse " + ez.Message;
                                }
                                //check if the machineCode is the same 

                                if (machineCode != "Samsung" &&
                                   machineCode != "HTML5" &&
                                   machineCode != "Android")
                                {
                                    if (machineCode != oldDeviceMachineCode &&
                                        oldDeviceMachineCode != "Android" &&
                                        oldDeviceMachineCode != "HTML5" &&
                                        oldDeviceMachineCode != "Samsung")
                                    {
                                        errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                                    }
                                }
                                if (errorT == null || errorT == "")
                                {

                                    //get IP from host device in db
                                    string ipDevice = "";

                                    /*
                                     * 1        mac
                                     * 2        FreeDiskSpace
                                     * 3        ipLocal
                                     * 4        externalIp
                                     * 5        vars0
                                     * 6        vars1
                                     * 7        vars2
                                     */
                                    if (deviceIP != "" && deviceIP != null)
                                    {
                                        ipDevice = getArgument(deviceIP, 4);
                                        if (ipC != "" && ipDevice != ipC)
                                        {
                                            mustSetIP = true;
                                        }
                                    }
                                    else
                                    {
                                        if (ipC != "")
                                        {
                                            mustSetIP = true;
                                        }
                                    }
                                    //get mac in db
                                    string macTemp = getArgument(deviceInfo, 1);
                                    if (mac != "" && mac != macTemp)
                                    {
                                        mustSetIP = true;
                                    }

                                    //get freeSpace in db
                                    macTemp = getArgument(deviceInfo, 2);
                                    if (freeSpace != "" && freeSpace != macTemp)
                                    {
                                        mustSetIP = true;
                                    }

                                    //get ipLocal in db
                                    macTemp = getArgument(deviceInfo, 3);
                                    if (ipLocal != "" && ipLocal != macTemp)
                                    {
                                        mustSetIP = true;
                                    }

                                    //get vars0 in db
                                    macTemp = getArgument(deviceInfo, 5);
                                    if (vars0 != "" && vars0 != macTemp)
                                    {
                                        mustSetIP = true;
                                    }

                                    //get vars1 in db
                                    macTemp = getArgument(deviceInfo, 6);
                                    if (vars1 != "" && vars1 != macTemp)
                                    {
                                        mustSetIP = true;
                                    }

                                    //get vars2 in db
                                    macTemp = getArgument(deviceInfo, 7);
                                    if (vars2 != "" && vars2 != macTemp)
                                    {
                                        mustSetIP = true;
                                    }




                                    //is the schedule in db the same?
                                    if (deviceSchedules != null && deviceSchedules != "")
                                    {
                                        if (deviceSchedules != scheduleLevel)
                                        {
                                            scheduleLevel = deviceSchedules;
                                        }
                                    }
                                    else
                                    {
                                        String myRequest2 = "UPDATE Computers SET [S1]=@S1";
                                        myRequest2 += " WHERE (([counterID])=" + findIDV + ");";
                                        com = new SqlCommand(myRequest2);
                                        com.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                        com.Connection = myConnection;
                                        com.ExecuteNonQuery();
                                        com.Dispose();
                                    }
                                }
                                break;
                            }
                        }

                        // This block is reached only when no row of the company matched. The
                        // reader from the scan is still open and is closed before the count runs.
                        if (search2)
                        {
                            dr.Close();
                            dr.Dispose();

                            //finally we can add normally
                            int count2 = 0;
                            // The count covers rows of types 2, 4 and 5 across the whole table,
                            // not only this company's rows, and it is checked for every insert,
                            // whatever the new device's type.
                            myRequest = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                            try
                            {
                                com = new SqlCommand(myRequest);
                                com.Connection = myConnection;
                                count2 = Convert.ToInt32(com.ExecuteScalar());
                                com.Dispose();
                            }
                            catch (Exception e1)
                            {
                                // If counting fails, count2 stays 0, so the insert below still
                                // goes ahead, with this error text already in errorT.
                                errorT = " findDeviceCE error getting number of device in Computers " + e1.Message;
                            }


                            // For example, with count2 = 3 and a limit of 3 the insert is refused,
                            // while count2 = 2 allows it. On refusal, findIDV stays 0 and the
                            // caller receives "0".
                            if (count2 >= myMaxNumberOfDevice)
                            {
                                errorT = " findDeviceCE error inserting Device: too many android devices! (" + count2 + "/" + myMaxNumberOfDevice + ")";
                            }
                            else
                            {
                                // A new row stores no addresses yet, so the caller is always asked
                                // to send them.
                                mustSetIP = true;
                                // Only the name, machine code, S1, type and company are set here.
                                // S4, S5 and the other columns are not written by this insert.
                                myRequest = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) "
                                + "VALUES (@PCName,@machineCode,@S1,'" + type + "','" + myCompanyID + "');";

                                com = new SqlCommand(myRequest);

                                com.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                                com.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                                com.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;


                                try
                                {
                                    com.Connection = myConnection;
                                    com.ExecuteNonQuery();



                                    // @@Identity, run on the same open connection right after the
                                    // insert, gives the last identity value generated in this
                                    // session, and that value becomes the returned counterID.
                                    String cmdText2 = "Select @@Identity";
                                    com.CommandText = cmdText2;
                                    findIDV = Convert.ToInt32(com.ExecuteScalar());
                                    com.Dispose();
                                }
                                catch (Exception e2)
                                {


                                    // Any failure in the insert or the identity read is reported
                                    // with this text. findIDV then stays 0, unless the identity
                                    // read had already completed.
                                    errorT = " findDeviceCE error inserting Device: must be already inserted with a different company or different machine code error=" + e2.Message;

                                }
                            }
                        }

                    }


                }
            }
            catch (Exception e)
            {
                // Failures outside the inner handlers, such as opening the connection or running a
                // lookup query, end up here. findIDV keeps whatever value it had reached.
                errorT = "findDeviceCE " + e.Message;
            }
            finally
            {
                // The connection is closed if still open, then disposed, on every path that
                // reached the try.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return findIDV.ToString();
        }


        /// <summary>
        /// Reads the Computers row whose counterID is id and whose machineCode matches, copies its
        /// columns into a new object through t, and returns the PCName. The return is "" when ok is
        /// not 1, when no row matches, or when PCName is null. On failure, errorT gets the
        /// exception message.
        /// </summary>
        public string findPlayerPCSQL(int id, string machineCode, ref QuaviZo.sources.TVToolsResponseComputersEVW t, ref string errorT)
        {


            string playerDeviceName = "";




            SqlConnection myConnection = null;
            if (ok != 1)
            {
                return playerDeviceName;
            }

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myRequest = "SELECT * FROM Computers WHERE (((Computers.counterID)=" + id + ") AND ((Computers.machineCode)=@machineCode));";

                    SqlCommand com9 = new SqlCommand(myRequest);
                    // A null machineCode is sent as DBNull rather than leaving the parameter
                    // without a value.
                    com9.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = (object)machineCode ?? DBNull.Value;
                    com9.Connection = myConnection;
                    // CloseConnection makes closing the reader also close the connection. The
                    // finally block still disposes the connection.
                    SqlDataReader dr = com9.ExecuteReader(CommandBehavior.CloseConnection);

                    if (dr.Read())
                    {
                        // t is replaced only when a row is found. Otherwise the object the caller
                        // passed in is left as it was.
                        t = new QuaviZo.sources.TVToolsResponseComputersEVW();

                        // Columns are read by ordinal, so this mapping depends on the column order
                        // of Computers: 0 is counterID, 1 PCName, 2 machineCode, 3 type, 4
                        // company_ID, 10 to 15 S1 to S6, and 16 level. A null column leaves that
                        // property untouched on the new object.
                        if (!dr.IsDBNull(0))
                        {
                            t.counterID = dr.GetInt32(0);
                        }

                        if (!dr.IsDBNull(1))
                        {
                            t.PCName = dr.GetString(1);

                            // The return value comes only from column 1, so a matched row with a
                            // null PCName still returns "".
                            playerDeviceName = t.PCName;
                        }
                        if (!dr.IsDBNull(2))
                        {
                            t.machineCode = dr.GetString(2);
                        }
                        if (!dr.IsDBNull(3))
                        {
                            t.type = dr.GetInt32(3);
                        }
                        if (!dr.IsDBNull(4))
                        {
                            t.company_ID = dr.GetInt32(4);
                        }
                        if (!dr.IsDBNull(5))
                        {
                            t.Description = dr.GetString(5);
                        }
                        if (!dr.IsDBNull(6))
                        {
                            t.MaintenanceType = dr.GetInt32(6);
                        }
                        if (!dr.IsDBNull(7))
                        {
                            t.MaintenanceLogin = dr.GetString(7);
                        }
                        if (!dr.IsDBNull(8))
                        {
                            t.MaintenancePassword = dr.GetString(8);
                        }
                        if (!dr.IsDBNull(9))
                        {
                            t.MaintenanceName = dr.GetString(9);
                        }
                        if (!dr.IsDBNull(10))
                        {
                            t.S1 = dr.GetString(10);
                        }
                        if (!dr.IsDBNull(11))
                        {
                            t.S2 = dr.GetString(11);
                        }
                        if (!dr.IsDBNull(12))
                        {
                            t.S3 = dr.GetString(12);
                        }
                        if (!dr.IsDBNull(13))
                        {
                            t.S4 = dr.GetString(13);
                        }
                        if (!dr.IsDBNull(14))
                        {
                            t.S5 = dr.GetString(14);
                        }
                        if (!dr.IsDBNull(15))
                        {
                            t.S6 = dr.GetString(15);
                        }
                        if (!dr.IsDBNull(16))
                        {
                            t.level = dr.GetInt32(16);
                        }
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database for id=" + id + " machineCode=" + machineCode;
                    }

                    // Because of CloseConnection, closing the reader here also closes the
                    // connection.
                    dr.Close();
                    dr.Dispose();

                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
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
            return playerDeviceName;
        }


        /// <summary>
        /// Copies the Computers row with counterID equal to id into a new
        /// TVToolsResponseComputersEVW, using the same column ordinals as findPlayerPCSQL. It
        /// matches by id alone and has no ok check. It returns null and sets errorT when no row
        /// exists. If an exception occurs after the object is created, that object is returned as
        /// far as it was filled, with the message in errorT.
        /// </summary>
        public QuaviZo.sources.TVToolsResponseComputersEVW getDeviceSQL(int id, ref string errorT)
        {
            QuaviZo.sources.TVToolsResponseComputersEVW rp = null;



            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myRequest = "SELECT * FROM Computers WHERE (Computers.counterID=" + id + ");";

                    SqlCommand com = new SqlCommand(myRequest);
                    com.Connection = myConnection;
                    // CloseConnection ties the connection's lifetime to the reader, which is
                    // closed after the copy.
                    SqlDataReader dr4 = com.ExecuteReader(CommandBehavior.CloseConnection);

                    if (dr4.Read())
                    {

                        rp = new QuaviZo.sources.TVToolsResponseComputersEVW();
                        // The ordinal mapping runs from 0 for counterID through 16 for level. A
                        // database null skips that property.
                        if (!dr4.IsDBNull(0))
                        {
                            rp.counterID = dr4.GetInt32(0);
                        }
                        if (!dr4.IsDBNull(1))
                        {
                            rp.PCName = dr4.GetString(1);
                        }
                        if (!dr4.IsDBNull(2))
                        {
                            rp.machineCode = dr4.GetString(2);
                        }
                        if (!dr4.IsDBNull(3))
                        {
                            rp.type = dr4.GetInt32(3);
                        }
                        if (!dr4.IsDBNull(4))
                        {
                            rp.company_ID = dr4.GetInt32(4);
                        }
                        if (!dr4.IsDBNull(5))
                        {
                            rp.Description = dr4.GetString(5);
                        }
                        if (!dr4.IsDBNull(6))
                        {
                            rp.MaintenanceType = dr4.GetInt32(6);
                        }
                        if (!dr4.IsDBNull(7))
                        {
                            rp.MaintenanceLogin = dr4.GetString(7);
                        }
                        if (!dr4.IsDBNull(8))
                        {
                            rp.MaintenancePassword = dr4.GetString(8);
                        }
                        if (!dr4.IsDBNull(9))
                        {
                            rp.MaintenanceName = dr4.GetString(9);
                        }
                        if (!dr4.IsDBNull(10))
                        {
                            rp.S1 = dr4.GetString(10);
                        }
                        if (!dr4.IsDBNull(11))
                        {
                            rp.S2 = dr4.GetString(11);
                        }
                        if (!dr4.IsDBNull(12))
                        {
                            rp.S3 = dr4.GetString(12);
                        }
                        if (!dr4.IsDBNull(13))
                        {
                            rp.S4 = dr4.GetString(13);
                        }
                        if (!dr4.IsDBNull(14))
                        {
                            rp.S5 = dr4.GetString(14);
                        }
                        if (!dr4.IsDBNull(15))
                        {
                            rp.S6 = dr4.GetString(15);
                        }
                        if (!dr4.IsDBNull(16))
                        {
                            rp.level = dr4.GetInt32(16);
                        }
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database for id=" + id;
                    }

                    dr4.Close();
                    dr4.Dispose();

                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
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
            return rp;
        }

        /// <summary>
        /// Renames row id to the part of nameComplet before the first '¤' and assigns the row to
        /// myCompanyID. These are two separate UPDATE statements on one connection. The method
        /// always returns "", so failure is reported only through errorT.
        /// </summary>
        public string updatePlayerPCSQL(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {


            string playerDeviceName = "";

            SqlConnection myConnection = null;
            if (ok != 1)
            {
                return playerDeviceName;
            }
            string name;
            // For example, "Hall¤extra" becomes "Hall". A name with no '¤' is used whole, and a
            // leading '¤' gives an empty name.
            int findFirstPart = nameComplet.IndexOf('¤');
            if (findFirstPart != -1)
            {
                name = nameComplet.Substring(0, findFirstPart);
            }
            else
            {
                name = nameComplet;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The two updates do not share a transaction, so a failure in the second
                    // leaves the rename in place, with errorT set.
                    String myRequest = "UPDATE Computers SET PCName=@PCName WHERE ((Computers.counterID)=" + id + ");";

                    SqlCommand com = new SqlCommand(myRequest);
                    com.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                    com.Connection = myConnection;
                    // The affected row count is not checked, so an id with no row changes nothing
                    // and sets no error.
                    com.ExecuteNonQuery();
                    com.Dispose();

                    // The company id is written as a quoted literal, and SQL Server converts it to
                    // the column's type.
                    myRequest = "UPDATE Computers SET company_ID='" + myCompanyID + "' WHERE ((Computers.counterID)=" + id + ");";

                    com = new SqlCommand(myRequest);
                    com.Connection = myConnection;
                    com.ExecuteNonQuery();
                    com.Dispose();

                }


            }
            catch (Exception e)
            {
                errorT = e.Message;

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
            return playerDeviceName;
        }

        /// <summary>
        /// Loads every company, sorted by name, into three parallel lists of id, master id and
        /// name, then looks for companyID. If that company's master id is 0, the response receives
        /// all three lists. Any other matching company is passed, with its index and the lists, to
        /// getCompaniesList1. Errors go to the response's error field, and errorT is not written.
        /// </summary>
        public QuaviZo.sources.TVToolsResponseGetCompaniesEVW getCompaniesListEVWSQL(int companyID, ref string errorT)
        {
            SqlConnection myConnection = null;
            // The response object exists before any work, so it is returned on every path,
            // carrying error text when something failed.
            QuaviZo.sources.TVToolsResponseGetCompaniesEVW rgc = new QuaviZo.sources.TVToolsResponseGetCompaniesEVW();
            // c, m and n stay index-aligned: entry i of each list comes from the same Companies
            // row.
            List<int> c = new List<int>();
            List<int> m = new List<int>();
            List<string> n = new List<string>();

            if (ok != 1)
            {
                rgc.error = "error";
                return rgc;
            }

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myRequest = "SELECT * FROM Companies ORDER BY Companies.Name;";

                    SqlCommand com = new SqlCommand(myRequest);
                    com.Connection = myConnection;
                    SqlDataReader dr;
                    dr = com.ExecuteReader(CommandBehavior.CloseConnection);

                    while (dr.Read())
                    {
                        c.Add(myIntParse(dr["companyID"].ToString()));
                        // master_companyID is parsed with myIntParse. A parsed value of 0 is what
                        // grants the full list in the loop below.
                        m.Add(myIntParse(dr["master_companyID"].ToString()));
                        n.Add(dr["Name"].ToString());
                    }

                    dr.Close();
                    dr.Dispose();
                    int i;
                    // i is declared outside the loop so the check after it can tell whether a
                    // break was reached.
                    for (i = 0; i < c.Count; i++)
                    {
                        if (c[i] == companyID)
                        {
                            if (m[i] == 0)
                            {
                                // The response points at these same list objects rather than
                                // copies, so every company read, in name order, is returned.
                                rgc.id = c;
                                rgc.master = m;
                                rgc.name = n;
                                break;

                            }
                            else
                            {
                                // getCompaniesList1 receives the response lists by ref, together
                                // with the index of the requested company and the three full
                                // lists.
                                getCompaniesList1(ref rgc.id, ref rgc.master, ref rgc.name, i, c, m, n);
                                break;
                            }
                        }
                    }
                    // i reaches c.Count only when no id matched, for example an unknown companyID
                    // or an empty Companies table. The response lists are then left as the new
                    // response object holds them.
                    if (i >= c.Count)
                    {
                        rgc.error = "cannot find master company";
                    }

                }
            }
            catch (Exception e)
            {
                // If the connection, the query or a row read fails, the exception message replaces
                // any earlier error text.
                rgc.error = e.Message;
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

            return rgc;
        }



    }
}
