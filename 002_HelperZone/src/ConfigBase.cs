/*
 * Holds the application's core settings and converts them to and from two XML forms. The
 * dev-interop document uses the XML_DEV_* names and is handled by getXMLDevInterop and
 * loadFromXMLDevInterop. The config document uses the XML_ITEM_* names and is handled by
 * getXMLConfig and validateConfigFile. Account values have no field here: they pass through to the
 * EduMarketConfig built in each constructor, so that object must exist before accountEdu or
 * edumarketConfig is used. The MID, system ID and random IDs all come from the same steps: hash a
 * string with MurMurHash3, take its absolute value, and map each decimal digit through
 * ARRAY_SECURITY_CODE.
 */
using System;
using System.Security;
using System.Linq;
using System.Xml.Linq;

namespace HelperZone
{
    /// <summary>
    /// APPLICATION CORE CONFIG STANDARD
    /// 
    /// Object CORE , mengatur basis data standard dan wajib digunakan untuk kontrol aplikasi
    /// </summary>
    public sealed class ConfigBase
    {
        #region STATIC COREVAR
        public static string PATH_CORE_CONFIG = "cfg";

        /// <summary>
        /// Element names of the config document. getXMLConfig writes them and validateConfigFile
        /// reads them, so renaming one here means documents that use the old name no longer fill
        /// that field.
        /// </summary>
        private static string XML_CONFIG_ROOT = "config";
        private static string XML_ITEM_ACCOUNT = "account";
        private static string XML_ITEM_SYSTEM_ID = "systemid";
        private static string XML_ITEM_EULA_AGREE = "eula";
        private static string XML_ITEM_MID_EDU = "midedu";
        private static string XML_ITEM_LANG_USED = "lang";
        private static string XML_ACCOUNT_TOKEN = "atok";
        private static string XML_ACCOUNT_TOKEN_TIMESTAMP = "atok_stamp";
        private static string XML_ITEM_ACCOUNT_ATTR_ID = "attraccid";
        private static string XML_ITEM_ACCOUNT_ATTR_NAME = "attraccname";
        private static string XML_ITEM_DYNAMIC_SERVER_ID = "dynsrv";
        private static string XML_ITEM_DYNAMIC_DEVICE_NAME = "dyndevname";
        private static string XML_ITEM_LAB_ID = "labid";

        /// <summary>
        /// Element names of the dev-interop document. Several share their text with the XML_ITEM_*
        /// names (eula, midedu, lang, atok, atok_stamp, labid), but the root and the system ID
        /// names differ, so one form cannot be read as the other.
        /// </summary>
        private static string XML_DEV_ROOT = "configcfg";
        private static string XML_DEV_SYSTEM_ID = "system_id";
        private static string XML_DEV_EULA_AGREE = "eula";
        private static string XML_DEV_MID_EDU = "midedu";
        private static string XML_DEV_CONFIG_FILE = "cfgfile";
        private static string XML_DEV_DB_NAME = "db";
        private static string XML_DEV_DEV_EDU = "devedu";
        private static string XML_DEV_OPENED_ID = "bse_id";
        private static string XML_DEV_LANG_USED = "lang";
        private static string XML_DEV_TOKEN = "atok";
        private static string XML_DEV_TOKEN_START_LIVE = "atok_stamp";
        private static string XML_DEV_LAB_ID = "labid";

        public static int LIMIT_TOKEN_SECONDS = 39600;
        #endregion

        #region Varibale
        private string _openedPlayerID;
        /// <summary>
        /// Both constructors set this to true. Neither XML form carries it, so it is lost in a
        /// round trip through either document.
        /// </summary>
        private bool _openedPlayerContentIsNotSample;

        private string _midEdu;
        private string _systemID;
        private string _dbName;

        private bool _eula_market_agree;

        private string _langUsed;

        private string _deviceId;

        private string _tokenAccount;
        /// <summary>
        /// Written with ToString and read back with long.Parse in both XML forms. It is 0 when no
        /// token is held.
        /// </summary>
        private long _tokenStartLive;

        private string _configFile;

        private string _labID;

        /// <summary>
        /// Created in each constructor with a reference to this object. The accountEdu property
        /// keeps its value here instead of in a field of ConfigBase.
        /// </summary>
        private EduMarketConfig config_market;
        #endregion

