using System;
using Microsoft.Extensions.Primitives;
using System.Collections.Generic;
using System.IO;

using System.Data;
using System.Data.SqlClient;
using QuaviZo.sources;
using System.Xml.Serialization;
#if _WINDOWS
using System.Windows.Forms;
#endif


namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {

        private string dataSource;
        private string provider;
        private string databaseUser;
        private string databasePassword;

        public string myConnectionString;
        private int optionsNumber;

        public int[] bufVX;
        public string[] bufSX;
        public int typeDB;
        public int ok;

        public int myIntParse(string source)
        {
            if ((source == null) || (source == ""))
                return 0;
            try
            {
                return int.Parse(source);
            }
            catch
            {

            }
            return (0);
        }

        public void AjouteDebug(string mes)
        {

            try
            {
                System.IO.StreamWriter oSW;
                string mLog;

                mLog = @"c:\tvtools\log.txt";

                if (System.IO.File.Exists(mLog) == true)
                    oSW = System.IO.File.AppendText(mLog);
                else
                    oSW = System.IO.File.CreateText(mLog);
                oSW.WriteLine(System.DateTime.Now.ToString() + ":" + mes);
                oSW.Flush();
                oSW.Close();
            }
            catch { }
        }
        public string debugS = "";

        public TVToolsEveryWhereDatabase(string mdataSource,int type,string sqlOptions,string sqlPrefix,ref string errorT)
        {   
            string zNoMDP="<database-password>";
            typeDB=type;
            dataSource=mdataSource;

            switch (type)
            {
                case 1:
                    zNoMDP="<database-password>";
                    myConnectionString = "Data Source=" + dataSource + ";Persist Security Info=false;password=" + zNoMDP + ";";
                    break;
                case 2:
                    myConnectionString = "Data Source = "+ mdataSource; //pour sql server
                    if (sqlOptions == "")
                    {
                        if (sqlPrefix != "")
                            myConnectionString += "; Trusted_Connection = true; Initial Catalog = " + sqlPrefix + "_tvtoolsEVW";
                        else
                            myConnectionString += "; Trusted_Connection = true; Initial Catalog = tvtoolsEVW";
                    }
                    else
                    {
                        if (sqlPrefix != "")
                            myConnectionString += ";" + sqlOptions + "; Initial Catalog = " + sqlPrefix + "_tvtoolsEVW";
                        else
                            myConnectionString += ";" + sqlOptions + "; Initial Catalog = tvtoolsEVW";
                    }
                    break;
            }
           
            bufSX = new string[30];
            bufVX = new int[30];

            ok = 0;
            optionsNumber = 30;

            updateDatabaseDefinition(ref errorT);
            if (errorT == null)
                chargeOptions(ref errorT);
        }
        ~TVToolsEveryWhereDatabase()
        {

        }

        public string Connect(string myPassword, string myCompany, ref string errorT)
        {
            if (typeDB == 2)
                return (ConnectSQL(myPassword, myCompany, ref errorT));
            string rec1 = "0";
            return rec1;
        }

  
        public List<QuaviZo.sources.mapBoxMTItem> getMapBoxMTItem(string param,ref string errorT)
        {

            if (typeDB == 2)
                return (getMapBoxMTItemSQL(param,ref errorT));
            return null;
        }

       
       

        public string updateDatabaseDefinition(ref string errorT)
        {

            if (typeDB == 2)
                return (updateDatabaseDefinitionSQL(ref errorT));
            return null;
        }

        public string searchKey(int id, ref string errorT)
        {
            if (typeDB == 2)
                return (searchKeySQL(id, ref errorT));
            string rec1 = "0";
            return rec1;
        }
        public string changeCompany(int id, string company, string password, ref string errorT)
        {
            if (typeDB == 2)
                return (changeCompanySQL(id, company, password, ref errorT));
            return ("OK changeCompany");
        }
        public bool forceCompany(string company, string password, string key, ref string error)
        {
            if (typeDB == 2)
                return forceCompanySQL(company, password, key, ref error);
            return false;
        }
        public string changeKey(int id, string name, ref string errorT)
        {
            if (typeDB == 2)
                return (changeKeySQL(id, name, ref errorT));
            return ("OK changeCompany");
        }
        public string findCompanyRegisterPassword(int myCompanyID, ref string errorT)
        {
            if (typeDB == 2)
                return (findCompanyRegisterPasswordSQL(myCompanyID, ref errorT));
            string rec1 = "0";
            return rec1;
        } 
        public string insertPlayerPC(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {
            if (typeDB == 2)
                return (insertPlayerPCSQL(machineCode, nameComplet, type,myCompanyID, ref errorT));
            return (0.ToString());
        }
        public string findAndroid(string name, string machineCode, string mac, int myCompanyID,string ipC, ref bool mustSetIP, ref string errorT)
        {
            if (typeDB == 2)
                return (findAndroidSQL(name, machineCode,mac, myCompanyID,ipC,ref mustSetIP,ref errorT));
            return (0.ToString());
        }



        public string getArgument(string source, int num)
        {
            int idx;
            int idx1;
            int mnum;

            idx = -1;
            idx1 = -1;
            mnum = -1;

            try
            {
                if ((source == null) || (source == ""))
                    return ("");

                do
                {

                    idx1 = source.IndexOf(',', idx + 1);
                    if (idx1 == -1)
                        return ("");
                    string t1 = source.Substring(idx + 1, idx1 - idx - 1);
                    mnum = int.Parse(t1);
                    if (mnum > num)
                        return ("");
                    if (mnum == num)
                    {
                        idx = source.IndexOf('¤', idx1 + 1);
                        if (idx == -1)
                            return (source.Substring(idx1 + 1));
                        return (source.Substring(idx1 + 1, idx - idx1 - 1));
                    }
                    idx = source.IndexOf('¤', idx1 + 1);
                }
                while (idx != -1);

                return ("");
            }
            catch { }

            return ("");
        }


        public string findDevice(int type,string name, string machineCode, string mac, string ipLocal,string freeSpace,ref string scheduleLevel,int myCompanyID,string ipC, ref bool mustSetIP,ref int level,string vars0, string vars1,string vars2,ref string errorT)
        {
            if (scheduleLevel == null)
                scheduleLevel = "";

           
            if (typeDB == 2)
                return (findDeviceSQL(type, name, machineCode, mac, ipLocal,freeSpace,ref scheduleLevel, myCompanyID, ipC, ref mustSetIP,ref level,vars0,vars1,vars2,ref errorT));
            return (0.ToString());
        }

        



       


        public string findPlayerPC(int id, string machineCode,ref QuaviZo.sources.TVToolsResponseComputersEVW t, ref string errorT)
        {
            if (typeDB == 2)
                return (findPlayerPCSQL(id, machineCode, ref t, ref errorT));
            string rec1 = "";
            return rec1;
        }
        public string updatePlayerPC(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {
            if (typeDB == 2)
                return (updatePlayerPCSQL(id, machineCode, nameComplet, myCompanyID, ref errorT));
            string rec1 = "";
            return rec1;
        }


       

        public bool chargeOptions(ref string errorT)
        {
            if (typeDB == 2)
                return (chargeOptionsSQL(ref errorT));
            bool rec1 = false;
            return rec1;
        }


        public void getCompaniesList1(ref List<int> id1, ref List<int> master1, ref List<string> name1, int num, List<int> id, List<int> master, List<string> name)
        {
            id1.Add(id[num]);
            master1.Add(master[num]);
            name1.Add(name[num]);
            if (id.Count > 1)
            {
                for (int zi = 0; zi < id.Count; zi++)
                {
                    if ((zi != num) && (master[zi] == id[num]))
                    {
                        getCompaniesList1(ref id1, ref master1, ref name1, zi, id, master, name);
                    }
                }
            }



        }

        public QuaviZo.sources.TVToolsResponseGetCompaniesEVW getCompaniesListEVW(int companyID, ref string errorT)
        {
            if (typeDB == 2)
                return (getCompaniesListEVWSQL(companyID, ref errorT));
            QuaviZo.sources.TVToolsResponseGetCompaniesEVW tv = new QuaviZo.sources.TVToolsResponseGetCompaniesEVW();

            List<int> id = new List<int>();
            List<int> master = new List<int>();
            List<string> name = new List<string>();

          
            return tv;
        }
        public string sendCommandDatabase(string mes,ref string errorT)
        {
            if (typeDB == 2)
                return (sendCommandDatabaseSQL(mes, ref errorT));
            string rec1 = "";
            string newMessage = "";
            int result = 0;
            return (rec1);
        }

        public List<QuaviZo.sources.TVToolsResponseComputersEVW> getPlayerPCList1(int[] companyIDs, ref string errorT)
        {
            if (typeDB == 2)
                return (getPlayerPCList1SQL(companyIDs, ref errorT));

            System.Collections.Generic.List<QuaviZo.sources.TVToolsResponseComputersEVW> li = new System.Collections.Generic.List<QuaviZo.sources.TVToolsResponseComputersEVW>();
            return(li);
        }
        public QuaviZo.sources.TVToolsResponseComputersEVW getPlayerPC(int ID, ref string errorT)
        {
            if (typeDB == 2)
                return (getPlayerPCSQL(ID, ref errorT));
            QuaviZo.sources.TVToolsResponseComputersEVW tv = null;
            return (tv);
        }

        public bool saveComputer(QuaviZo.sources.TVToolsResponseComputersEVW computer, ref string errorT)
        {
            if (typeDB == 2)
                return (saveComputerSQL(computer, ref errorT));
            bool rec1 = false;
            return (rec1);
        }

        public void metAJourDateDerniereActivite(int idComputer,bool stop, ref string errorT)
        {
            if (typeDB == 1)
                return;
            if (typeDB == 2)
            {
                metAJourDateDerniereActiviteSQL(idComputer,stop, ref errorT);
                return;
            }

        }
        public bool saveComputerScheduleLevel(int idComputer,int idLevel, string leveName,ref string errorT)
        {
            if (typeDB == 2)
                return (saveComputerScheduleLevelSQL(idComputer, idLevel, leveName, ref errorT));
            bool rec1 = false;
            return (rec1);
        }
        public bool saveComputerName(int idComputer, string PCName, ref string errorT)
        {
            if (typeDB == 2)
                return (saveComputerNameSQL(idComputer, PCName, ref errorT));
            bool rec1 = false;
            return (rec1);
        }

        public string getPlayerPCList(int[] companyIDs,ref string errorT)
        {

            if (typeDB == 2)
                return (getPlayerPCListSQL(companyIDs,ref errorT));
            string rec1 = "";
            return (rec1);
        }
        public QuaviZo.sources.TVTOptionsEVW chargeOptions(int company_ID,ref string errorT)
        {
            if (typeDB == 2)
                return (chargeOptionsSQL(company_ID, ref errorT));
          
            QuaviZo.sources.TVTOptionsEVW tv = new QuaviZo.sources.TVTOptionsEVW();
            errorT = null;
            return (tv);
        }
        public void sauveOptions(QuaviZo.sources.TVTOptionsEVW tvto, int company_ID, ref string errorT)
        {
            if (typeDB == 1)
                return;
            if (typeDB == 2)
            {
                sauveOptionsSQL(tvto, company_ID, ref errorT);
                return;
            }
            errorT = null;

        }



        public bool saveCustomer(QuaviZo.sources.TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            if (typeDB == 2)
                return (saveCustomerSQL(computer, ref errorT));
            bool rec1 = false;
            return (rec1);
        }
        public int insertCustomer(QuaviZo.sources.TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            if (typeDB == 2)
                return (insertCustomerSQL(computer, ref errorT));
            int rec1 = 0;
            return (rec1);
        }


        public List<QuaviZo.sources.TVToolsResponseCustomerEVW> getCustomerList(int status, ref string errorT)
        {
            if (typeDB == 2)
                return (getCustomerListSQL(status, ref errorT));


            System.Collections.Generic.List<QuaviZo.sources.TVToolsResponseCustomerEVW> li = new System.Collections.Generic.List<QuaviZo.sources.TVToolsResponseCustomerEVW>();
            return li;
        }
        public bool saveMediasI(QuaviZo.sources.TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            if (typeDB == 2)
                return (saveMediasISQL(computer, ref errorT));
            bool rec1 = false;
            return (rec1);
        }
        public int insertMediasI(QuaviZo.sources.TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            if (typeDB == 2)
                return (insertMediasISQL(computer, ref errorT));
            int rec1 = 0;
            return (rec1);
        }
        public List<QuaviZo.sources.TVToolsResponseMediasIEVW> getMediasIList(int status, ref string errorT)
        {
            if (typeDB == 2)
                return (getMediasIListSQL(status, ref errorT));


            List<QuaviZo.sources.TVToolsResponseMediasIEVW> li = new List<QuaviZo.sources.TVToolsResponseMediasIEVW>();
            return (li);
        }
        public List<QuaviZo.sources.TVToolsResponseSubMediasIEVW> chercheBesatLogs(int idME, int idSEI, ref string errorT)
        {
            if (typeDB == 2)
                return (chercheBesatLogsSQL(idME, idSEI, ref errorT));
            if (ok != 1)
                return null;
          
            System.Collections.Generic.List<QuaviZo.sources.TVToolsResponseSubMediasIEVW> ret = new System.Collections.Generic.List<QuaviZo.sources.TVToolsResponseSubMediasIEVW>();

            return (ret);
        }
        public void metBesatLogs(int idME, int idSEI, DateTime dt, int mode, ref string errorT)
        {
            if (typeDB == 1)
                return;
            if (typeDB == 2)
            {
                metBesatLogsSQL(idME, idSEI, dt, mode, ref errorT);
                return;
            }
        }
        public void metBesatInfos(int mode, int idME, int nbreP, int idSEI, int nbreR, ref string errorT)
        {
            if (typeDB == 1)
                return;
            if (typeDB == 2)
            {
                metBesatInfosSQL(mode, idME, nbreP, idSEI, nbreR, ref errorT);
                return;
            }
        }
        public bool chercheBesatInfos(int mode, int idME, ref int nbreP, int idSEI, ref int nbreR, ref string errorT)
        {
            if (typeDB == 2)
                return (chercheBesatInfosSQL(mode, idME, ref nbreP, idSEI, ref nbreR, ref errorT));
            if (ok != 1)
                return (false);
           
            bool ret = false;

            return (ret);
        }
        public System.Collections.Generic.List<QuaviZo.sources.besatResult> chercheBesatInfosFull(int idSEI, System.Collections.Generic.List<int> ids, ref string errorT)
        {
            if (typeDB == 2)
                return (chercheBesatInfosFullSQL(idSEI, ids, ref errorT));
            if (ok != 1)
                return null;
          
            System.Collections.Generic.List<QuaviZo.sources.besatResult> ret = new System.Collections.Generic.List<QuaviZo.sources.besatResult>();




            return (ret);
        }
        public int chercheDiffuseurForCurrentScheduleLevel(int scheduleLevel, ref string name, ref int nbre, ref string errorT)
        {
            if (typeDB == 2)
                return (chercheDiffuseurForCurrentScheduleLevelSQL(scheduleLevel, ref name, ref nbre, ref errorT));

            if (ok != 1)
                return (0);
          


            int ret = 0;




            return (ret);
        }


        public bool extraitMatru(string key, ref string name, ref string var1, ref string var2, ref string var3,
            ref string sv1, ref string sv2, ref string sv3, ref string errorT)
        {
            bool r = false;
            name = "";
            var1 = "";
            var2 = "";
            var3 = "";
            sv1 = "";
            sv2 = "";
            sv3 = "";
            try
            {
                if (key != "")
                {
                    string geted = CryptorEngine.Decrypt(key, true);
                    if ((geted != null) && (geted.Length > 0))
                    {
                        int hpos = geted.LastIndexOf(',');
                        if (hpos != -1)
                        {
                            string s1 = geted.Substring(hpos + 1);
                            uint zResu = ushort.Parse(s1);
                            geted = geted.Substring(0, hpos);

                            uint uResu = calculeHash(geted);
                            if (uResu == zResu)
                            {
                                try
                                {
                                    hpos = geted.IndexOf(',');
                                    if (hpos != -1)
                                    {
                                        if (hpos != 0)
                                            name = geted.Substring(0, hpos);
                                        geted = geted.Substring(hpos + 1);
                                        hpos = geted.IndexOf(',');
                                        if (hpos != -1)
                                        {
                                            if (hpos != 0)
                                                var1 = geted.Substring(0, hpos);
                                            geted = geted.Substring(hpos + 1);
                                            hpos = geted.IndexOf(',');
                                            if (hpos != -1)
                                            {
                                                if (hpos != 0)
                                                    var2 = geted.Substring(0, hpos);
                                                geted = geted.Substring(hpos + 1);
                                                hpos = geted.IndexOf(',');
                                                if (hpos != -1)
                                                {
                                                    if (hpos != 0)
                                                        var3 = geted.Substring(0, hpos);
                                                    geted = geted.Substring(hpos + 1);
                                                    hpos = geted.IndexOf(',');
                                                    if (hpos != -1)
                                                    {
                                                        if (hpos != 0)
                                                            sv1 = geted.Substring(0, hpos);
                                                        geted = geted.Substring(hpos + 1);
                                                        hpos = geted.IndexOf(',');
                                                        if (hpos != -1)
                                                        {
                                                            if (hpos != 0)
                                                                sv2 = geted.Substring(0, hpos);
                                                            sv3 = geted.Substring(hpos + 1);
                                                            r = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    return (r);
                                }
                                catch
                                {
                                    return (r);
                                }
                            }
                            name = "Bad Hash";
                        }
                        else
                            name = "no ',' !!!";
                    }
                    else
                        name = "decrypt problem";
                }
                else
                    name = "no datas";


            }
            catch (Exception e)
            {
                errorT = "Error extraitMatru:" + e.Message.ToString();
            }
            return r;
        }
        public uint calculeHash(string name)
        {
            if ((name == null) || (name.Length == 0))
                return (0);
            uint r = 0;
            int zl = name.Length;
            int zi;
            for (zi = 0; zi < zl; zi++)
                r = r + name[zi];
            return (r);
        }



        public void AjouteDebugSQL(string mess)
        {
            AjouteDebug(mess);
        }

        public bool chargeOptionsSQL(ref string errorT)
        {
            SqlConnection myConnection = null;
            bool rec = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "SELECT * FROM mainOptions;";
                    SqlCommand myCommand1 = new SqlCommand(sql);
                    myCommand1.Connection = myConnection;
                    SqlDataReader myReader = myCommand1.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (myReader.Read() == true)
                    {
                        int zi = 0;
                        for (zi = 0; zi < optionsNumber; zi++)
                        {
                            string t1 = "bufSX" + (zi + 1);

                            if (myReader[t1] != null)
                                bufSX[zi] = myReader[t1].ToString();
                            t1 = "bufVX" + (zi + 1);
                            if (myReader[t1] != null)
                            {
                                string pmt2 = myReader[t1].ToString();
                                bufVX[zi] = myIntParse(pmt2);
                            }
                        }

                        ok = 1;

                        rec = true;
                    }

                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("chargeOptionsSQL error=" + er.Message);
                errorT = er.Message;
            }
            finally
            {
                // Always call Close when done reading.

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return (rec);
        }




        public string ConnectSQL(string myPassword, string myCompany, ref string errorT)
        {
            string result = "0";
            SqlConnection myConnection = null;
            if (ok != 1)
                return result;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql = "SELECT * FROM Companies WHERE (((Companies.Name)=@companyName) AND ((Companies.password)=@companyPassword));";
                    SqlCommand myCommand1 = new SqlCommand(sql);
                    myCommand1.Connection = myConnection;
                    myCommand1.Parameters.AddWithValue("@companyName", myCompany ?? "");
                    myCommand1.Parameters.AddWithValue("@companyPassword", myPassword ?? "");
                    SqlDataReader myReader = myCommand1.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    if (myReader.Read() == true)
                    {
                        result = myReader["companyID"].ToString();
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("ConnectSQL error=" + er.Message);
                errorT = er.Message;
            }
            finally
            {
                // Always call Close when done reading.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return (result);
        }


        public void InsertOrUpdatePPCCommand(QuaviZo.sources.PPCCommand ppc)
        {
            SqlConnection myConnection = null;
            if (ok != 1)
                return;

            ppc.UpdateExtraState();

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    using (SqlCommand upsertCommand = myConnection.CreateCommand())
                    {
                        upsertCommand.CommandText = @"
                    MERGE PPCCommands WITH (HOLDLOCK) AS target
                    USING (VALUES (@PPCID, @EndFlag, @CreatedTime, @StateData)) 
                    AS source (PPCID, EndFlag, CreatedTime, StateData)
                    ON target.PPCID = source.PPCID
                    WHEN MATCHED THEN
                        UPDATE SET 
                            EndFlag = @EndFlag,
                            StateData = @StateData
                    WHEN NOT MATCHED THEN
                        INSERT (PPCID, EndFlag, CreatedTime, StateData)
                        VALUES (@PPCID, @EndFlag, @CreatedTime, @StateData);";

                        upsertCommand.Parameters.AddWithValue("@PPCID", ppc.PPCID);
                        upsertCommand.Parameters.AddWithValue("@EndFlag", ppc.EndFlag);
                        upsertCommand.Parameters.AddWithValue("@CreatedTime", DateTime.UtcNow);
                        upsertCommand.Parameters.AddWithValue("@StateData",
                            (object)SerializeToXml(ppc.Extra) ?? DBNull.Value);

                        upsertCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("InsertOrUpdatePPCCommand error:" + er.Message);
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
        }

        public QuaviZo.sources.PPCCommand GetPPCCommand(int ppcId)
        {
            SqlConnection myConnection = null;
            if (ok != 1)
                return null;

            PPCCommand result = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    using (SqlCommand command = myConnection.CreateCommand())
                    {
                        command.CommandText = @"
                    SELECT EndFlag, StateData
                    FROM PPCCommands 
                    WHERE PPCID = @PPCID";

                        command.Parameters.AddWithValue("@PPCID", ppcId);

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                result = new PPCCommand();
                                result.PPCID = ppcId;
                                result.EndFlag = reader.GetInt32(0);

                                if (!reader.IsDBNull(1))
                                {
                                    result.Extra = new PPCCommandExtra();
                                    var extra = DeserializeFromXml<PPCCommandExtra>(reader.GetString(1));
                                    if (extra != null)
                                    {
                                        result.Extra.DeviceIds = extra.DeviceIds;
                                        result.Extra.DeviceStates = extra.DeviceStates;
                                        result.Extra.DeviceMessages = extra.DeviceMessages;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("GetPPCCommand error:" + er.Message);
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

            return result;
        }

        public void DeletePPCCommand(int ppcId)
        {
            SqlConnection myConnection = null;
            if (ok != 1)
                return;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    using (SqlCommand command = myConnection.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM PPCCommands WHERE PPCID = @PPCID";
                        command.Parameters.AddWithValue("@PPCID", ppcId);
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("DeletePPCCommand error: " + er.Message);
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
        }
        private string SerializeToXml<T>(T obj)
        {
            if (obj == null) return null;
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                using (var writer = new System.IO.StringWriter())
                {
                    serializer.Serialize(writer, obj);
                    return writer.ToString();
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("SerializeToXml error:" + er.Message);
                return null;
            }
        }

        private T DeserializeFromXml<T>(string xml) where T : class
        {
            if (string.IsNullOrEmpty(xml)) return null;
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                using (var reader = new System.IO.StringReader(xml))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("DeserializeFromXml error:" + er.Message);
                return null;
            }
        }

        public void InsertOrUpdateMasterDBVersion(int versionId, int count, int currentValue)
        {
            SqlConnection myConnection = null;
            if (ok != 1)
                return;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    using (SqlCommand upsertCommand = myConnection.CreateCommand())
                    {
                        upsertCommand.CommandText = @"
                        MERGE MasterDBVersions WITH (HOLDLOCK) AS target
                        USING (VALUES (@VersionId, @Count, @CurrentValue, @LastUpdateTime)) 
                        AS source (VersionId, Count, CurrentValue, LastUpdateTime)
                        ON target.VersionId = source.VersionId
                        WHEN MATCHED THEN
                            UPDATE SET 
                                Count = @Count,
                                CurrentValue = @CurrentValue,
                                LastUpdateTime = @LastUpdateTime
                        WHEN NOT MATCHED THEN
                            INSERT (VersionId, Count, CurrentValue, LastUpdateTime)
                            VALUES (@VersionId, @Count, @CurrentValue, @LastUpdateTime);";

                        upsertCommand.Parameters.AddWithValue("@VersionId", versionId);
                        upsertCommand.Parameters.AddWithValue("@Count", count);
                        upsertCommand.Parameters.AddWithValue("@CurrentValue", currentValue);
                        upsertCommand.Parameters.AddWithValue("@LastUpdateTime", DateTime.UtcNow);

                        upsertCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception er)
            {
                AjouteDebugSQL("InsertOrUpdateMasterDBVersion error:" + er.Message);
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
        }
    }
}
