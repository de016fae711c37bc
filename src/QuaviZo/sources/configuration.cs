using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// Web settings read from config.xml (root element configuration). load returns the loaded
    /// settings and leaves error "" on success; on failure error says why and this instance is
    /// returned.
    /// </summary>
    public class configuration
    {
        [XmlIgnore]
        public string error = "";
        public string TVToolsDir;
        public string mediasDir;
        public string mediasURL;
        public string tvslideDir;
        public string tvtslideURL;
        public string applicationDir;
        public string secretKey;
        public string pfxName;
        public string audience;
        public string issuer;

        public configuration load(string path)
        {
            error = "";
            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    return (configuration)new XmlSerializer(typeof(configuration)).Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message + (ex.InnerException != null ? " " + ex.InnerException.Message : "");
                return this;
            }
        }
    }

    /// <summary>
    /// Server settings read from configNv.xml in the program's folder by the constructor itself;
    /// with no file, or no such element, a value stays empty.
    /// </summary>
    public class configNv
    {
        public string logfile, TVToolsPath, UploadPath, DatabasePath, MediasPath, TVTSlidePath;
        public string debugSendState2, synchroAll, debugSynchro, searchIP;
        public bool DebugMode;

        public configNv()
        {
            XElement root = null;
            try
            {
                root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "configNv.xml")).Root;
            }
            catch
            {
            }
            Func<string, string> v = name => (string)root?.Element(name) ?? "";
            logfile = v("logfile");
            TVToolsPath = v("TVToolsPath");
            UploadPath = v("UploadPath");
            DatabasePath = v("DatabasePath");
            MediasPath = v("MediasPath");
            TVTSlidePath = v("TVTSlidePath");
            debugSendState2 = v("debugSendState2");
            synchroAll = v("synchroAll");
            debugSynchro = v("debugSynchro");
            searchIP = v("searchIP");
            DebugMode = v("DebugMode").Trim().ToLower() == "true";
        }
    }

    /// <summary>
    /// General parameters stored as XML (licences.xml); load gives null when the file cannot be read.
    /// </summary>
    public class GeneralParams
    {
        public string command6 = "";

        public GeneralParams load(string filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    return (GeneralParams)new XmlSerializer(typeof(GeneralParams)).Deserialize(sr);
                }
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Options of prive\QuaviZoOptions.xml; typeBase 2 means SQL, sqlName and sqlOptions are encrypted.
    /// </summary>
    public class TVTOptions
    {
        public int typeBase;
        public string sqlName = "";
        public string sqlOptions = "";
        public string sqlPrefix = "";
    }

    public class TVTServiceLicence
    {
        public int level;
        public int nbre;
    }

    public class synchroInfoMaster
    {
        public List<synchroInfo> syncl = new List<synchroInfo>();
    }

    public class synchroInfo
    {
        public string name;
        public List<synchroInfoOne> sol = new List<synchroInfoOne>();
    }

    public class synchroInfoOne
    {
        public DateTime dts;
        public int ids;
    }

    public class ClientState
    {
        public int type;
        public string etat;
        public string etatError;
        public string etatDownload;
        public int ClientID;
    }

    public class PPCState
    {
    }

    public class ClientSynchroHead
    {
    }

    public class synchronizeClass
    {
    }

    public class helper
    {
    }

    public class TVTUser
    {
    }

    public class TVTBookingElt
    {
    }

    /// <summary>
    /// One row of MasterDBVersions: its Count and CurrentValue columns.
    /// </summary>
    public class MasterDBVersion
    {
        public int Count;
        public int CurrentValue;

        public MasterDBVersion(int count, int currentValue)
        {
            Count = count;
            CurrentValue = currentValue;
        }
    }
}