        #region Function
        /// <summary>
        /// Chars used in security algoritm
        /// </summary>
        private char[] ARRAY_SECURITY_CODE = new char[] { 'A', 'C', 'L', '3', 'X', 'F', 'Q', '7', 'V', 'J' };

        /// <summary>
        /// Builds the dev-interop document by string concatenation, one child element per field in
        /// a fixed order. A null field becomes an empty element, because concatenating null adds
        /// nothing. The EduMarketConfig values and openedPlayerContentIsNotSample are not included.
        /// </summary>
        public string getXMLDevInterop()
        {
            string xml = "<" + XML_DEV_ROOT + ">";
            xml += "<" + XML_DEV_SYSTEM_ID + ">" + _systemID + "</" + XML_DEV_SYSTEM_ID + ">";
            xml += "<" + XML_DEV_MID_EDU + ">" + _midEdu + "</" + XML_DEV_MID_EDU + ">";
            xml += "<" + XML_DEV_CONFIG_FILE + ">" + _configFile + "</" + XML_DEV_CONFIG_FILE + ">";
            // Stores the flag as "1" or "0", which is the only form loadFromXMLDevInterop turns
            // back into true.
            if (_eula_market_agree)
            {
                xml += "<" + XML_DEV_EULA_AGREE + ">1</" + XML_DEV_EULA_AGREE + ">";
            }
            else
            {
                xml += "<" + XML_DEV_EULA_AGREE + ">0</" + XML_DEV_EULA_AGREE + ">";
            }
            xml += "<" + XML_DEV_DB_NAME + ">" + _dbName + "</" + XML_DEV_DB_NAME + ">";
            xml += "<" + XML_DEV_DEV_EDU + ">" + _deviceId + "</" + XML_DEV_DEV_EDU + ">";
            xml += "<" + XML_DEV_OPENED_ID + ">" + _openedPlayerID + "</" + XML_DEV_OPENED_ID + ">";

            xml += "<" + XML_DEV_LANG_USED + ">" + _langUsed + "</" + XML_DEV_LANG_USED + ">";
            xml += "<" + XML_DEV_TOKEN + ">" + _tokenAccount + "</" + XML_DEV_TOKEN + ">";
            xml += "<" + XML_DEV_TOKEN_START_LIVE + ">" + _tokenStartLive.ToString() + "</" + XML_DEV_TOKEN_START_LIVE + ">";
            xml += "<" + XML_DEV_LAB_ID + ">" + _labID + "</" + XML_DEV_LAB_ID + ">";
            xml += "</" + XML_DEV_ROOT + ">";
            return xml;
        }

        /// <summary>
        /// Fills the fields from a dev-interop document. XElement.Parse throws on malformed XML
        /// before any field is touched. Returns true only when the root name matches XML_DEV_ROOT.
        /// </summary>
        public bool loadFromXMLDevInterop(string xmlData)
        {
            
            bool isCorrect = false;
            //Read xml format
            XElement xmlDataRead = XElement.Parse(xmlData);
            // With another root name it returns false and leaves every field as it was.
            if (xmlDataRead.Name == XML_DEV_ROOT)
            {
                // Each query looks only at direct children of the root. Every match is assigned in
                // turn, so when an element repeats the last one wins. When an element is absent
                // its field keeps its previous value.
                var node1 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_SYSTEM_ID
                            select el;

                foreach (XElement element in node1)
                {
                    _systemID = element.Value;
                }

                var node2 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_MID_EDU
                            select el;

                foreach (XElement element in node2)
                {
                    _midEdu = element.Value;
                }

                var node3 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_CONFIG_FILE
                            select el;

                foreach (XElement element in node3)
                {
                    _configFile = element.Value;
                }

                var node4 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_EULA_AGREE
                            select el;

                foreach (XElement element in node4)
                {
                    // Any text other than exactly "1" means false, so "true" or " 1" also reads as
                    // not agreed.
                    if (element.Value == "1")
                    {
                        _eula_market_agree = true;
                    }
                    else
                    {
                        _eula_market_agree = false;
                    }
                }

                var node5 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_DB_NAME
                            select el;

                foreach (XElement element in node5)
                {
                    _dbName = element.Value;
                }

                var node6 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_DEV_EDU
                            select el;

                foreach (XElement element in node6)
                {
                    _deviceId= element.Value;
                }

                var node7 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_OPENED_ID
                            select el;

                foreach (XElement element in node7)
                {
                    _openedPlayerID = element.Value;
                }

                var node8 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_LANG_USED
                            select el;

                foreach (XElement element in node8)
                {
                    _langUsed = element.Value;
                }

                var node9 = from el in xmlDataRead.Elements()
                            where el.Name == XML_DEV_TOKEN
                            select el;

                foreach (XElement element in node9)
                {
                    _tokenAccount = element.Value;
                }

                var node10 = from el in xmlDataRead.Elements()
                             where el.Name == XML_DEV_TOKEN_START_LIVE
                             select el;

                foreach (XElement element in node10)
                {
                    // long.Parse throws FormatException on empty or non-numeric text. The fields
                    // read above are already updated by then, so a failure here leaves the object
                    // partly loaded.
                    _tokenStartLive = long.Parse(element.Value);
                }

                var node11 = from el in xmlDataRead.Elements()
                             where el.Name == XML_DEV_LAB_ID
                             select el;

                foreach (XElement element in node11)
                {
                    _labID = element.Value;
                }

                // Reached only when the root matches, whatever children were present. Even an
                // empty document with the right root counts as correct.
                isCorrect = true;
            }

            return isCorrect;
        }

