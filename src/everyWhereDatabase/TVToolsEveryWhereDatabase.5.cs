/*
 * Reads and writes rows of the Customers and statsMDB tables in a SQL Server database through
 * ADO.NET, as part of the partial class TVToolsEveryWhereDatabase. Every method first checks the
 * shared field ok and does no database work unless it equals 1. Each method opens its own
 * SqlConnection from myConnectionString and closes and disposes it in a finally block, so no
 * connection is kept between calls. Exceptions raised inside the try blocks are caught and their
 * message is handed back through the ref parameter errorT, while the caller gets an empty or
 * partial list, 0 or false. Readers copy columns by ordinal position onto
 * TVToolsResponseCustomerEVW or statsMDB objects, and the two insert methods fetch the new row's
 * identity with a second query on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        //######################################################
        //######################################################
        //SQLCustomers
        public List<TVToolsResponseCustomerEVW> getCustomerListSQL(int status, ref string errorT)
        {
            //status=0 get all customers
            List<TVToolsResponseCustomerEVW> clist = new List<TVToolsResponseCustomerEVW>();

            // Returns customers as TVToolsResponseCustomerEVW objects. Status 0 selects every row
            // ordered by LastName, and any other value selects only rows whose Status equals it,
            // ordered by FirstName. Unless ok equals 1 the empty list comes straight back and
            // errorT is left untouched.
            if (ok != 1)
            {
                return clist;
            }
            // The connection is declared outside the try so the finally block can close and
            // dispose whatever was created, even when Open or the query throws.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlST = "";
                    // The two branches differ in both filter and sort key. With status 2, for
                    // instance, the text becomes SELECT * FROM Customers WHERE
                    // (Customers.Status=2) ORDER BY Customers.FirstName; while status 0 gives the
                    // unfiltered query sorted by LastName.
                    if (status == 0)
                    {
                        sqlST = "SELECT * FROM Customers ORDER BY Customers.LastName;";
                    }
                    else
                    {
                        sqlST = "SELECT * FROM Customers WHERE (Customers.Status=" + status.ToString() + ") ORDER BY Customers.FirstName;";
                    }
                    SqlCommand sqlCommand = new SqlCommand(sqlST);
                    sqlCommand.Connection = myConnection;
                    // The reader is forward-only: each Read call moves to the next row and returns
                    // false after the last one, which ends the loop.
                    SqlDataReader myReader = sqlCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        // Properties are filled by column ordinal, not by name, so the mapping
                        // depends on SELECT * returning the Customers columns in table order, from
                        // 0 counter through 23 kodiLanguage. Adding, removing or reordering a
                        // column in the table shifts every later index.
                        TVToolsResponseCustomerEVW c = new TVToolsResponseCustomerEVW();

                        // Each column is read only when it is not DBNull, because the typed Get
                        // calls throw on NULL. A NULL column leaves the property at whatever value
                        // a new object starts with.
                        if (!myReader.IsDBNull(0))
                        {
                            c.counter = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            c.Title = myReader.GetInt32(1);
                        }

                        if (!myReader.IsDBNull(2))
                        {
                            c.FirstName = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            c.LastName = myReader.GetString(3);
                        }

                        if (!myReader.IsDBNull(4))
                        {
                            c.Address1 = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            c.Address2 = myReader.GetString(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            c.Town = myReader.GetString(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            c.Zip = myReader.GetString(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            c.State = myReader.GetString(8);
                        }


                        if (!myReader.IsDBNull(9))
                        {
                            // Country, Language, Location and Tariff are read with GetInt32. If
                            // the column's SQL type is not a 32-bit int the call throws, and the
                            // catch ends the whole read.
                            c.Country = myReader.GetInt32(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            c.Language = myReader.GetInt32(10);
                        }
                        if (!myReader.IsDBNull(11))
                        {
                            c.Location = myReader.GetInt32(11);
                        }
                        if (!myReader.IsDBNull(12))
                        {
                            c.Tariff = myReader.GetInt32(12);
                        }

                        if (!myReader.IsDBNull(13))
                        {
                            c.Status = myReader.GetInt32(13);
                        }

                        if (!myReader.IsDBNull(14))
                        {
                            c.PIN = myReader.GetString(14);
                        }
                        if (!myReader.IsDBNull(15))
                        {
                            // RightStart and RightEnd are the two date columns. insertCustomerSQL
                            // and saveCustomerSQL write them only when the object's value
                            // HasValue.
                            c.RightStart = myReader.GetDateTime(15);
                        }
                        if (!myReader.IsDBNull(16))
                        {
                            c.RightEnd = myReader.GetDateTime(16);
                        }

                        if (!myReader.IsDBNull(17))
                        {
                            c.LocationName = myReader.GetString(17);
                        }
                        if (!myReader.IsDBNull(18))
                        {
                            c.TariffName = myReader.GetString(18);
                        }


                        if (!myReader.IsDBNull(19))
                        {
                            // customerGroup and company are read as ids, and their names come from
                            // columns 20 and 22 of the same row, not from a join.
                            c.customerGroup = myReader.GetInt32(19);
                        }
                        if (!myReader.IsDBNull(20))
                        {
                            c.customerGroupName = myReader.GetString(20);
                        }
                        if (!myReader.IsDBNull(21))
                        {
                            c.company = myReader.GetInt32(21);
                        }
                        if (!myReader.IsDBNull(22))
                        {
                            c.companyName = myReader.GetString(22);
                        }
                        if (!myReader.IsDBNull(23))
                        {
                            c.kodiLanguage = myReader.GetInt32(23);
                        }
                        // A row is added only after all 24 columns have been mapped. If an
                        // exception hits mid-row, that object is dropped, but rows added earlier
                        // stay in the list that is returned.
                        clist.Add(c);
                    }
                    // The reader is closed before the finally block closes the connection, so its
                    // result set is released first.
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception myError)
            {
                // The message is returned through errorT instead of being rethrown. A caller must
                // check errorT to tell a failed query from a table with no matching rows.
                errorT = myError.Message;
            }
            finally
            {
                // Close runs only on a connection that is still open, and Dispose runs whenever a
                // connection object was created. The same pattern ends every method in this file.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            return clist;
        }

        /// <summary>
        /// Inserts one Customers row built from the object and returns the new row's identity
        /// value. Text fields go through parameters and integer fields are embedded in the SQL as
        /// quoted text. RightStart and RightEnd are included only when they have a value.
        /// </summary>
        public int insertCustomerSQL(TVToolsResponseCustomerEVW computer, ref string errorT)
        {            
            SqlConnection myConnection = null;
            int index = 0;
            // When ok is not 1 the method returns 0 without setting errorT. An exception also
            // returns 0, but with errorT set.
            if (ok != 1)
            {
                return 0;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    
                       // The column list and the VALUES list are built in the same order. Any
                       // column added here needs its value appended at the matching position
                       // below.
                       string sqlST = "INSERT INTO Customers([Title],[FirstName],[LastName],[Address1],[Address2],[Town],[Zip],[State],[Country],[Language],[Tariff],[Status],[PIN],[Location],[LocationName],[TariffName],[customerGroup],[customerGroupName],[company],[companyName],[kodiLanguage]";
                        // When RightStart or RightEnd has no value, its column is left out of the
                        // statement altogether. The database then fills that column with its
                        // default, or NULL when there is none, instead of receiving a value.
                        if (computer.RightStart.HasValue)
                        {
                            sqlST += ",[RightStart]";
                        }
                        if (computer.RightEnd.HasValue)
                        {
                            sqlST += ",[RightEnd]";
                        }
                       
                       sqlST += ") VALUES (";

                        // Title, Country, Language, Tariff, Status, Location, customerGroup,
                        // company and kodiLanguage are formatted with ToString and wrapped in
                        // single quotes; a Title of 3, for example, appends '3',.
                        sqlST += "'" + computer.Title.ToString() + "',";
                        sqlST += "@FirstName,";
                        sqlST+= "@LastName,";
                        sqlST += "@Address1,";
                        sqlST += "@Address2,";
                        sqlST += "@Town,";
                        sqlST += "@Zip,";
                        sqlST += "@State,";
                        sqlST += "'" + computer.Country.ToString() + "',";
                        sqlST += "'" + computer.Language.ToString() + "',";
                        sqlST += "'" + computer.Tariff.ToString() + "',";
                        sqlST += "'" + computer.Status.ToString() + "',";
                        sqlST += "@PIN,";
                        sqlST += "'" + computer.Location.ToString() + "',";
                        sqlST += "@LocationName,";
                        sqlST += "@TariffName,";
                        sqlST += "'" + computer.customerGroup.ToString() + "',";
                        sqlST += "@customerGroupName,";
                        sqlST += "'" + computer.company.ToString() + "',";
                        sqlST += "@companyName,";
                        sqlST += "'" + computer.kodiLanguage.ToString() + "'";

                        // The optional @maDate and @maDate1 placeholders are appended under the
                        // same conditions as their column names above, which keeps both lists the
                        // same length.
                        if (computer.RightStart.HasValue)
                        {
                            sqlST+= ",@maDate";
                        }
                        if (computer.RightEnd.HasValue)
                        {
                            sqlST += ",@maDate1";
                        }

                        sqlST += ");";
                        SqlCommand sqlCommand = new SqlCommand(sqlST);
                        // Every placeholder in the text must receive a parameter of the same name
                        // before execution, or SQL Server rejects the statement. These HasValue
                        // checks mirror the ones that added @maDate and @maDate1.
                        if (computer.RightStart.HasValue)
                        {
                            sqlCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.RightStart.Value;
                        }
                        if (computer.RightEnd.HasValue)
                        {
                            sqlCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.RightEnd.Value;
                        }
                        // Null and empty strings are both stored as an empty string with a
                        // declared size of 255, so these text columns never receive NULL from this
                        // method.
                        if ((computer.FirstName == null) || (computer.FirstName == ""))
                        {
                            sqlCommand.Parameters.Add("@FirstName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            // For non-empty text the declared size is the length plus one,
                            // doubled. For FirstName "Anna", length 4 makes len 5 and the size 10,
                            // which is larger than the value, so nothing is cut off.
                            int len = computer.FirstName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@FirstName", SqlDbType.NVarChar, (len * 2)).Value = computer.FirstName;
                        }
                        if ((computer.LastName == null) || (computer.LastName == ""))
                        {
                            sqlCommand.Parameters.Add("@LastName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.LastName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@LastName", SqlDbType.NVarChar, (len * 2)).Value = computer.LastName;

                        }
                        if ((computer.Address1 == null) || (computer.Address1 == ""))
                        {
                            sqlCommand.Parameters.Add("@Address1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Address1.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Address1", SqlDbType.NVarChar, (len * 2)).Value = computer.Address1;
                        }
                        if ((computer.Address2 == null) || (computer.Address2 == ""))
                        {
                            sqlCommand.Parameters.Add("@Address2", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Address2.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Address2", SqlDbType.NVarChar, (len * 2)).Value = computer.Address2;
                        }
                        if ((computer.Town == null) || (computer.Town == ""))
                        {
                            sqlCommand.Parameters.Add("@Town", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Town.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Town", SqlDbType.NVarChar, (len * 2)).Value = computer.Town;

                        }
                        if ((computer.Zip == null) || (computer.Zip == ""))
                        {
                            sqlCommand.Parameters.Add("@Zip", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Zip.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Zip", SqlDbType.NVarChar, (len * 2)).Value = computer.Zip;

                        }
                        if ((computer.State == null) || (computer.State == ""))
                        {
                            sqlCommand.Parameters.Add("@State", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.State.Length;
                            len++;
                            sqlCommand.Parameters.Add("@State", SqlDbType.NVarChar, (len * 2)).Value = computer.State;

                        }
                        // PIN follows the same rules as the name and address fields: empty for
                        // null, otherwise a size of twice the length plus one.
                        if ((computer.PIN == null) || (computer.PIN == ""))
                        {
                            sqlCommand.Parameters.Add("@PIN", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.PIN.Length;
                            len++;
                                sqlCommand.Parameters.Add("@PIN", SqlDbType.NVarChar, (len * 2)).Value = computer.PIN;

                        }
                        if ((computer.LocationName == null) || (computer.LocationName == ""))
                        {
                            sqlCommand.Parameters.Add("@LocationName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.LocationName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@LocationName", SqlDbType.NVarChar, (len * 2)).Value = computer.LocationName;

                        }
                        if ((computer.TariffName == null) || (computer.TariffName == ""))
                        {
                            sqlCommand.Parameters.Add("@TariffName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.TariffName.Length;
                            len++;
                            // TariffName, LocationName, customerGroupName and companyName are sent
                            // as given. Nothing checks them against the ids stored in the integer
                            // columns.
                            sqlCommand.Parameters.Add("@TariffName", SqlDbType.NVarChar, (len * 2)).Value = computer.TariffName;

                        }
                        if ((computer.customerGroupName == null) || (computer.customerGroupName == ""))
                        {
                            sqlCommand.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.customerGroupName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, (len * 2)).Value = computer.customerGroupName;

                        }
                        if ((computer.companyName == null) || (computer.companyName == ""))
                        {
                            sqlCommand.Parameters.Add("@companyName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.companyName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@companyName", SqlDbType.NVarChar, (len*2)).Value = computer.companyName;

                        }
                         
                        
                        
                    // The command was created with text alone, so the connection is attached here,
                    // after all parameters are bound and just before it runs.
                    sqlCommand.Connection = myConnection;
                    sqlCommand.ExecuteNonQuery();
                        // @@Identity is read on the same open connection right after the insert,
                        // because it reports the last identity value generated in that session.
                        // The command object and its parameters are reused, and only the text is
                        // replaced.
                        sqlST = "Select @@Identity";
                        sqlCommand.CommandText = sqlST;
                        // ExecuteScalar returns the value as an object, and Convert.ToInt32 turns
                        // it into the int that is returned.
                        index=Convert.ToInt32 (sqlCommand.ExecuteScalar());
                    sqlCommand.Dispose();
                    
                }
            }
            catch (Exception myError)
            {
               errorT = myError.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        // This runs even after a successful insert, so the connection never
                        // outlives the call.
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            return index;
        }

        /// <summary>
        /// Updates the Customers row whose compteur equals the object's counter, writing every
        /// field from the object. The row count from ExecuteNonQuery is discarded, so true means
        /// the statement ran, not that a row changed. False means ok was not 1 or an exception
        /// occurred.
        /// </summary>
        public bool saveCustomerSQL(TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            
            SqlConnection myConnection = null;
            bool check= false;
            if (ok != 1)
            {
                
                return check;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // As in insertCustomerSQL, integer fields are embedded as quoted text, while
                    // strings and dates are passed as parameters.
                    string sqlST = "UPDATE Customers SET  [Title]='"+ computer.Title.ToString() +"',[FirstName]=@FirstName,[LastName]=@LastName,[Address1]=@Address1,[Address2]=@Address2,[Town]=@Town,[Zip]=@Zip,[State]=@State,[Country]='"+ computer.Country.ToString() +"',[Language]='"+ computer.Language.ToString() +"',[Tariff]='"+ computer.Tariff.ToString() +"',[Status]='"+ computer.Status.ToString() +"',[PIN]=@PIN";
                    // When RightStart or RightEnd has no value its SET clause is omitted, so the
                    // stored date is kept rather than cleared. Saving an object can set these
                    // dates but never reset them to NULL.
                    if (computer.RightStart.HasValue)
                    {
                        sqlST += ",[RightStart]=@maDate";
                    }
                    if (computer.RightEnd.HasValue)
                    {
                        sqlST += ",[RightEnd]=@maDate1";
                    }
                    sqlST +=",[Location]='"+ computer.Location.ToString() +"',[LocationName]=@LocationName,[TariffName]=@TariffName,[customerGroup]='"+ computer.customerGroup.ToString() +"',[customerGroupName]=@customerGroupName,[company]='"+ computer.company.ToString() +"',[companyName]=@companyName,[kodiLanguage]='"+ computer.kodiLanguage.ToString() +"'";
                    
                    // The row is chosen by the compteur column, filled from counter. For counter
                    // 57 the clause reads WHERE (([compteur])='57');. counter is the value
                    // getCustomerListSQL reads from column 0.
                    sqlST += " WHERE (([compteur])='" + computer.counter.ToString() + "');";
                    SqlCommand sqlCommand = new SqlCommand(sqlST);
                        if (computer.RightStart.HasValue)
                        {
                            sqlCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = computer.RightStart.Value;
                        }
                        if (computer.RightEnd.HasValue)
                        {
                            sqlCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = computer.RightEnd.Value;
                        }
                        // The same null-to-empty rule as in insertCustomerSQL applies, so saving
                        // an object with a null name overwrites the stored name with an empty
                        // string.
                        if ((computer.FirstName == null) || (computer.FirstName == ""))
                        {
                            sqlCommand.Parameters.Add("@FirstName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.FirstName.Length;
                            len++;
                            // The sizing matches the insert: twice the length plus one, in
                            // characters.
                            sqlCommand.Parameters.Add("@FirstName", SqlDbType.NVarChar, (len*2)).Value = computer.FirstName;
                        }
                        if ((computer.LastName == null) || (computer.LastName == ""))
                        {
                            sqlCommand.Parameters.Add("@LastName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.LastName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@LastName", SqlDbType.NVarChar, (len * 2)).Value = computer.LastName;

                        }
                        if ((computer.Address1 == null) || (computer.Address1 == ""))
                        {
                            sqlCommand.Parameters.Add("@Address1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Address1.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Address1", SqlDbType.NVarChar, (len*2)).Value = computer.Address1;
                        }
                        if ((computer.Address2 == null) || (computer.Address2 == ""))
                        {
                            sqlCommand.Parameters.Add("@Address2", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Address2.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Address2", SqlDbType.NVarChar, (len * 2)).Value = computer.Address2;
                        }
                        if ((computer.Town == null) || (computer.Town == ""))
                        {
                            sqlCommand.Parameters.Add("@Town", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Town.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Town", SqlDbType.NVarChar, (len * 2)).Value = computer.Town;

                        }
                        if ((computer.Zip == null) || (computer.Zip == ""))
                        {
                            sqlCommand.Parameters.Add("@Zip", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.Zip.Length;
                            len++;
                            sqlCommand.Parameters.Add("@Zip", SqlDbType.NVarChar, (len * 2)).Value = computer.Zip;

                        }
                        if ((computer.State == null) || (computer.State == ""))
                        {
                            sqlCommand.Parameters.Add("@State", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.State.Length;
                            len++;
                            sqlCommand.Parameters.Add("@State", SqlDbType.NVarChar, (len * 2)).Value = computer.State;

                        }
                        if ((computer.PIN == null) || (computer.PIN == ""))
                        {
                            sqlCommand.Parameters.Add("@PIN", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.PIN.Length;
                            len++;
                            sqlCommand.Parameters.Add("@PIN", SqlDbType.NVarChar, (len * 2)).Value = computer.PIN;

                        }
                        if ((computer.LocationName == null) || (computer.LocationName == ""))
                        {
                            sqlCommand.Parameters.Add("@LocationName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.LocationName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@LocationName", SqlDbType.NVarChar, (len * 2)).Value = computer.LocationName;

                        }
                        if ((computer.TariffName == null) || (computer.TariffName == ""))
                        {
                            sqlCommand.Parameters.Add("@TariffName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.TariffName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@TariffName", SqlDbType.NVarChar, (len * 2)).Value = computer.TariffName;

                        }
                        if ((computer.customerGroupName == null) || (computer.customerGroupName == ""))
                        {
                            sqlCommand.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.customerGroupName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@customerGroupName", SqlDbType.NVarChar, (len * 2)).Value = computer.customerGroupName;

                        }
                        if ((computer.companyName == null) || (computer.companyName == ""))
                        {
                            sqlCommand.Parameters.Add("@companyName", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int len = computer.companyName.Length;
                            len++;
                            sqlCommand.Parameters.Add("@companyName", SqlDbType.NVarChar, (len*2)).Value = computer.companyName;

                        }



                        // Parameters are all bound before the command runs on the connection
                        // opened above.
                        sqlCommand.Connection = myConnection;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                    // check becomes true only when ExecuteNonQuery returns without throwing.
                    check = true;

                }
            }
            catch (Exception myError)
            {
               errorT = myError.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            return check;
        }

        //SQLMDB
        public List<statsMDB> getStatsMDBSQL(int id, ref string errorT)
        {
            // Returns statsMDB rows. An id of 0 selects the whole table with no ORDER BY, and any
            // other id selects the row whose compteur equals it. The list keeps any rows read
            // before a failure.
            List<statsMDB> rl = new List<statsMDB>();

            if (ok != 1)
            {
                // If ok is not 1 the empty list comes back and errorT is left as it was.
                return rl;
            }
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sqlST = "";
                    if (id == 0)
                    {
                        sqlST = "SELECT * FROM statsMDB;";
                    }
                    else
                    {
                        // With id 12 the text is SELECT * FROM statsMDB WHERE
                        // statsMDB.compteur='12'; so at most the rows with that compteur come
                        // back.
                        sqlST = "SELECT * FROM statsMDB WHERE statsMDB.compteur='" + id.ToString()+ "';";
                    }
                    SqlCommand sqlCommand = new SqlCommand(sqlST);
                    sqlCommand.Connection = myConnection;
                    SqlDataReader myReader = sqlCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        // Columns are mapped by position, from 0 counter through 5 lastModified,
                        // so the table's column order must match these indexes.
                        statsMDB r = new statsMDB();

                        if (!myReader.IsDBNull(0))
                        {
                            r.counter = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            r.mdbId = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            r.mdbName = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            // mdbId and mdbRecordId are read as ints, and mdbName and Title as
                            // strings. A NULL in any of them leaves the property at its initial
                            // value.
                            r.mdbRecordId = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            r.Title = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            r.lastModified = myReader.GetDateTime(5);
                        }

                        rl.Add(r);
                    }
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception myError)
            {
                // Unlike the customer methods, the statsMDB methods also pass the message,
                // prefixed with the method name, to AjouteDebugSQL before setting errorT.
                AjouteDebugSQL("getStatsMDBSQL error=" + myError.Message);
                errorT = myError.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            return rl;
        }
        /// <summary>
        /// Inserts a statsMDB row and returns its identity, or 0 when ok is not 1 or the insert
        /// fails. counter is not written, and lastModified is not taken from the object but stamped
        /// with the time of the call.
        /// </summary>
        public int insertStatsMDBSQL(statsMDB computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            int index = 0;
            if (ok != 1)
            {
                return 0;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sqlST = "INSERT INTO statsMDB([mdbId],[mdbName],[mdbRecordId],[Title],[lastModified]";

                    sqlST += ") VALUES (";

                    // mdbId and mdbRecordId are embedded as quoted text, while mdbName, Title and
                    // lastModified are bound as parameters.
                    sqlST += "'" + computer.mdbId.ToString() + "',";
                    sqlST += "@mdbName,";
                    sqlST += "'" + computer.mdbRecordId.ToString() + "',";
                    sqlST += "@Title,";
                    sqlST += "@lastModified";
                    sqlST += ");";
                    // DateTime.Now is the local time of the machine running this code, not UTC.
                    // updateStatsMDBSQL stamps lastModified the same way, so both values are
                    // comparable.
                    DateTime maintenant = DateTime.Now;
                    SqlCommand sqlCommand = new SqlCommand(sqlST);
                    // mdbName is passed with a fixed size of 512; like Title, null is stored as
                    // an empty string.
                    sqlCommand.Parameters.Add("@mdbName", SqlDbType.NVarChar, 512).Value = computer.mdbName ?? "";
                    // The object's own lastModified is ignored on insert; only this freshly taken
                    // time is stored.
                    sqlCommand.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = maintenant;
                    if ((computer.Title == null) || (computer.Title == ""))
                    {
                        sqlCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // This uses the same sizing rule as the customer strings: a Title of
                        // length 9 gives len 10 and a declared size of 20.
                        int len = computer.Title.Length;
                        len++;
                        sqlCommand.Parameters.Add("@Title", SqlDbType.NVarChar, (len * 2)).Value = computer.Title;
                    }
    
                    
                    sqlCommand.Connection = myConnection;
                    sqlCommand.ExecuteNonQuery();
                    // The identity query reuses the command on the still-open connection, as in
                    // insertCustomerSQL, so it must come before the finally block closes it.
                    sqlST = "Select @@Identity";
                    sqlCommand.CommandText = sqlST;
                    index = Convert.ToInt32(sqlCommand.ExecuteScalar());
                    sqlCommand.Dispose();

                }
            }
            catch (Exception myError)
            {
                // After logging, index stays 0, and that 0 is what the caller receives.
                AjouteDebugSQL("insertStatsMDBSQL error=" + myError.Message);
                errorT = myError.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            return index;
        }
        /// <summary>
        /// Updates only Title and lastModified of the statsMDB row whose compteur equals counter,
        /// leaving mdbId, mdbName and mdbRecordId as stored. It returns true once the statement has
        /// run, whether or not a row matched, and false when ok is not 1 or an exception occurs.
        /// </summary>
        public bool updateStatsMDBSQL(statsMDB computer, ref string errorT)
        {
            SqlConnection myConnection = null;
            bool check = false;
            if (ok != 1)
            {

                return check;
            }
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only counter is embedded in the text; Title and the timestamp are passed as
                    // parameters.
                    string sqlST = "UPDATE statsMDB SET [Title]=@Title,[lastModified]=@lastModified WHERE (([compteur])='" + computer.counter.ToString() + "');";
                    DateTime maintenant = DateTime.Now;
                    SqlCommand sqlCommand = new SqlCommand(sqlST);
                    // lastModified is overwritten with the current local time on every call, even
                    // when Title has not changed.
                    sqlCommand.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = maintenant;
                    // A null or empty Title is written as an empty string, which clears any stored
                    // title.
                    if ((computer.Title == null) || (computer.Title == ""))
                    {
                        sqlCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.Title.Length;
                        len++;
                        sqlCommand.Parameters.Add("@Title", SqlDbType.NVarChar, (len * 2)).Value = computer.Title;
                    }
                     
                    sqlCommand.Connection = myConnection;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                    check = true;

                }
            }
            catch (Exception myError)
            {
                // On failure check stays false, and the message goes both to AjouteDebugSQL and to
                // errorT.
                AjouteDebugSQL("updateStatsMDBSQL error=" + myError.Message);
                errorT = myError.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            return check;
        }
    }
}
