/*
 * Wraps SQL Server access to the Companies, Computers and Customers tables behind public methods.
 * Each method opens its own connection from myConnectionString, runs one or more commands and
 * closes that connection in a finally block, so no connection survives between calls and the
 * methods can be called in any order. Every method first checks the shared ok field and returns
 * its default result without touching the database unless it equals 1. Failures inside the try
 * blocks are reported by copying the exception message into the caller's errorT rather than by
 * throwing. sendCommandDatabaseSQL decodes a '!'-separated text message into one of eight numbered
 * operations; the other methods read Computers rows into TVToolsResponseComputersEVW objects or a
 * '!'-joined string, or write chosen columns of one Computers row found by counterID.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;

using System.Data;
using System.Data.SqlClient;


using System.Data.Common;


namespace everyWhereDatabase
    {
    public partial class TVToolsEveryWhereDatabase
    {

    /// <summary>
    /// Runs one numbered operation encoded as "command!arguments" and returns its reply text: "ok",
    /// "ok:&lt;id&gt;", "ok myQuery:..." or "com:N!...". It returns an empty string when ok is not
    /// 1, when the command number is unknown, when the message is malformed, or when the operation
    /// throws. errorT is only ever assigned in the catch blocks and is never cleared on success, so
    /// a caller that reuses the variable must reset it before the call.
    /// </summary>
    public string sendCommandDatabaseSQL(string mes, ref string errorT)
    {
        string strR = "";
        string strTemp;
        int commande;
        SqlConnection myConnection = null;
        // Returns "" before any connection is created and without setting errorT, so the caller
        // cannot tell this case from an unknown command.
        if (ok != 1) { return strR; }
        try
        {
            myConnection = new SqlConnection(myConnectionString);

            if (myConnection != null)
            {

                // Open the connection and read data into the DataReader.
                myConnection.Open();

                // The separator must sit at index 1 or later. For "3!42", id is 1, the command
                // text is "3" and mes becomes "42". A message with no '!' or one that starts with
                // '!' skips the switch entirely: the connection is still opened and closed, but
                // nothing runs and the result stays empty.
                int id = mes.IndexOf('!');
                if (id != -1 && id != 0)
                {
                    strTemp = mes.Substring(0, id);
                    mes = mes.Substring(id + 1);
                    // The parsed number selects the case below, and any value without a case falls
                    // through to default. From here on mes holds only the arguments.
                    commande = myIntParse(strTemp);
                    switch (commande)
                    {
                        case 1://insertCompany : '1!parentCompanyID!nameCompany!password'
                            try
                            {
                                // Tracing "1!5!North!pw": after the command is removed, mes is
                                // "5!North!pw", so parentCompanyID is 5, name is "North" and
                                // password is "pw". The password is everything after the second
                                // '!', so it may itself contain '!'. If that second '!' is
                                // missing, IndexOf gives -1 and Substring(0, -1) throws
                                // ArgumentOutOfRangeException, which the catch below turns into
                                // errorT with an empty result.
                                id = mes.IndexOf('!');
                                strTemp = mes.Substring(0, id);
                                mes = mes.Substring(id + 1);
                                int parentCompanyID = myIntParse(strTemp);
                                id = mes.IndexOf('!');
                                string name = mes.Substring(0, id);
                                string password = mes.Substring(id + 1);

                                // Name and password are bound as 50-character NVarChar parameters,
                                // while the parent id is written into the SQL as a quoted literal
                                // of the already parsed integer.
                                string sql = "INSERT INTO Companies([Name], [password],[master_companyID]) " +
                                "VALUES (@Name,@password,'"+ parentCompanyID.ToString()+ "');";
                                SqlCommand cmdInsert = new SqlCommand(sql);
                                cmdInsert.Connection = myConnection;

                                cmdInsert.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                                cmdInsert.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = password;

                                cmdInsert.Connection = myConnection;
                                cmdInsert.ExecuteNonQuery();
                                // Retrieve identity value.
                                const string getIDStmt = "Select @@Identity";
                                // The same command object, still carrying both parameters, is
                                // reused on the same open connection for the identity query.
                                // @@Identity returns the last identity value generated on the
                                // current connection, so both executions must share myConnection.
                                cmdInsert.CommandText = getIDStmt;
                                int keyValue = Convert.ToInt32(cmdInsert.ExecuteScalar());

                                cmdInsert.Dispose();
                                // For example, a new company row with identity 17 produces the
                                // reply "ok:17".
                                strR = "ok:" + keyValue.ToString();
                            }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;

                        case 2://modifyCompany : '2!companyID!nameCompany!password'
                            try
                            {
                                // Parsing matches the insert case: "2!9!North!pw" renames company
                                // 9 to "North" and sets its password to "pw". A missing second '!'
                                // throws in the same way and is reported through errorT.
                                id = mes.IndexOf('!');
                                strTemp = mes.Substring(0, id);
                                mes = mes.Substring(id + 1);
                                int companyID = myIntParse(strTemp);
                                id = mes.IndexOf('!');
                                string name = mes.Substring(0, id);
                                string password = mes.Substring(id + 1);

                                string sql = "UPDATE Companies SET Companies.[Name]=@Name" +
                                ", Companies.[password]=@password" +
                                " WHERE ((Companies.companyID)=" + companyID.ToString() + ");";
                                // strR holds the SQL text before execution. If ExecuteNonQuery
                                // throws, the assignment below is skipped, so the caller receives
                                // this SQL text as the result together with errorT rather than an
                                // empty string.
                                strR = sql;
                                SqlCommand cmdInsert = new SqlCommand(sql);
                                cmdInsert.Connection = myConnection;
                                cmdInsert.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;
                                cmdInsert.Parameters.Add("@password", SqlDbType.NVarChar).Value = password;
                                cmdInsert.ExecuteNonQuery();
                                cmdInsert.Dispose();
                                // On success the reply echoes the executed SQL, the new name and
                                // the new password.
                                strR = "ok myQuery:" + sql + " name:" + name + " password:" + password;
                            }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;

                        case 3://delete organisation: "3!organisationID"
                            try
                            {
                                // The whole remainder is parsed as one id, so "3!42" deletes the
                                // Companies row whose companyID is 42. The affected row count is
                                // not read, so "ok" is returned even when no row matched.
                                int organisationID = myIntParse(mes);

                                string sql = "DELETE FROM Companies WHERE ((Companies.companyID)=" +
                                organisationID.ToString() + ");";
                                SqlCommand cmdInsert = new SqlCommand(sql);
                                cmdInsert.Connection = myConnection;
                                cmdInsert.ExecuteNonQuery();
                                cmdInsert.Dispose();

                                strR = "ok";
                            }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;

                        case 4://delete Computers: "4!counterID" or "4!counterID1,counterID2,counterID3"
                            try
                            {
                            // A comma anywhere in the arguments selects the list form; without
                            // one, the single-id branch below runs.
                            int ind = mes.IndexOf(',');
                            if (ind != -1)
                                {
                                // Tracing "12,13,14": the loop takes "12" and leaves "13,14", then
                                // takes "13" and leaves "14", then finds no comma, takes "14" and
                                // sets mes to null, which ends the loop. A trailing comma, as in
                                // "12,13,", ends the loop when mes becomes "". Each id runs its
                                // own DELETE, so if one throws, the earlier deletions stay done
                                // and the result stays "" with errorT set.
                                while (mes != null && mes != "")
                                    {
                                    ind = mes.IndexOf(',');
                                    string sSubstring;
                                    if (ind == -1)
                                        {
                                        sSubstring = mes;
                                        mes = null;
                                    }
                                    else
                                    {
                                        sSubstring = mes.Substring(0, ind);
                                        mes = mes.Substring(ind + 1);
                                    }
                                    int counterID = myIntParse(sSubstring);

                                    string sql = "DELETE FROM Computers WHERE ((Computers.counterID)=" +
                                    counterID.ToString() + ");";
                                    SqlCommand cmdInsert = new SqlCommand(sql);
                                    cmdInsert.Connection = myConnection;
                                    cmdInsert.ExecuteNonQuery();
                                    cmdInsert.Dispose();
                                }//end while
                            }
                                else//one counter only
                                {
                                // Only one id was given, so a single DELETE runs on the whole
                                // remainder.
                                int counterID = myIntParse(mes);
                                string sql = "DELETE FROM Computers WHERE ((Computers.counterID)=" +
                                counterID.ToString() + ");";
                                SqlCommand cmdInsert = new SqlCommand(sql);
                                cmdInsert.Connection = myConnection;
                                cmdInsert.ExecuteNonQuery();
                                cmdInsert.Dispose();
                            }
                            // "ok" is reached only after every DELETE in the chosen branch has
                            // executed without an exception.
                            strR = "ok";
                            }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;

                        case 5://prog verif: "5!parentID"
                            try
                            {
                                // Looks up one company by id; "5!8" asks for company 8.
                                int parentID = myIntParse(mes);

                                string sql = "SELECT * FROM Companies WHERE (Companies.companyID)=" +
                                parentID.ToString() + ";";
                                SqlCommand cmdSelect = new SqlCommand(sql);
                                // The reader is opened with CommandBehavior.CloseConnection, so
                                // closing it also closes myConnection. The outer finally then
                                // finds the connection not Open and only disposes it.
                                cmdSelect.Connection = myConnection;

                                // Execute the select command and retrieve a data reader.
                                SqlDataReader myReader = cmdSelect.ExecuteReader(CommandBehavior.CloseConnection);

                                // Read the results.
                                if (myReader.Read())
                                    {
                                    // The reply carries the company's password column as text
                                    // after the "com:5!" prefix, for example "com:5!pw". When
                                    // several rows match, only the first is used.
                                    strR = "com:5!" + myReader["password"].ToString();
                                }
                                else
                                {
                                    // When no row matches, the reply keeps the "com:5!" prefix and
                                    // embeds an error note with the SQL text, so callers must
                                    // inspect the text after the prefix.
                                    strR = "com:5!error:id not found in database (" + sql + ")";
                                }
                                // Close the reader.
                                myReader.Close();
                                myReader.Dispose();
                        }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;

                        case 6://delete Orphans Computers: "6!"
                            try
                            {
                                // Deletes every Computers row whose company_ID equals 0. Any text
                                // after "6!" is ignored.
                                int companyNullID = 0;
                                string sql = "DELETE FROM Computers WHERE ((Computers.company_ID)=" + companyNullID.ToString() + ");";
                                SqlCommand cmdInsert = new SqlCommand(sql);
                                cmdInsert.Connection = myConnection;
                                cmdInsert.ExecuteNonQuery();
                                cmdInsert.Dispose();
                                strR = "ok";
                            }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;

                        case 7://delete customers: "7!customerID"
                            try
                            {
                                // Same list-or-single parsing as case 4, applied to
                                // Customers.compteur, so "7!3,4" deletes customers 3 and 4 even
                                // though the case label shows only the single form. Partial
                                // deletion on failure behaves as in case 4.
                                int ind = mes.IndexOf(',');
                                if (ind != -1)
                                {
                                    while (mes != null && mes != "")
                                    {
                                        ind = mes.IndexOf(',');
                                        string sSubstring;
                                        if (ind == -1)
                                        {
                                            sSubstring = mes;
                                            mes = null;
                                        }
                                        else
                                        {
                                            sSubstring = mes.Substring(0, ind);
                                            mes = mes.Substring(ind + 1);
                                        }
                                        int customerID = myIntParse(sSubstring);

                                        string sql = "DELETE FROM Customers WHERE ((Customers.compteur)=" +
                                        customerID.ToString() + ");";
                                        SqlCommand cmdInsert = new SqlCommand(sql);
                                        cmdInsert.Connection = myConnection;
                                        cmdInsert.ExecuteNonQuery();
                                        cmdInsert.Dispose();
                                    }//end while
                                }
                                else//one counter only
                                {
                                    int customerID = myIntParse(mes);
                                    string sql = "DELETE FROM Customers WHERE ((Customers.compteur)=" +
                                    customerID.ToString() + ");";
                                    SqlCommand cmdInsert = new SqlCommand(sql);
                                    cmdInsert.Connection = myConnection;
                                    cmdInsert.ExecuteNonQuery();
                                    cmdInsert.Dispose();
                                }
                                strR = "ok";
                            }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;


                        case 8://test computer with it's name
                            try
                            {
                                // The whole remainder after "8!" is the computer name, bound as a
                                // parameter, so the name may contain '!' or ','. The reply is
                                // "com:8!found" when at least one row matches and "com:8!not
                                // found" otherwise.
                                string sqlSelect = "SELECT * FROM Computers WHERE (Computers.PCName)=@PCName;";
                                SqlCommand cmdSelect = new SqlCommand(sqlSelect);
                                cmdSelect.Connection = myConnection;
                                cmdSelect.Parameters.Add("@PCName", SqlDbType.NVarChar).Value = mes;
                                // CloseConnection again ties the connection's lifetime to the
                                // reader, so closing the reader below closes the connection before
                                // the finally block runs.
                                SqlDataReader myReader = cmdSelect.ExecuteReader(CommandBehavior.CloseConnection);
                                // Read the results.
                                if (myReader.Read())
                                {
                                // existing computer
                                strR = "com:8!found";
                            }
                            else
                            {
                                // new computer
                                strR = "com:8!not found";
                            }
                            // Close the reader.
                            myReader.Close();
                            }
                            catch (Exception e)
                            {
                                errorT = e.Message;
                            }
                            break;

                        // An unknown command leaves strR empty and errorT untouched.
                        default:
                            break;
                    }
                }
            }
        }//end TRY

        catch (Exception e)
        {
            // Catches failures outside the per-case handlers, such as a connection that cannot be
            // opened. Exceptions inside a case are already caught there, so errorT is set by
            // exactly one handler.
            errorT = e.Message;
        }
        finally
        {
            // The connection is closed only while still Open, because cases 5 and 8 may already
            // have closed it through their readers. It is disposed in every case.
            if (myConnection != null)
            {
                if (myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
                myConnection.Dispose();
            }
        }
        // The result is whatever the chosen case last assigned, or "" if none did.
        return strR;
    }//end send SQL command database

        /// <summary>
        /// Returns one TVToolsResponseComputersEVW per Computers row belonging to any of the given
        /// companies. Rows come in the order of companyIDs, and each company's block is sorted by
        /// PCName. An empty array gives an empty list, and a repeated id repeats that company's
        /// rows. When ok is not 1 the list is empty and errorT is untouched.
        /// </summary>
        public List<QuaviZo.sources.TVToolsResponseComputersEVW> getPlayerPCList1SQL(int[] companyIDs, ref string errorT)
        {
            List<QuaviZo.sources.TVToolsResponseComputersEVW> computerResponses =
            new List<QuaviZo.sources.TVToolsResponseComputersEVW>();

            SqlConnection myConnection = null;
            if (ok != 1) { return computerResponses; }
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {

                // Open the connection and read data into the DataReader.
                myConnection.Open();

                    // A single connection serves every company query. Each reader is closed at the
                    // end of its iteration before the next ExecuteReader, because a SqlConnection
                    // allows only one open data reader at a time unless multiple active result
                    // sets are enabled.
                    foreach (int companyID in companyIDs)
                    {

                    string sql = "SELECT * FROM Computers WHERE (Computers.company_ID=" +
                        companyID.ToString() + ") ORDER BY Computers.PCName;";
                    SqlCommand cmdSelect = new SqlCommand(sql);
                    cmdSelect.Connection = myConnection;

                    // Execute the select command and retrieve a data reader.
                    SqlDataReader myReader = cmdSelect.ExecuteReader();

                    // Read the results.
                    while (myReader.Read())
                    {
                        QuaviZo.sources.TVToolsResponseComputersEVW computerResponse =
                        new QuaviZo.sources.TVToolsResponseComputersEVW();

                        // Because the query uses SELECT *, columns are read by position: 0
                        // counterID, 1 PCName, 2 machineCode, 3 type, 4 company_ID, 5 Description,
                        // 6 MaintenanceType, 7 to 9 the maintenance login, password and name, 10
                        // to 15 S1 to S6, and 16 level. The table's column order must match this
                        // mapping. A NULL column leaves the field at its default, and a column of
                        // another type makes GetInt32 or GetString throw InvalidCastException,
                        // which the catch below reports.
                        if (!myReader.IsDBNull(0))
                        {
                            computerResponse.counterID = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            computerResponse.PCName = myReader.GetString(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            computerResponse.machineCode = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            computerResponse.type = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            computerResponse.company_ID = myReader.GetInt32(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            computerResponse.Description = myReader.GetString(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            computerResponse.MaintenanceType = myReader.GetInt32(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            computerResponse.MaintenanceLogin = myReader.GetString(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            computerResponse.MaintenancePassword = myReader.GetString(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            computerResponse.MaintenanceName = myReader.GetString(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            computerResponse.S1 = myReader.GetString(10);
                        }
                        if (!myReader.IsDBNull(11))
                        {
                            computerResponse.S2 = myReader.GetString(11);
                        }
                        if (!myReader.IsDBNull(12))
                        {
                            computerResponse.S3 = myReader.GetString(12);
                        }
                        if (!myReader.IsDBNull(13))
                        {
                            computerResponse.S4 = myReader.GetString(13);
                        }
                        if (!myReader.IsDBNull(14))
                        {
                            computerResponse.S5 = myReader.GetString(14);
                        }
                        if (!myReader.IsDBNull(15))
                        {
                            computerResponse.S6 = myReader.GetString(15);
                        }
                        if (!myReader.IsDBNull(16))
                        {
                            computerResponse.level = myReader.GetInt32(16);
                        }
                        // Each row becomes its own object, added in reader order.
                        computerResponses.Add(computerResponse);
                    }
                    // Close the reader.
                    myReader.Close();
                    myReader.Dispose();

                }//end foreach companyids
                }
        }//end try
        
        catch (Exception e)
        {
            // On failure the list keeps every row read before the error and is still returned, so
            // callers should check errorT as well as the count. The message is also passed to
            // AjouteDebugSQL.
            errorT = e.Message;
            AjouteDebugSQL("getPlayerPCList1SQL  errorT="+ errorT);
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
        return computerResponses;
    }//end method getPlayerPCList1SQL


    /// <summary>
    /// Loads the Computers row whose counterID equals ID. The result is null when ok is not 1, when
    /// no row matches, or when the query fails before the first row is read, so callers must test
    /// for null.
    /// </summary>
    public QuaviZo.sources.TVToolsResponseComputersEVW  getPlayerPCSQL(int ID, ref string errorT)
    {
        QuaviZo.sources.TVToolsResponseComputersEVW  computerResponse =null;

        SqlConnection myConnection = null;
        if (ok != 1) { return computerResponse; }
        try
        {
            myConnection = new SqlConnection(myConnectionString);

            if (myConnection != null)
            {

                // Open the connection and read data into the DataReader.
                myConnection.Open();

                string sql = "SELECT * FROM Computers WHERE (Computers.counterID=" +
                ID.ToString() + ") ;";
                SqlCommand cmdSelect = new SqlCommand(sql);
                cmdSelect.Connection = myConnection;

                // Execute the select command and retrieve a data reader.
                SqlDataReader myReader = cmdSelect.ExecuteReader();

                // Read the results.
                while (myReader.Read())
                {
                    // A new object is created per row, so if several rows shared the same
                    // counterID the last one read would be returned. The column positions follow
                    // the same mapping as getPlayerPCList1SQL.
                    computerResponse = new QuaviZo.sources.TVToolsResponseComputersEVW();

                    if (!myReader.IsDBNull(0))
                    {
                        computerResponse.counterID = myReader.GetInt32(0);
                    }
                    if (!myReader.IsDBNull(1))
                    {
                        computerResponse.PCName = myReader.GetString(1);
                    }
                    if (!myReader.IsDBNull(2))
                    {
                        computerResponse.machineCode = myReader.GetString(2);
                    }
                    if (!myReader.IsDBNull(3))
                    {
                        computerResponse.type = myReader.GetInt32(3);
                    }
                    if (!myReader.IsDBNull(4))
                    {
                        computerResponse.company_ID = myReader.GetInt32(4);
                    }
                    if (!myReader.IsDBNull(5))
                    {
                        computerResponse.Description = myReader.GetString(5);
                    }
                    if (!myReader.IsDBNull(6))
                    {
                        computerResponse.MaintenanceType = myReader.GetInt32(6);
                    }
                    if (!myReader.IsDBNull(7))
                    {
                        computerResponse.MaintenanceLogin = myReader.GetString(7);
                    }
                    if (!myReader.IsDBNull(8))
                    {
                        computerResponse.MaintenancePassword = myReader.GetString(8);
                    }
                    if (!myReader.IsDBNull(9))
                    {
                        computerResponse.MaintenanceName = myReader.GetString(9);
                    }
                    if (!myReader.IsDBNull(10))
                    {
                        computerResponse.S1 = myReader.GetString(10);
                    }
                    if (!myReader.IsDBNull(11))
                    {
                        computerResponse.S2 = myReader.GetString(11);
                    }
                    if (!myReader.IsDBNull(12))
                    {
                        computerResponse.S3 = myReader.GetString(12);
                    }
                    if (!myReader.IsDBNull(13))
                    {
                        computerResponse.S4 = myReader.GetString(13);
                    }
                    if (!myReader.IsDBNull(14))
                    {
                        computerResponse.S5 = myReader.GetString(14);
                    }
                    if (!myReader.IsDBNull(15))
                    {
                        computerResponse.S6 = myReader.GetString(15);
                    }
                    if (!myReader.IsDBNull(16))
                    {
                        computerResponse.level = myReader.GetInt32(16);
                    }
                }
                // Close the reader.
                myReader.Close();
                myReader.Dispose();
            }
        }//end try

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
        return computerResponse;
    }//end method getPlayerPC


    /// <summary>
    /// Stamps the current local time into column S3 of one computer. There is no return value, so
    /// success is known only by errorT staying as it was. saveComputerSQL also writes S3, so
    /// whichever call runs last decides its content.
    /// </summary>
    public void metAJourDateDerniereActiviteSQL(int idComputer,bool stop, ref string errorT)
    {

        SqlConnection myConnection = null;
        if (ok != 1) { return;}
        try
        {
            myConnection = new SqlConnection(myConnectionString);

            if (myConnection != null)
            {
                // Open the connection and read data into the DataReader.
                myConnection.Open();   
                string sql = "UPDATE Computers SET [S3]=@S3";
                sql = sql + " WHERE (([counterID])=" + idComputer.ToString() + ");";

                SqlCommand cmdInsert = new SqlCommand(sql);

                DateTime now = DateTime.Now;
                // The fr-FR culture is applied together with the explicit pattern "dd-MM-yyyy
                // HH:mm", which always yields 16 characters. With the stop flag the text gains ",
                // Stop" and becomes 22 characters.
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                string testDate = now.ToString("dd-MM-yyyy HH:mm", culture);
                if (stop) { testDate = testDate + ", Stop"; }
                // The parameter size is (length + 1) * 2: 34 for a plain stamp and 46 with ",
                // Stop". Either way the size exceeds the text length, so the whole stamp is sent.
                int myStringLength = testDate.Length;
                myStringLength = myStringLength + 1;
                cmdInsert.Parameters.Add("@S3", SqlDbType.NVarChar, myStringLength * 2).Value = testDate;

                cmdInsert.Connection = myConnection;
                cmdInsert.ExecuteNonQuery();
                cmdInsert.Dispose();
            }
        }//end try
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

    }//end method update last activity date




    /// <summary>
    /// Sets the Level and S1 columns of one computer. It returns true once the UPDATE has executed,
    /// without checking the affected row count, so an unknown idComputer still returns true. It
    /// returns false when ok is not 1 or on any exception.
    /// </summary>
    public bool saveComputerScheduleLevelSQL(int idComputer,int idLevel,string leveName, ref string errorT)
    {

        SqlConnection myConnection = null;
        bool b = false;
        if (ok != 1) {return b;}
        try
        {
            myConnection = new SqlConnection(myConnectionString);

            if (myConnection != null)
            {
                // Open the connection and read data into the DataReader.
                myConnection.Open();   
                // idLevel is written into the SQL as a quoted literal of the integer, while the
                // level name travels as the @S1 parameter.
                string sql = "UPDATE Computers SET [Level]='" + idLevel.ToString()+ "',[S1]=@S1";
                sql = sql + " WHERE (([counterID])=" + idComputer.ToString() + ");";

                SqlCommand cmdInsert = new SqlCommand(sql);

                // A null or empty name is stored as an empty string, not as SQL NULL, and is bound
                // with a fixed size of 255.
                if (leveName == null || leveName == "")
                {
                    cmdInsert.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = "";
                }
                else
                {
                    // Otherwise the size is (length + 1) * 2, so a seven-character name gives a
                    // size of 16.
                    int myStringLength = leveName.Length;
                    myStringLength = myStringLength + 1;
                    cmdInsert.Parameters.Add("@S1", SqlDbType.NVarChar, myStringLength * 2).Value = leveName;
                }
                cmdInsert.Connection = myConnection;
                cmdInsert.ExecuteNonQuery();
                cmdInsert.Dispose();

                b = true;
            }//end if 
        }//end try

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
        return b;
    }//end method save schedule level query


    /// <summary>
    /// Renames one computer by counterID. Like the schedule save, it returns true once the UPDATE
    /// has run, regardless of how many rows matched, and false when ok is not 1 or on an exception.
    /// </summary>
    public bool saveComputerNameSQL(int idComputer, string PCName, ref string errorT)
    {

        SqlConnection myConnection = null;
        bool b = false;
        if (ok != 1) { return b; }
        try
        {
            myConnection = new SqlConnection(myConnectionString);

            if (myConnection != null)
            {
                // Open the connection and read data into the DataReader.
                myConnection.Open();
                string sql = "UPDATE Computers SET [PCName]=@PCName";
                sql = sql + " WHERE (([counterID])=" + idComputer.ToString() + ");";

                SqlCommand cmdInsert = new SqlCommand(sql);


                // The new name is bound with a fixed size of 255 characters.
                cmdInsert.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = PCName;

                cmdInsert.Connection = myConnection;
                cmdInsert.ExecuteNonQuery();
                cmdInsert.Dispose();

                b = true;
            }//end if 
        }//end try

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
        return b;
    }//end method save  PCName query

    /// <summary>
    /// Writes MaintenanceType, Level, the three maintenance strings and S1 to S6 of the row whose
    /// counterID matches computer.counterID. PCName, machineCode, type, company_ID and Description
    /// are left unchanged. All nine string columns are overwritten, so an object with an unset S3
    /// clears the activity stamp to "". Callers should therefore pass an object loaded with
    /// getPlayerPCSQL and then edited.
    /// </summary>
    public bool saveComputerSQL(QuaviZo.sources.TVToolsResponseComputersEVW computer, ref string errorT)
{

SqlConnection myConnection = null;
bool b = false;
if (ok != 1) { return b; }
try
{
    myConnection = new SqlConnection(myConnectionString);

    if (myConnection != null)
    {
    // Open the connection and read data into the DataReader.
    myConnection.Open();   
    // The two integer fields go in as quoted literals, and every string column goes through a
    // parameter named after it.
    string sql = "UPDATE Computers SET [MaintenanceType]='" + computer.MaintenanceType.ToString() + 
    "',[Level]='"+ computer.level.ToString()+
    "',[MaintenanceLogin]=@MaintenanceLogin,[MaintenancePassword]=@MaintenancePassword,[MaintenanceName]=@MaintenanceName,[S1]=@S1,[S2]=@S2,[S3]=@S3,[S4]=@S4,[S5]=@S5,[S6]=@S6";
    sql = sql + " WHERE (([counterID])=" + computer.counterID.ToString() + ");";

    SqlCommand cmdInsert = new SqlCommand(sql);


          

    // The same rule is repeated for all nine strings: null or empty becomes "" with size 255;
    // otherwise the size is (length + 1) * 2, so "admin" gets 12. Empty values therefore read back
    // as "" rather than null.
    if (computer.MaintenanceLogin == null || computer.MaintenanceLogin =="")
        {
    cmdInsert.Parameters.Add("@MaintenanceLogin", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.MaintenanceLogin.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@MaintenanceLogin", SqlDbType.NVarChar,myStringLength*2).Value = computer.MaintenanceLogin;
    }//end else

    if (computer.MaintenancePassword == null || computer.MaintenancePassword =="")
    {
    cmdInsert.Parameters.Add("@MaintenancePassword", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.MaintenancePassword.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@MaintenancePassword", SqlDbType.NVarChar,myStringLength*2).Value = computer.MaintenancePassword;
    }//end else

    if (computer.MaintenanceName == null || computer.MaintenanceName =="")
    {
    cmdInsert.Parameters.Add("@MaintenanceName", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.MaintenanceName.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@MaintenanceName", SqlDbType.NVarChar,myStringLength*2).Value = computer.MaintenanceName;
    }//end else

    if (computer.S1 == null || computer.S1 =="")
    {
    cmdInsert.Parameters.Add("@S1", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.S1.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@S1", SqlDbType.NVarChar,myStringLength*2).Value = computer.S1;
    }//end else

    if (computer.S2 == null || computer.S2 =="")
    {
    cmdInsert.Parameters.Add("@S2", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.S2.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@S2", SqlDbType.NVarChar,myStringLength*2).Value = computer.S2;
    }//end else

    if (computer.S3 == null || computer.S3 =="")
    {
    cmdInsert.Parameters.Add("@S3", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.S3.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@S3", SqlDbType.NVarChar,myStringLength*2).Value = computer.S3;
    }//end else

    if (computer.S4 == null || computer.S4 =="")
    {
    cmdInsert.Parameters.Add("@S4", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.S4.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@S4", SqlDbType.NVarChar,myStringLength*2).Value = computer.S4;
    }//end else

    if (computer.S5 == null || computer.S5 =="")
    {
    cmdInsert.Parameters.Add("@S5", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.S5.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@S5", SqlDbType.NVarChar,myStringLength*2).Value = computer.S5;
    }//end else

    if (computer.S6 == null || computer.S6 =="")
    {
    cmdInsert.Parameters.Add("@S6", SqlDbType.NVarChar,255).Value = "";
    }else
    {
    int myStringLength = computer.S6.Length;
    myStringLength = myStringLength + 1;
    cmdInsert.Parameters.Add("@S6", SqlDbType.NVarChar,myStringLength*2).Value = computer.S6;
    }//end else

    cmdInsert.Connection = myConnection;
    cmdInsert.ExecuteNonQuery();
    cmdInsert.Dispose();

    // true means the UPDATE executed; a counterID that matches no row still returns true.
    b = true;
    }//end if 
}//end try

catch (Exception e)
{
errorT =  e.Message;
}
finally
{
if (myConnection != null)
    {
    if (myConnection.State== ConnectionState.Open)
        {
        myConnection.Close();
        }
    myConnection.Dispose();
    }   
}
return b;
}//end method save computer query


/// <summary>
/// Builds a '!'-joined text listing computers of the given companies. It starts with the value of
/// bufVX[8] and then adds a name, counterID and company id for each qualifying row. When ok is not
/// 1 it returns "" before bufVX is read.
/// </summary>
public string getPlayerPCListSQL(int[] companyIDs, ref string errorT)
{
string strR = "";
SqlConnection myConnection =null;
if (ok != 1) {return strR;}
// A zero in bufVX[8] is replaced by 60 in the shared array itself, so the change persists for
// later calls and for any other code that reads bufVX.
if (bufVX[8]==0) { bufVX[8] = 60; }//tae for scheduler BufVX[8] <=> 60 mn

// The prefix is set before the query runs, so the result is never empty past this point, even if
// the connection fails.
strR = bufVX[8].ToString();
try
{
myConnection = new SqlConnection(myConnectionString);

if (myConnection != null)
{
    // Open the connection and read data into the DataReader.
    myConnection.Open();

        // Companies are visited in array order, each block sorted by PCName, on one connection
        // with one reader open at a time.
        foreach (int companyID in companyIDs)
        {

        string sql = "SELECT * FROM Computers WHERE (Computers.company_ID=" +
            companyID.ToString() + ") ORDER BY Computers.PCName;";
        SqlCommand cmdSelect = new SqlCommand(sql);
        cmdSelect.Connection = myConnection;

        // Execute the select command and retrieve a data reader.
        SqlDataReader myReader = cmdSelect.ExecuteReader();

        // Read the results.
        while (myReader.Read())
        {

            // Here columns are read by name rather than position. type is converted to text and
            // parsed back, rows whose type is 1 are skipped, and so are rows with a NULL PCName or
            // counterID.
            int type = myIntParse(myReader["type"].ToString());
            if (type != 1 && myReader["PCName"] != DBNull.Value && myReader["counterID"] != DBNull.Value)//sérial
            {
                // With bufVX[8] equal to 60 and one qualifying computer "PC-A" with counterID 7 in
                // company 3, the result is "60!PC-A!7!3". Each further computer appends three more
                // fields, so a reader splits on '!' and takes the fields in triples after the
                // first.
                strR = strR + "!" + myReader["PCName"].ToString();
                strR = strR + "!" + myReader["counterID"].ToString();
                strR = strR + "!" + companyID.ToString();
            }
        }
        // Close the reader.
        myReader.Close();
        myReader.Dispose();
    }//end foreach companies
}
}//end try

catch (Exception e)
{
// On failure the string keeps the prefix and every triple gathered before the error, and errorT
// carries the message.
errorT =  e.Message;
}
finally
{
if (myConnection != null)
    {
    if (myConnection.State== ConnectionState.Open)
        {
        myConnection.Close();
        }
    myConnection.Dispose();
    }   
}
// The connection has been disposed by the finally block before the accumulated text is returned.
return strR;
}//end method get schedule list


    }//end class

    }//end namespace