        #endregion

        #region Initial
        /// <summary>
        /// Create new configuration by XML data
        /// </summary>
        public ConfigBase(string XMLData, string XMLEdumarketData)
        {
            // The return value is ignored. If the root does not match, the string fields stay
            // null, and langUsed is not set to LANGUAGE_DEFAULT as the parameterless constructor
            // does.
            loadFromXMLDevInterop(XMLData);
            // Built after the load. loadFromXMLDevInterop never touches accountEdu, so the order
            // is harmless here.
            this.config_market = new EduMarketConfig(this, XMLEdumarketData);
            this.openedPlayerContentIsNotSample = true;
            HelperGeneral.log("New ConfigBase created");
        }

        /// <summary>
        /// Create default config
        /// </summary>
        public ConfigBase()
        {
            // Must come first, because the accountEdu setter a few lines below writes through
            // config_market. Moving this line later would throw NullReferenceException.
            this.config_market = new EduMarketConfig(this);
            this.openedPlayerContentIsNotSample = true;
            this.openedPlayerID = "";
            this.accountEdu = "";
            this.midEdu = "";
            this.systemID = "";
            this.configFile = "";
            this.dbName = "";
            this.eulaMarketAgree = false;
            this.devEdu = "";
            // The only string field that does not start empty. It starts at the language pack's
            // default.
            this.langUsed = HelperLangpack.LANGUAGE_DEFAULT;
            this.labID = "";
            this.tokenAccount = "";
            this.tokenStartLive = 0L;
            HelperGeneral.log("New ConfigBase created");
        }

         public string dbName
         {
             get
             {
                 return this._dbName;
             }
             set
             {
                 this._dbName = value;
             }
         }

        public string labID
         {
             get
             {
                 return this._labID;
             }
             set
             {
                 this._labID = value;
             }
         }

         public string langUsed
         {
             get
             {
                 return this._langUsed;
             }
             set
             {
                 this._langUsed = value;
             }
         }

        public bool openedPlayerContentIsNotSample
         {
             get
             {
                 return this._openedPlayerContentIsNotSample;
             }
             set
             {
                 this._openedPlayerContentIsNotSample = value;
             }
         }

         public string openedPlayerID
         {
             get
             {
                 return this._openedPlayerID;
             }
             set
             {
                 this._openedPlayerID = value;
             }
         }

         /// <summary>
         /// Has no backing field in this class. Both get and set go to
         /// config_market.marketUsername, so the value lives in the EduMarketConfig object.
         /// </summary>
         public string accountEdu
         {
             get
             {
                 return this.config_market.marketUsername;
             }
             set
             {
                 this.config_market.marketUsername = value;
             }
         }

         public string midEdu
         {
             get
             {
                 return this._midEdu;
             }
             // Private, so the MID changes only through the constructors, validateConfigFile and
             // the midEduFrom* methods.
             private set
             {
                 this._midEdu = value;
             }
         }
         
         public string devEdu
         {
             get
             {
                 return this._deviceId;
             }
             set
             {
                 this._deviceId = value;
             }
         }

         
         /// <summary>
         /// Read-only, and derived on each read. For example, with accountEdu "u1", devEdu "d1" and
         /// agreement given, it returns "u1@d1". Without agreement it returns "".
         /// </summary>
         public string eduMarketID
         {
             get
             {
                 if (this._eula_market_agree)
                 {
                     return this.accountEdu+"@"+this.devEdu;
                 }
                 return "";
             }
         }

