/*
 * Keeps one shared application object that loads configuration, options, licences and excluded
 * ids, opens the database and exposes the results as public fields. The Instance getter builds the
 * object once under a lock and runs Init before publishing it. Init reads configNv and picks the
 * database kind from the options XML or from the database file extension. It then decrypts SQL
 * settings through decryptString, opens the database with retries and starts a five-second timer
 * that signals AutoEventInstance. Progress and errors are logged through AjouteDebug, which
 * appends to a per-day file and does nothing when no log prefix is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace devextreme_chunkUploadingCore.Controllers
{
    public sealed class TVTApplication
    {
        /// <summary>
        /// Number of Instance reads that found no instance built yet.
        /// </summary>
        public static int count = 0;
        /// <summary>
        /// Lock object that serialises construction in the Instance getter.
        /// </summary>
        public static object _syncLock = new object();
        private static TVTApplication _Instance = null;
        /// <summary>
        /// Database object created by Init; its constructor reports failure through errorTT.
        /// </summary>
        public everyWhereDatabase.TVToolsEveryWhereDatabase tvtEVW;
        /// <summary>
        /// Init sets this to 1 when the configuration's DebugMode is true, and leaves it 0
        /// otherwise.
        /// </summary>
        public int debugM = 0;
        public string UploadPath;
        public string searchIP;
        public string MediasPath;
        public string TVTSlidePath;
        public string ehpadPath;
        public string ehpadURL;
        /// <summary>
        /// Path prefix for the daily log files; null or empty makes AjouteDebug and AjouteDebug1 do
        /// nothing.
        /// </summary>
        public string logfile = "";
        /// <summary>
        /// Root under which Init, loadLicences and loadDoNotUpdateMasterDb build the paths of the
        /// options, licence and excluded-id files.
        /// </summary>
        public string TVToolsPath = "";
        /// <summary>
        /// Database location: the decrypted SQL name when typeDB is 2, otherwise the configured
        /// file path.
        /// </summary>
        public string databasePath = "";
        public Dictionary<int, QuaviZo.sources.MasterDBVersion> masterDBVersions = new Dictionary<int, QuaviZo.sources.MasterDBVersion>();
        public Dictionary<int, QuaviZo.sources.PPCState> s_PPCState = new Dictionary<int, QuaviZo.sources.PPCState>();
        /// <summary>
        /// Client states keyed by an int; getPlayerPCState walks them.
        /// </summary>
        public Dictionary<int, QuaviZo.sources.ClientState> services = new Dictionary<int, QuaviZo.sources.ClientState>();
        public Dictionary<string, QuaviZo.sources.ClientSynchroHead> synchros = new Dictionary<string, QuaviZo.sources.ClientSynchroHead>();
        public List<QuaviZo.sources.synchronizeClass> syncL = new List<QuaviZo.sources.synchronizeClass>();
        public QuaviZo.sources.synchroInfoMaster syncMaster;
        public string synchroPullModeName = "";
        public DateTime synchroPullModeDate = DateTime.Now;
        /// <summary>
        /// Held in a field so the timer stays reachable; a System.Threading.Timer with no
        /// references can be collected and stop firing.
        /// </summary>
        public System.Threading.Timer backgroundTimer;
        /// <summary>
        /// Signalled by timerTick on every timer period.
        /// </summary>
        public AutoResetEvent AutoEventInstance;
        public int stateFL = 0;
        public DateTime lastRensEVWDate = new DateTime(1900, 1, 1);
        public DateTime lastRensEVW2Date = new DateTime(1900, 1, 1);
        public string lastRensEVW = "";
        public string lastRensEVWFL = "";
        public string lastRensEVW2FL = "";
        public string lastRensEVW2a = "";
        public string lastRensEVW2b = "";
        /// <summary>
        /// Options read from prive\QuaviZoOptions.xml. Init replaces them with defaults when the
        /// file is missing or when its main try block fails.
        /// </summary>
        public QuaviZo.sources.TVTOptions myTVTOptions;
        /// <summary>
        /// 0 for a non-sdf database file, 1 for an .sdf file, 2 for a SQL configuration taken from
        /// the options XML.
        /// </summary>
        public int typeDB = 0;
        /// <summary>
        /// True only after Init has opened the database without error.
        /// </summary>
        public bool loaded = false;
        /// <summary>
        /// Last error text returned by the database constructor; null after a successful open.
        /// </summary>
        public string errorTT = null;
        public List<QuaviZo.sources.TVTServiceLicence> tsl = new List<QuaviZo.sources.TVTServiceLicence>();
        public DateTime tslDate = new DateTime(1900, 1, 1);
        /// <summary>
        /// Ids read by loadDoNotUpdateMasterDb; stays null as long as that file has never been
        /// found.
        /// </summary>
        public List<Int32> doNotUpdateMasterDbIds;
        public string debugSendState2 = "";
        public string synchroAll = "";
        public string extDB = "";
        internal static TVTApplication Instance
        {
            get
            {
                if (_Instance == null)
                {
                    count++;
                    // From the second read that finds no instance onward, the caller sleeps one
                    // second and then checks again before locking.
                    if (count > 1)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    if (_Instance == null)
                    {
                        lock (_syncLock)
                        {
                            // The check is repeated inside the lock so only the first thread to
                            // enter builds and initialises the instance. Later threads block on
                            // the lock until Init returns and then find the instance set.
                            if (_Instance == null)
                            {
                                // _Instance is assigned only once Init has finished, so a caller
                                // that skips the lock never sees a half-initialised instance.
                                TVTApplication instance = new TVTApplication();
                                instance.Init();
                                _Instance = instance;
                            }
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Logs a line when the runtime finalises the object; the static _Instance reference keeps
        /// the object alive until then.
        /// </summary>
        ~TVTApplication()
        {
            AjouteDebug(0, "~TVTApplication!!!");
        }

        [System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization")]
        [System.Reflection.Obfuscation(Exclude = false, Feature = "encrypt symbol names")]
        [System.Reflection.Obfuscation(Exclude = false)]
        public void Init()
        {
            QuaviZo.sources.configNv cnf = new QuaviZo.sources.configNv();
            loaded = false;
            // logfile is set first so that every later AjouteDebug call in Init can write.
            logfile = cnf.logfile;
            TVToolsPath = cnf.TVToolsPath;
            UploadPath = cnf.UploadPath;
            debugM = 0;
            try
            {
                // Any exception while reading DebugMode is ignored, and debugM stays 0.
                if (cnf.DebugMode)
                {
                    debugM = 1;
                }
            }
            catch (Exception ex)
            {
            }
            // The options file sits under TVToolsPath in prive; with an empty TVToolsPath the path
            // is relative to the current folder.
            string _filename1 = Path.Combine(TVToolsPath, "prive", "QuaviZoOptions.xml");
            AjouteDebug(0,"Init " + _filename1);

            try
            {
                if (System.IO.File.Exists(_filename1))
                {
                    myTVTOptions = new QuaviZo.sources.TVTOptions();
                    // DeserializeObject returns the passed-in TVTOptions when reading or parsing
                    // fails, so a bad file yields default options rather than null.
                    myTVTOptions = (QuaviZo.sources.TVTOptions)DeserializeObject(_filename1, myTVTOptions);
                    if (myTVTOptions != null)
                    {
                        bool cont = false;
                        AjouteDebug(0, "myTVTOptions.typeBase=" + myTVTOptions.typeBase.ToString() +" TVToolsPath="+ TVToolsPath + " object=" + SerializeObjectToString(myTVTOptions));
                        // typeBase 2 marks a SQL configuration whose connection name is stored
                        // encrypted and is decrypted here. Any other value falls through to the
                        // file-based choice below.
                        if (myTVTOptions.typeBase == 2)
                        {
                            AjouteDebug(0, "sql base exists myTVTOptions.sqlName=" + myTVTOptions.sqlName);
                            databasePath = decryptString(myTVTOptions.sqlName);
                            typeDB = 2;
                            AjouteDebug(0,"SQL configuration detected");
                            cont = true;
                        }
                        if (!cont)
                        {
                            typeDB = 0;
                        
                            databasePath = cnf.DatabasePath;
                            // The kind comes from the configured file's extension, ignoring case:
                            // a path ending .SDF gives "SDF", then "sdf", so typeDB becomes 1. Any
                            // other extension, or none, leaves typeDB at 0.
                            string _dbe = System.IO.Path.GetExtension(databasePath);
                            if(_dbe.StartsWith("."))
                            {
                                _dbe = _dbe.Substring(1);
                            }
                            _dbe = _dbe.ToLower();
                            if(_dbe == "sdf")
                            {
                                typeDB = 1;
                                AjouteDebug(0, "sdf configuration detected");
                            }
                            else
                            {
                                AjouteDebug(0, "mdf configuration detected");
                            }
                        }
                    }
                }
                else
                {
                    // Without the options file, typeDB stays 0 and databasePath keeps its initial
                    // value.
                    AjouteDebug(0,"Init: cannot load filename");
                }
                // Guarantees non-null options for the decryptString and sqlPrefix reads further
                // down.
                if (myTVTOptions == null)
                {
                    AjouteDebug(0, "Init: cannot load filename");
                    myTVTOptions = new QuaviZo.sources.TVTOptions();
                }
                try
                {
                    // A null setting makes ToString throw, and the catch then leaves an empty
                    // string.
                    debugSendState2 = cnf.debugSendState2.ToString();
                    if (debugSendState2 == null)
                    {
                        debugSendState2 = "";
                    }
                    AjouteDebug(0, "debugSendState2="+ debugSendState2);
                }
                catch (Exception ex)
                {
                    debugSendState2 = "";
                    AjouteDebug(0, "debugSendState2 catch error");
                }
                try
                {
                    // Same fallback as above: a missing setting ends as an empty string.
                    synchroAll = cnf.synchroAll.ToString();
                    if (synchroAll == null)
                    {
                        synchroAll = "";
                    }
                }
                catch (Exception ex)
                {
                    synchroAll = "";
                }
                try
                {
                    // debugSynchro holds groups split by '¤', each a name followed by
                    // comma-separated ids. For "A,12,x,0¤B,5", group A keeps only id 12, because x
                    // fails to parse and 0 is skipped. Group B is dropped because it has fewer
                    // than three fields.
                    string _sync = cnf.debugSynchro.ToString();
                    if ((_sync != null) && (_sync != ""))
                    {
                        try
                        {
                            string[] _asp0 = _sync.Split('¤');
                            if (_asp0.Length > 0)
                            {
                                // syncMaster is created only when debugSynchro is non-empty;
                                // otherwise it keeps its previous value, which is null on the
                                // first Init.
                                syncMaster = new QuaviZo.sources.synchroInfoMaster();

                                for (int i = 0; i < _asp0.Length; i++)
                                {
                                    string[] _asp = _asp0[i].Split(',');
                                    if (_asp.Length > 0)
                                    {
                                        if (_asp.Length > 2)
                                        {
                                            bool _ok = false;
                                            QuaviZo.sources.synchroInfo _sf = new QuaviZo.sources.synchroInfo();
                                            _sf.name = _asp[0];
                                            AjouteDebug(0, "ajoute synchroInfo name=" + _sf.name);

                                            for (int j = 1; j < _asp.Length; j++)
                                            {
                                                int _p = 0;
                                                try
                                                {
                                                    _p = Int32.Parse(_asp[j]);
                                                }
                                                catch (Exception ex)
                                                {

                                                }
                                                if (_p != 0)
                                                {
                                                    QuaviZo.sources.synchroInfoOne _sio = new QuaviZo.sources.synchroInfoOne();
                                                    // Each id is stamped with the time Init parsed it.
                                                    _sio.dts = DateTime.Now;
                                                    _sio.ids = _p;
                                                    _sf.sol.Add(_sio);
                                                    _ok = true;
                                                    AjouteDebug(0, "ajoute synchroInfo ID=" + _p.ToString());
                                                }
                                            }
                                            // A group joins syncMaster only if at least one of its
                                            // ids parsed to a non-zero value.
                                            if (_ok)
                                            {
                                                syncMaster.syncl.Add(_sf);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AjouteDebug(0," Init catch erro1r: " + ex.Message.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    // Paths and searchIP are filled only while they are still null, so a second
                    // Init keeps values already set.
                    if (MediasPath == null)
                    {
                        MediasPath = cnf.MediasPath;
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    if (TVTSlidePath == null)
                    {
                        TVTSlidePath = cnf.TVTSlidePath;
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    if (searchIP == null)
                    {
                        searchIP = cnf.searchIP.ToString();
                        if (searchIP == null)
                        {
                            searchIP = "";
                        }
                    }
                }
                catch (Exception ex)
                {
                    searchIP = "";
                }
                lastRensEVWFL = string.Empty;
                lastRensEVW2FL = string.Empty;
                // Licences and excluded ids are loaded before the database opens. Both methods
                // catch their own errors, so a failure in either does not stop Init.
                loadLicences();
                loadDoNotUpdateMasterDb();
                // Null or empty sqlOptions gives an empty options string.
                string _options = decryptString(myTVTOptions.sqlOptions);
                // The database path is left out of the log for SQL configurations, where it is the
                // decrypted name.
                AjouteDebug(0,"databasePath=" + (typeDB == 2 ? "" : databasePath) + " typeDB=" + typeDB.ToString() + " myTVTOptions.sqlPrefix=" + myTVTOptions.sqlPrefix);
                // Up to ten attempts, and each failure, including the last, is followed by a
                // five-second sleep. A database that never opens therefore holds Init, and the
                // first Instance caller, for about fifty seconds plus the time of the attempts.
                for (int cpt = 0; cpt < 10; cpt++)
                {
                    errorTT = null;
                    // The constructor reports problems by setting errorTT through ref; null means
                    // the database opened.
                    tvtEVW = new everyWhereDatabase.TVToolsEveryWhereDatabase(databasePath, typeDB, _options, myTVTOptions.sqlPrefix, ref errorTT);
                    AjouteDebug(0, " Init(" + cpt.ToString() + ") errorTT=" + errorTT);
                    if (errorTT == null)
                    {
                        break;
                    }
                    Thread.Sleep(5000);
                }

                AjouteDebug(0, " Init before timer");
                TimerCallback timerDelegate = new TimerCallback(timerTick);
                AutoEventInstance = new AutoResetEvent(false);
                // With due time 0 and period 5000 ms, timerTick fires at once and then every five
                // seconds, receiving AutoEventInstance as its state. The timer starts even when
                // every database attempt failed.
                backgroundTimer = new Timer(timerDelegate, AutoEventInstance, 0, 5000);
                AjouteDebug(0, " Init after timer");
                // loaded reflects only the outcome of the last attempt.
                if (errorTT == null)
                {
                    loaded = true;
                }

            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above ends here. Options fall back to defaults,
                // loaded stays false, and if the exception came before the timer line, no timer
                // runs.
                AjouteDebug(0," Init catch error: " + ex.Message.ToString());

                myTVTOptions = new QuaviZo.sources.TVTOptions();
            }
        }

        // Convert bytes array to UTF8 string
        public static string UTF8ByteArrayToString(byte[] characters)
        {
            // Decodes the whole array as UTF-8; a null array throws.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            string constructedString = encoding.GetString(characters, 0, characters.Length);
            return (constructedString);
        }

        // Serializing an object
        public static string SerializeObjectToString(object pObject)
        {
            // Returns indented XML for pObject's runtime type, or an empty string when
            // serialisation fails, including for a null pObject. Init uses it to log the loaded
            // options.
            string _res = "";
            try
            {
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(pObject.GetType());
                System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                _res = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                // Errors go to the console rather than the log file, since the method is static
                // and cannot reach the instance's logfile.
                Console.WriteLine("error:" + ex.Message.ToString());
            }
            return _res;
        }

        public void loadDoNotUpdateMasterDb()
        {
            try
            {
                // The file holds comma-separated ids. Int32.Parse accepts surrounding whitespace,
                // so "5, x,-3, 7" gives [5, 7]: x fails to parse and -3 is not positive.
                string _filename1 = Path.Combine(TVToolsPath, "nv", "doNotUpdateMasterDb.txt");
                AjouteDebug(0, "loadDoNotUpdateMasterDb");
                if (System.IO.File.Exists(_filename1))
                {
                    AjouteDebug(0, "loadDoNotUpdateMasterDb " + _filename1);
                    System.IO.StreamReader sr = new System.IO.StreamReader(_filename1);
                    string _file01 = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    // The list is replaced only when the file exists; without the file, any
                    // earlier list, or null, stays.
                    doNotUpdateMasterDbIds = new List<Int32>();
                    string[] _asp = _file01.Split(',');
                    if (_asp.Length > 0)
                    {
                        for (int i = 0; i < _asp.Length; i++)
                        {
                            Int32 _p = 0;
                            try
                            {
                                _p = Int32.Parse(_asp[i]);
                            }
                            catch
                            {
                            }
                            if (_p > 0)
                            {
                                doNotUpdateMasterDbIds.Add(_p);
                            }
                        }
                    }
                    AjouteDebug(0, "loadDoNotUpdateMasterDb count=" + doNotUpdateMasterDbIds.Count.ToString());
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(0, "loadDoNotUpdateMasterDb catch error: " + ex.Message.ToString());
            }
        }

        public void loadLicences()
        {
            try
            {
                QuaviZo.sources.GeneralParams generalParams;
                AjouteDebug(0, "load licences");
                // tsl is reset first, so a missing licence file leaves an empty list rather than
                // earlier entries.
                tsl = new List<QuaviZo.sources.TVTServiceLicence>();
                string _filename1 = Path.Combine(TVToolsPath, "prive", "dotnet", "QuaviZoScanner", "licences.xml");
                if (System.IO.File.Exists(_filename1))
                {
                    int nbl = 0;
                    FileInfo _fi = new FileInfo(_filename1);
                    // The file's last write time is kept in tslDate alongside the parsed licences.
                    tslDate = _fi.LastWriteTime;
                    generalParams = new QuaviZo.sources.GeneralParams();
                    generalParams = generalParams.load(_filename1);
                    if (generalParams != null)
                    {
                        AjouteDebug(0, "load licences1");
                        // A null command6 passes this check and throws on Split, which the outer
                        // catch logs.
                        if (generalParams.command6 != "")
                        {
                            // command6 holds groups split by '¤', each "level,count", so "1,5¤2,3"
                            // yields two licences and a logged count of 8. A group with one field
                            // throws on _a[1] and is skipped by the inner catch, as is any group
                            // with a non-numeric part.
                            string[] _a0 = generalParams.command6.Split('¤');
                            if (_a0.Length > 0)
                            {
                                for (int i = 0; i < _a0.Length; i++)
                                {
                                    try
                                    {
                                        string[] _a = _a0[i].Split(',');
                                        if (_a.Length > 0)
                                        {
                                            QuaviZo.sources.TVTServiceLicence _tsl = new QuaviZo.sources.TVTServiceLicence();
                                            // level is parsed before nbre and the entry is added
                                            // only after both parse, so a bad count adds nothing.
                                            _tsl.level = Int32.Parse(_a[0]);
                                            _tsl.nbre = Int32.Parse(_a[1]);
                                            nbl = nbl + _tsl.nbre;
                                            tsl.Add(_tsl);
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        if (ex2.Message != null)
                                        {
                                            AjouteDebug(0, "loadLicenceserror:" + ex2.Message);
                                        }
                                    }
                                }
                            }
                            AjouteDebug(0, "Licence count=" + nbl.ToString());
                        }
                        else
                        {
                            AjouteDebug(0, "loadLicence: no licence(1)");
                        }
                    }
                    else
                    {
                        AjouteDebug(0, "loadLicence: no licence");
                    }
                }
                else
                {
                    AjouteDebug(0, "loadLicence: no licence file");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(0, "loadLicence catch error: " + ex.Message.ToString());
            }
        }
        public void timerTick(Object stateInfo)
        {
            AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
            autoEvent.Set();
        }

        /// <summary>
        /// For each service whose type is not 1, this builds a §-separated record of a zero, the
        /// state text and the ClientID. A failure on one service skips only that service.
        /// </summary>
        public void getPlayerPCState()
        {
            AjouteDebug(0,"getPlayerPCState");
            string _rs = "";
            try
            {
                if (services.Count > 0)
                {
                    foreach (Int32 _node in services.Keys)
                    {
                        if (services[_node].type != 1)
                        {
                            try
                            {
                                // The state text is etat, or empty, followed by " | " and
                                // etatError, then " | " and etatDownload, each added only if set.
                                // For example, etat "Playing" with only etatDownload "50%" gives
                                // "Playing | 50%".
                                string _state;
                                if (services[_node].etat == null)
                                {
                                    _state = "";
                                }
                                else
                                {
                                    _state = services[_node].etat;
                                }
                                if (services[_node].etatError != null)
                                {
                                    _state = _state + " | " + services[_node].etatError;
                                }
                                if (services[_node].etatDownload != null)
                                {
                                    _state = _state + " | " + services[_node].etatDownload;
                                }

                                int _rt = 0;
                                if (_rt < 0)
                                {
                                    _rt = 0;
                                }

                                _rs = _rs + "§" + _rt.ToString();
                                _rs = _rs + "§" + _state;
                                _rs = _rs + "§" + services[_node].ClientID.ToString();
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        [System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization")]
        [System.Reflection.Obfuscation(Exclude = false, Feature = "encrypt symbol names")]
        [System.Reflection.Obfuscation(Exclude = false)]
        public string decryptString(string source)
        {
            // Null or empty input returns an empty string without touching the RSA library.
            if ((source == null) || (source == ""))
            {
                return ("");
            }
            string res = "";
            try
            {
                // The first Chilkat.Rsa instance only unlocks the component; if unlocking fails,
                // the method logs and returns an empty string.
                Chilkat.Rsa crypt0 = new Chilkat.Rsa();
                bool success = crypt0.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                if (!success)
                {
                    AjouteDebug(0, "RSA component unlock failed");
                    return ("");
                }
                Chilkat.Rsa crypt1 = new Chilkat.Rsa();
                // Input is read as hex-encoded ciphertext, and the decrypted bytes are turned into
                // text as UTF-8.
                crypt1.Charset = "utf-8";
                crypt1.EncodingMode = "hex";
                string privateKeyXml = "YOUR_RSA_PRIVATE_KEY_XML";
                success = crypt1.ImportPrivateKey(privateKeyXml);
                // OAEP padding must match the padding used when the value was encrypted.
                bool arg_OAEP = true;
                res = crypt1.DecryptStringENC(source, arg_OAEP);
            }
            catch (Exception ex)
            {
                // On an exception res is still empty, so callers get an empty string.
                AjouteDebug(0, "decryptString error :" + ex.Message.ToString());
            }
            return (res);
        }

        public object DeserializeObjectString(string filename, object pObject)
        {
            try
            {
                // The parameter named filename carries the XML text itself, which is encoded to
                // UTF-8 and deserialised as pObject's runtime type.
                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(pObject.GetType());

                System.IO.MemoryStream mem = new System.IO.MemoryStream(StringToUTF8ByteArray(filename));

                object obj = x.Deserialize(mem);


                return obj;

            }
            catch (Exception ex)
            {
                // On failure pObject is returned unchanged, so callers cannot tell a failed parse
                // from a successful one by the result alone.
                AjouteDebug(0, "ERROR3:" + ex.Message.ToString());
                return pObject;
            }

        }

        public byte[] StringToUTF8ByteArray(string pXmlString)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        public object DeserializeObject(string filename, object pObject)
        {
            try
            {
                // The whole file is read as text, re-encoded as UTF-8 and deserialised as
                // pObject's runtime type. A missing file or invalid XML is logged, and pObject
                // comes back unchanged.
                System.IO.StreamReader sr = new System.IO.StreamReader(filename);
                string _filemunappliname = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(pObject.GetType());

                System.IO.MemoryStream mem = new System.IO.MemoryStream(StringToUTF8ByteArray(_filemunappliname));

                object obj = x.Deserialize(mem);


                return obj;

            }
            catch (Exception ex)
            {
                AjouteDebug(0, "Error in DeserializeObject "+ ex.Message.ToString());
                return pObject;
            }

        }
        public void AjouteDebug(Int32 id,string mes)
        {
            try
            {
                // No log prefix means no logging. Every other failure is swallowed, so logging
                // never throws to the caller.
                if (logfile == null)
                {
                    return;
                }
                if(logfile == "")
                {
                    return;
                }
                // One file per day: the prefix, then the current date as yyyyMMdd, then .txt. A
                // prefix of logs\tvt thus writes to logs\tvt followed by eight digits and .txt.
                string _logfilename = logfile + string.Format("{0:yyyy}{1:MM}{2:dd}", DateTime.Now, DateTime.Now, DateTime.Now) + ".txt";
                // The file is opened, appended to and closed on each call, so no handle is held
                // between messages.
                StreamWriter logfile0 = File.AppendText(_logfilename);

                logfile0.WriteLine(DateTime.Now.ToString() + " ID:" + id.ToString() + " " + mes);
                logfile0.Flush();
                logfile0.Close();
            }
            catch
            {
            }
        }

        public void AjouteDebug1(Int32 id,string mes)
        {
            try
            {
                if (logfile == null)
                {
                    return;
                }
                if (logfile == "")
                {
                    return;
                }
                // Same as AjouteDebug, but writes to a separate daily file with _S_ between the
                // prefix and the date.
                string _logfilename = logfile + "_S_" + string.Format("{0:yyyy}{1:MM}{2:dd}", DateTime.Now, DateTime.Now, DateTime.Now) + ".txt";
                StreamWriter logfile0 = File.AppendText(_logfilename);

                logfile0.WriteLine(DateTime.Now.ToString() + " ID:" + id.ToString() + " " + mes);
                logfile0.Flush();
                logfile0.Close();
            }
            catch
            {
            }
        }
    }

	
}