         /// <summary>
         /// Check if this session agree to open the EULA player or not
         /// </summary>
         public bool eulaMarketAgree
         {
             get
             {
                 return this._eula_market_agree;
             }
             set
             {
                 this._eula_market_agree = value;
             }
         }

         public string systemID
         {
             get
             {
                 return this._systemID;
             }
             set
             {
                 this._systemID = value;
             }
         }

         public string configFile
         {
             get
             {
                 return this._configFile;
             }
             set
             {
                 this._configFile = value;
             }
         }

         public string tokenAccount
         {
             get
             {
                 return this._tokenAccount;
             }
             set
             {
                 this._tokenAccount = value;
             }
         }

         public long tokenStartLive
         {
             get
             {
                 return this._tokenStartLive;
             }
             set
             {
                 this._tokenStartLive = value;
             }
         }

         public EduMarketConfig edumarketConfig
         {
             get
             {
                 return this.config_market;
             }
         }
        #endregion

        #region Mac Virtualize
        /// <summary>
        /// Generate MID , pengamanan khusus menghindari manipulasi koneksi MAC yang akan kena ban jalratra, tetap di dalam PC
        /// </summary>
        public void midEduFromGeneratedAccount(string mid)
        {
            // In virtual-MID mode it takes the given value unchanged. Otherwise the call does
            // nothing and the current MID stays.
            if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
            {
                midEdu = mid; 
            }
        }

        /// <summary>
        /// Builds a virtual MID from the account and a fresh GUID, then puts prefixSystem in front
        /// of it. It acts only in virtual-MID mode.
        /// </summary>
        public void midEduFromAccount(string account,string prefixSystem)
        {
            if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
            {
                // Trim throws NullReferenceException when account is null. A blank account leaves
                // midEdu unchanged.
                if(account.Trim() != "")
                {
                    string hashed = "";
                    string dataRandom,dataRes;

                    // A new GUID goes into the hashed input on each call, so the same account
                    // gives a different MID every time.
                    dataRandom = System.Guid.NewGuid().ToString();
                    // Math.Abs throws OverflowException if the hash is int.MinValue. Any other
                    // result is a non-negative int, so dataRes holds only the digits 0 to 9.
                    int hashdata = Math.Abs(HelperZone.MurMurHash3.Hash(HelperGeneral.Reverse(account + HelperGeneral.APPLICATION_LEARNING_DATA + dataRandom)));
                    dataRes = hashdata.ToString();
                    HelperGeneral.log("data mid from account for :"+ account + " : " + dataRes);
                    //Start securing algorithim
                    foreach (char singleRes in dataRes)
                    {
                        // Each digit is used as an index into the ten-entry table, so it always
                        // falls in range. For example, a hash of 3071 gives the indexes 3, 0, 7
                        // and 1, which map to "3A7C".
                        int charCode = Convert.ToInt32(singleRes.ToString());
                        hashed += ARRAY_SECURITY_CODE[charCode].ToString();
                    }
                    
                    // With the prefix "P" the example above gives "P3A7C". The prefix is added as
                    // given, with no separator.
                    midEdu = prefixSystem + hashed;
                    HelperGeneral.log("data mid from account result : " + midEdu);
                }
            }
        }

        /// <summary>
        /// Runs only outside the Dratalin system and in virtual-MID mode. Unlike
        /// midEduFromAccount, it stores the raw decimal digits of the hash, with no prefix and no
        /// letter mapping.
        /// </summary>
        public void midEduFromAccountForNonDratalin(string account)
        {
            if (!HelperGeneral.SYSTEM_FOR_DRATALIN)
            {
                if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                {
                    if (account.Trim() != "")
                    {
                        string hashed = "";

                        string dataRandom = System.Guid.NewGuid().ToString();
                        string dataRes = (Math.Abs(HelperZone.MurMurHash3.Hash(HelperGeneral.Reverse(account + HelperGeneral.APPLICATION_LEARNING_DATA + dataRandom)))).ToString();
                        hashed = dataRes;
                        HelperGeneral.log("data mid non dratalin from account for :" + account + " : " + dataRes);

                        // The MID here has no prefix. Because a GUID is mixed in, two calls for
                        // the same account give different values.
                        midEdu = hashed;
                        HelperGeneral.log("data mid non dratalin from account result : " + midEdu);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when virtual-MID mode is off, the opposite of the account-based methods. No
        /// GUID is mixed in, so the hashed input depends only on mac and APPLICATION_LEARNING_DATA.
        /// </summary>
        public void midEduFromMac(string mac, string prefixSystem)
        {
            if (!HelperGeneral.PLAYER_USE_MID_VIRTUAL)
            {
                // A null mac throws on Trim. A blank mac leaves midEdu unchanged.
                if (mac.Trim() != "")
                {
                    string hashed = "";
                    string res;
                    // Same digit-to-letter steps as midEduFromAccount, with the same
                    // OverflowException case for int.MinValue.
                    int hashres = Math.Abs(HelperZone.MurMurHash3.Hash(HelperGeneral.Reverse(mac + HelperGeneral.APPLICATION_LEARNING_DATA)));

                    res = hashres.ToString();
                    HelperGeneral.log("data mid from mac for :" + mac + " : " + res);
                    foreach (char char1 in res)
                    {
                        int charCode = Convert.ToInt32(char1.ToString());
                        hashed += ARRAY_SECURITY_CODE[charCode].ToString();
                    }
                    midEdu = prefixSystem + hashed;
                    HelperGeneral.log("data mid from mac result : " + midEdu);
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads a config document into local variables first and assigns to the object only after
        /// every element has been read and checked. So an exception part-way through leaves the
        /// object unchanged. Returns false without changes when the root is not XML_CONFIG_ROOT.
        /// </summary>
        public bool validateConfigFile(XElement xml)
        {
            bool isValid = false;
            string accountEdu="";
            string systemID = "";
            // A missing eula element counts as not agreed, as on a new device.
            bool eula = false;
            string midData = "";
            string langUsed = HelperLangpack.LANGUAGE_DEFAULT;
            string atok="";
            long atok_time = 0;
            string attrid_account = "";
            string attrname_account = "";
            string dynsrv="";
            string dyndevname="";
            string lab_id = "";

            // The locals above hold the values used for missing elements, such as the default
            // language, a token time of 0 and empty strings.
            if (xml.Name == XML_CONFIG_ROOT)
            {
                var node1 = from el in xml.Elements()
                            where el.Name == XML_ITEM_ACCOUNT
                            select el;
                
                // As in loadFromXMLDevInterop, a repeated element means the last one wins.
                foreach (XElement element in node1)
                {
                    accountEdu = element.Value;
                }

                var node2 = from el in xml.Elements()
                            where el.Name == XML_ITEM_SYSTEM_ID
                           select el;

                foreach (XElement element in node2)
                {
                    systemID = element.Value;
                }

                var node3 = from el in xml.Elements()
                                 where el.Name == XML_ITEM_EULA_AGREE
                                 select el;
                foreach (XElement element in node3)
                {
                    if (element.Value == "1")
                    {
                        eula = true;
                    }
                    else
                    {
                        eula = false;
                    }
                    
                }

                var node4 = from el in xml.Elements()
                            where el.Name == XML_ITEM_MID_EDU
                            select el;

                foreach (XElement element in node4)
                {
                    midData = element.Value;
                }

                var node5 = from el in xml.Elements()
                            where el.Name == XML_ITEM_LANG_USED
                            select el;

                foreach (XElement element in node5)
                {
                    langUsed = element.Value;
                }

                // The check looks up the upper-cased code, but the value kept is the text as
                // written, so "en" passes if "EN" is a key and is stored as "en". An unknown code
                // throws before any field changes.
                if (!HelperLangpack.MAP_LANGUAGE.ContainsKey(langUsed.ToUpper()))
                {
                    throw new Exception("Language data not valid");
                }

                var node6 = from el in xml.Elements()
                            where el.Name == XML_ACCOUNT_TOKEN
                            select el;

                foreach (XElement element in node6)
                {
                    atok = element.Value;
                }

                var node7 = from el in xml.Elements()
                            where el.Name == XML_ACCOUNT_TOKEN_TIMESTAMP
                            select el;

                foreach (XElement element in node7)
                {
                    // long.Parse throws on empty or non-numeric text. Since nothing has been
                    // assigned yet, the object keeps its earlier state.
                    atok_time = long.Parse(element.Value);
                }


                var node8 = from el in xml.Elements()
                            where el.Name == XML_ITEM_ACCOUNT_ATTR_ID
                            select el;

                foreach (XElement element in node8)
                {
                    attrid_account = element.Value ;
                }


                var node9 = from el in xml.Elements()
                            where el.Name == XML_ITEM_ACCOUNT_ATTR_NAME
                            select el;

                foreach (XElement element in node9)
                {
                    attrname_account = element.Value;
                }


                var node10 = from el in xml.Elements()
                            where el.Name == XML_ITEM_DYNAMIC_SERVER_ID
                            select el;

                foreach (XElement element in node10)
                {
                    dynsrv = element.Value;
                }

                try
                {
                    var node11 = from el in xml.Elements()
                                where el.Name == XML_ITEM_DYNAMIC_DEVICE_NAME
                                select el;

                    foreach (XElement element in node11)
                    {
                        dyndevname = element.Value;
                    }
                }catch(Exception)
                { 
                    dyndevname = "-"; 
                }

                // A missing, empty or all-space device name is stored as "-", so deviceAttrname is
                // never blank after this method.
                if(dyndevname.Trim() == "")
                {
                    dyndevname = "-";
                }

                var node12 = from el in xml.Elements()
                             where el.Name == XML_ITEM_LAB_ID
                             select el;

                foreach (XElement element in node12)
                {
                    lab_id = element.Value;
                }

                // The assignments start here. accountEdu and the edumarketConfig values go to the
                // EduMarketConfig object, and midEdu uses its private setter.
                this.systemID = systemID;
                this.accountEdu = accountEdu;
                this.eulaMarketAgree = eula;
                this.midEdu = midData;
                this.langUsed = langUsed;
                this.tokenAccount = atok;
                this.tokenStartLive = atok_time;
                this.edumarketConfig.accountAttrId = attrid_account;
                this.edumarketConfig.accountAttrName = attrname_account;
                this.edumarketConfig.dynamicServerID = dynsrv;
                this.edumarketConfig.deviceAttrname = dyndevname;
                this.labID = lab_id;
                // The token is logged as "***" when one is present, so its value does not reach
                // the log.
                HelperGeneral.log("config file validated account=" + this.accountEdu+" , system ID =" + this.systemID+", tokenAccount=" + (string.IsNullOrEmpty(this.tokenAccount) ? "" : "***")+" , lab ID="+this.labID);

                isValid = true;
                
            }

            return isValid;
        }

        /// <summary>
        /// Generate new system id
        /// </summary>
        public void genNewSystemID()
        {
            // Makes a new system ID from a fresh GUID with the same digit-to-letter steps as the
            // MID methods, but with no prefix.
            string dataRandom, dataRes;
            string hashed="";
            dataRandom = System.Guid.NewGuid().ToString();
            int hashdata = Math.Abs(HelperZone.MurMurHash3.Hash(HelperGeneral.Reverse(dataRandom + HelperGeneral.APPLICATION_LEARNING_DATA)));
            dataRes = hashdata.ToString();
            //Start securing algorithim
            foreach (char singleRes in dataRes)
            {
                int charCode = Convert.ToInt32(singleRes.ToString());
                hashed += ARRAY_SECURITY_CODE[charCode].ToString();
            }
            // Overwrites the current ID. getDBFilenamebase is built from systemID, so calling this
            // also changes the database file name it returns.
            systemID = hashed;
            HelperGeneral.log("data new system ID :" + systemID);
        }

        /// <summary>
        /// The element names and order here must stay in step with validateConfigFile, which reads
        /// this document back. Free-text values are XML-escaped.
        /// </summary>
        public string getXMLConfig()
        {
            // Builds the config document by string concatenation, in the element order that
            // validateConfigFile expects. accountEdu, accountAttrName and deviceAttrname are
            // escaped. The other values are inserted as they are.
            string xml = "<"+XML_CONFIG_ROOT+">";
            xml += "<" + XML_ITEM_ACCOUNT + ">" + SecurityElement.Escape(accountEdu) + "</" + XML_ITEM_ACCOUNT + ">";
            xml += "<" + XML_ITEM_SYSTEM_ID + ">" + systemID  + "</" + XML_ITEM_SYSTEM_ID + ">";
            xml += "<" + XML_ITEM_MID_EDU + ">" + midEdu + "</" + XML_ITEM_MID_EDU + ">";
            
            // Written as "1" or "0". validateConfigFile treats only "1" as agreed.
            if (eulaMarketAgree)
            {
                xml += "<" + XML_ITEM_EULA_AGREE + ">1</" + XML_ITEM_EULA_AGREE + ">";
            }
            else
            {
                xml += "<" + XML_ITEM_EULA_AGREE + ">0</" + XML_ITEM_EULA_AGREE + ">";
            }

            xml += "<" + XML_ITEM_LANG_USED + ">" + langUsed + "</" + XML_ITEM_LANG_USED + ">";

            xml += "<" + XML_ACCOUNT_TOKEN + ">" + tokenAccount + "</" + XML_ACCOUNT_TOKEN + ">";
            // Written as a plain number so that long.Parse in validateConfigFile can read it back.
            xml += "<" + XML_ACCOUNT_TOKEN_TIMESTAMP + ">" + tokenStartLive.ToString() + "</" + XML_ACCOUNT_TOKEN_TIMESTAMP + ">";
            
            xml += "<" + XML_ITEM_ACCOUNT_ATTR_ID +">"
                 + edumarketConfig.accountAttrId + "</" + XML_ITEM_ACCOUNT_ATTR_ID + ">";

            xml += "<" + XML_ITEM_ACCOUNT_ATTR_NAME + ">"
                 + SecurityElement.Escape(edumarketConfig.accountAttrName) + "</" + XML_ITEM_ACCOUNT_ATTR_NAME + ">";

            xml += "<" + XML_ITEM_DYNAMIC_SERVER_ID + ">" +
                    edumarketConfig.dynamicServerID + "</" + XML_ITEM_DYNAMIC_SERVER_ID + ">";

            xml += "<" + XML_ITEM_DYNAMIC_DEVICE_NAME + ">" +
                    SecurityElement.Escape(edumarketConfig.deviceAttrname) + "</" + XML_ITEM_DYNAMIC_DEVICE_NAME + ">";

            xml += "<" + XML_ITEM_LAB_ID+">"+
                    this.labID+"</" + XML_ITEM_LAB_ID + ">";

            xml += "</" + XML_CONFIG_ROOT + ">";
            
            return xml;
        }

        /// <summary>
        /// Get config as array byte
        /// </summary>
        public byte[] getXMLConfigByte()
        {
            // Encoding.UTF8.GetBytes adds no byte-order mark, so the bytes start directly with the
            // root element.
            return System.Text.Encoding.UTF8.GetBytes(this.getXMLConfig());
        }

        /// <summary>
        /// Get dbase sqlite3 filename base( dbase filename without sqlite extention)
        /// </summary>
        public string getDBFilenamebase()
        {
            // The result is the prefix, then the joiner, then the current system ID. With an empty
            // system ID the name ends at the joiner.
            return HelperDB.DB_FLAG_NAME_PREFIX+HelperDB.DB_FLAG_NAME_JOINER+this.systemID;
        }

        /// <summary>
        /// Clears the account name, both account attributes, the token, the token time and the
        /// dynamic server ID. It keeps the system ID, MID, EULA flag, language, lab ID and device
        /// name, so the object can be saved and signed in again on the same device.
        /// </summary>
        public void deauthorizeData()
        {
            this.accountEdu = "";
            this.edumarketConfig.accountAttrId = "";
            this.edumarketConfig.accountAttrName = "";
            this.tokenAccount = "";
            this.tokenStartLive = 0L;

            this.edumarketConfig.accountAttrId = "";
            this.edumarketConfig.accountAttrName = "";
            this.edumarketConfig.dynamicServerID = "";
        }

        /// <summary>
        /// Uses the same steps as genNewSystemID but only returns the result. No field changes, and
        /// each call uses a new GUID, with the same OverflowException case for int.MinValue.
        /// </summary>
        public string genRandomID()
        {
            string hashed="";
            string dataRandom = System.Guid.NewGuid().ToString();
            int hashdata = Math.Abs(HelperZone.MurMurHash3.Hash(HelperGeneral.Reverse(dataRandom + HelperGeneral.APPLICATION_LEARNING_DATA)));
            string dataRes = hashdata.ToString();
            //Start securing algorithim
            foreach (char singleRes in dataRes)
            {
                int charCode = Convert.ToInt32(singleRes.ToString());
                hashed += ARRAY_SECURITY_CODE[charCode].ToString();
            }

            return hashed;
        }


    }
}
