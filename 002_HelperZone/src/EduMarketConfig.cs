/*
 * Keeps a user's market login state and credentials, saves them to a flat XML string and reads
 * them back, and guards a single connection slot shared by threads. Each new instance first takes
 * the defaults from reset(true). The XML constructor then applies any values found in a string
 * that getXMLDevInterop produced earlier. hasEnterMarket decides whether the market session counts
 * as entered, from fields on the shared ConfigBase, this object's account attributes and dynamic
 * server id, and a token age limit. getDratalinConnectionLock pairs a counter, kept under its own
 * lock, with a one-permit semaphore, so each locking call must be matched by exactly one releasing
 * call.
 */
using System;
using System.Security;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Xml.Linq;

namespace HelperZone
{
    public class EduMarketConfig
    {
        //login result message
        public String marketPhase = "";
        public String marketError = "";
        //internals
        private static int MAX_COUNTER_LOCK = 1;
        public int login_connect_error_message;
        public string login_connect_error_api;
        /// <summary>
        /// Holds back every caller of getDratalinConnectionLock after the first. Each constructor
        /// creates it with no permits.
        /// </summary>
        private SemaphoreSlim jalratraWaiter;
        private object dratalinConnectionLock;
        /// <summary>
        /// Counts the current slot holder plus the callers waiting for it. It is read and written
        /// only inside lock(dratalinConnectionLock), and it never goes below zero because a release
        /// decrements it only while it is positive.
        /// </summary>
        private int counterConnectionLock;
        /// <summary>
        /// Guards _is_connecting_to_market, and _already_in_market when accessed through
        /// hasEnterMarket. The other fields are read and written without any lock.
        /// </summary>
        private object marketLock;
        /// <summary>
        /// The shared settings that hasEnterMarket reads for the edu account, the token and the
        /// token start time. Both constructors store the reference they are given, and nothing here
        /// replaces it.
        /// </summary>
        private ConfigBase refBaseConfig;
        /// <summary>
        /// Cleared by every reset and not part of the XML form, so its value never survives a save
        /// and load.
        /// </summary>
        private string _currentCDetailPackage;
        private bool _in_market_view;
        private bool _already_in_market;
        private bool _is_connecting_to_market;
        private bool _connect_canceled;
        private string _last_edu_url = "";
        private string _market_username = "";
        private string _market_password = "";
        private string _market_dyn_server = "";
        /// <summary>
        /// The value -1 means no table. reset restores it, and the XML form stores it as text, so a
        /// saved -1 reads back as -1.
        /// </summary>
        private int _market_table_id = -1;
        private string _unused_download_user = "";
        private string _unused_download_password = "";
        private string _unused_core_user = "";
        private string _unused_core_password = "";
        /// <summary>
        /// Both attribute fields are set to empty by reset(true), and hasEnterMarket treats an
        /// empty id or name as not entered.
        /// </summary>
        private String _accountAttrId;
        private String _accountAttrName;
        /// <summary>
        /// The text "-" stands for no device name. reset(true) sets it, and the XML loader turns a
        /// blank stored name into it, so the field is never blank after either one.
        /// </summary>
        private String _deviceAttrname = "-";
        /// <summary>
        /// Not part of the XML form, so after the XML constructor it still holds true from
        /// reset(true).
        /// </summary>
        private bool _deviceAttrStatusNew;
        //xml dev
        private static String XML_DEV_ROOT = "edumarketcfg";
        private static String XML_DEV_PWD = "edu_pwd";
        private static String XML_DEV_UNAME = "edu_un";
        private static String XML_DEV_IN_MARKET = "in_market";
        private static String XML_DEV_DYN_SERVER = "dyn_id";
        private static String XML_DEV_TABLE_ID = "table_id";
        private static String XML_DEV_LAST_EDU_URL = "last_url";
        private static String XML_DEV_IN_MARKET_VIEW = "in_view";
        private static String XML_DEV_UNUSED_CORE_PWD = "old_cr_pwd";
        private static String XML_DEV_UNUSED_CORE_USER = "old_cr_un";
        private static String XML_DEV_DL_PWD = "old_dl_pwd";
        private static String XML_DEV_DL_USER = "old_dl_un";
        private static String XML_DEV_CON_CANCELED = "conn_cancel";
        private static String XML_DEV_ATTR_ID = "edu_attr_id";
        private static String XML_DEV_ATTR_NAME = "edu_attr_name";
        private static String XML_DEVICE_NAME = "edu_device_name";
        //end internals

        public EduMarketConfig(ConfigBase refConfigBase,string XMLData)
        {
            // Order matters: reset(true) sets every default first, so the XML load changes only
            // the fields whose elements appear in XMLData. A malformed string makes XElement.Parse
            // throw out of the constructor.
            marketLock = new object();
            dratalinConnectionLock = new object();
            refBaseConfig = refConfigBase;
            reset(true);
            counterConnectionLock = 0;
            // The semaphore starts with zero permits and a maximum of one. A waiter in
            // getDratalinConnectionLock blocks until a release call, and a second release before
            // any wait does not add a permit.
            jalratraWaiter = new SemaphoreSlim(0, 1);
            loadFromXMLDevInterop(XMLData);
            HelperGeneral.log("New EduMarketConfig created");
        }
        /// <summary>
        /// Same setup as the XML constructor without the load, so every field holds its reset(true)
        /// default.
        /// </summary>
        public EduMarketConfig(ConfigBase refConfigBase)
        {
            marketLock = new object();
            dratalinConnectionLock = new object();
            refBaseConfig = refConfigBase;
            reset(true);
            counterConnectionLock = 0;
            jalratraWaiter = new SemaphoreSlim(0, 1);
            HelperGeneral.log("New EduMarketConfig created");
        }

        /// <summary>
        /// With includeMarketAccount false, the username, the account attribute id and name, the
        /// device name and the new-device flag are kept, while the password and all session fields
        /// are cleared. Passing true clears everything.
        /// </summary>
        public void reset(bool includeMarketAccount=true)
        {
            _market_password = "";
            _market_dyn_server = "";
            _market_table_id = -1;
            _last_edu_url = "";
            _already_in_market = false;
            _in_market_view = false;
            _unused_core_password = "";
            _unused_core_user = "";
            _unused_download_password = "";
            _unused_download_user = "";
            _connect_canceled = false;
            _currentCDetailPackage = "";

            //this includes username as well, so it breaks user session history
            if (includeMarketAccount)
            {
                _market_username = "";
                _accountAttrId = "";
                _accountAttrName = "";
                _deviceAttrname = "-";
                _deviceAttrStatusNew = true;
            }
        }

        /// <summary>
        /// Returns true only when the root element is named edumarketcfg. Otherwise it returns
        /// false and leaves every field unchanged. Each known child overwrites its field, so a
        /// missing child keeps the current value and, with duplicates, the last one wins. Malformed
        /// XML throws from XElement.Parse.
        /// </summary>
        public bool loadFromXMLDevInterop(String xmlData)
        {
            bool isReady = false;
            XElement xml = XElement.Parse(xmlData);

            // Comparing the XName with a string means the root must have exactly that name and no
            // namespace.
            if (xml.Name == XML_DEV_ROOT)
            {
                // Elements() returns direct children only, so a matching element nested deeper is
                // ignored.
                foreach (XElement nodePwd in xml.Elements().Where(el => el.Name == XML_DEV_PWD))
                {
                    _market_password = nodePwd.Value;
                }
                foreach (XElement nodeUn in xml.Elements().Where(el => el.Name == XML_DEV_UNAME))
                {
                    _market_username = nodeUn.Value;
                }
                foreach (XElement nodeInMarket in xml.Elements().Where(el => el.Name == XML_DEV_IN_MARKET))
                {
                    // Only the exact text "1" gives true; "true", " 1" or an empty element all
                    // give false.
                    if (nodeInMarket.Value == "1")
                        _already_in_market = true;
                    else
                        _already_in_market = false;
                }
                foreach (XElement nodeDYN in xml.Elements().Where(el => el.Name == XML_DEV_DYN_SERVER))
                {
                    _market_dyn_server = nodeDYN.Value;
                }
                foreach (XElement nodeTableID in xml.Elements().Where(el => el.Name == XML_DEV_TABLE_ID))
                {
                    // A stored "-1" parses back to -1. Text such as "" or "abc" makes int.Parse
                    // throw a FormatException, and by then the password, username, in-market flag
                    // and dynamic server fields are already overwritten.
                    _market_table_id = int.Parse(nodeTableID.Value);
                }
                foreach (XElement nodeLastURL in xml.Elements().Where(el => el.Name == XML_DEV_LAST_EDU_URL))
                {
                    _last_edu_url = nodeLastURL.Value;
                }
                foreach (XElement nodeView in xml.Elements().Where(el => el.Name == XML_DEV_IN_MARKET_VIEW))
                {
                    if (nodeView.Value == "1")
                        _in_market_view = true;
                    else
                        _in_market_view = false;
                }
                foreach (XElement nodeCorePwd in xml.Elements().Where(el => el.Name == XML_DEV_UNUSED_CORE_PWD))
                {
                    _unused_core_password = nodeCorePwd.Value;
                }
                foreach (XElement nodeCoreUser in xml.Elements().Where(el => el.Name == XML_DEV_UNUSED_CORE_USER))
                {
                    _unused_core_user = nodeCoreUser.Value;
                }
                foreach (XElement nodeDownloadPwd in xml.Elements().Where(el => el.Name == XML_DEV_DL_PWD))
                {
                    _unused_download_password = nodeDownloadPwd.Value;
                }
                foreach (XElement nodeDownloadUser in xml.Elements().Where(el => el.Name == XML_DEV_DL_USER))
                {
                    _unused_download_user = nodeDownloadUser.Value;
                }
                foreach (XElement nodeConnCanceled in xml.Elements().Where(el => el.Name == XML_DEV_CON_CANCELED))
                {
                    if (nodeConnCanceled.Value == "1")
                        _connect_canceled = true;
                    else
                        _connect_canceled = false;
                }
                foreach (XElement nodeAttrId in xml.Elements().Where(el => el.Name == XML_DEV_ATTR_ID))
                {
                    _accountAttrId = nodeAttrId.Value;
                }
                foreach (XElement nodeAttrName in xml.Elements().Where(el => el.Name == XML_DEV_ATTR_NAME))
                {
                    _accountAttrName = nodeAttrName.Value;
                }
                try
                {
                    foreach (XElement nodeLastDevName in xml.Elements().Where(el => el.Name == XML_DEVICE_NAME))
                    {
                        _deviceAttrname = nodeLastDevName.Value;
                    }

                    // A blank or whitespace-only stored name, including an empty element, becomes
                    // "-".
                    if (_deviceAttrname.Trim() == "")
                    {
                        _deviceAttrname = "-";
                    }

                }
                catch (Exception ex)
                {
                    //old user, dont have the field
                    _deviceAttrname = "-";
                }
                if (_deviceAttrname.Trim() == "")
                {
                    _deviceAttrname = "-";
                }
                isReady = true;
            }
            return isReady;
        }
        /// <summary>
        /// Free-text values (password, names, URL) are XML-escaped, so loadFromXMLDevInterop reads them back.
        /// </summary>
        public String getXMLDevInterop()
        {
            String xmlData = "<" + XML_DEV_ROOT + ">";
            xmlData += "<" + XML_DEV_PWD + ">" + SecurityElement.Escape(_market_password) + "</" + XML_DEV_PWD + ">";
            xmlData += "<" + XML_DEV_UNAME + ">" + SecurityElement.Escape(_market_username) + "</" + XML_DEV_UNAME + ">";
            // This flag is taken from the hasEnterMarket getter, not from _already_in_market.
            // Saving therefore runs that getter's checks and logging, and can itself set
            // _already_in_market to true.
            if (hasEnterMarket)
                xmlData += "<" + XML_DEV_IN_MARKET + ">1</" + XML_DEV_IN_MARKET + ">";
            else
                xmlData += "<" + XML_DEV_IN_MARKET + ">0</" + XML_DEV_IN_MARKET + ">";
            xmlData += "<" + XML_DEV_DYN_SERVER + ">" + _market_dyn_server + "</" + XML_DEV_DYN_SERVER + ">";
            // Written as plain decimal text, for example <table_id>-1</table_id>, which the
            // loader's int.Parse reads back.
            xmlData += "<" + XML_DEV_TABLE_ID + ">" + _market_table_id.ToString() + "</" + XML_DEV_TABLE_ID + ">";
            xmlData += "<" + XML_DEV_LAST_EDU_URL + ">" + SecurityElement.Escape(_last_edu_url) + "</" + XML_DEV_LAST_EDU_URL + ">";
            if (inMarketView)
                xmlData += "<" + XML_DEV_IN_MARKET_VIEW + ">1</" + XML_DEV_IN_MARKET_VIEW + ">";
            else
                xmlData += "<" + XML_DEV_IN_MARKET_VIEW + ">0</" + XML_DEV_IN_MARKET_VIEW + ">";
            xmlData += "<" + XML_DEV_UNUSED_CORE_PWD + ">" + _unused_core_password + "</" + XML_DEV_UNUSED_CORE_PWD + ">";
            xmlData += "<" + XML_DEV_UNUSED_CORE_USER + ">" + _unused_core_user + "</" + XML_DEV_UNUSED_CORE_USER + ">";
            xmlData += "<" + XML_DEV_DL_PWD + ">" + _unused_download_password + "</" + XML_DEV_DL_PWD + ">";
            xmlData += "<" + XML_DEV_DL_USER + ">" + _unused_download_user + "</" + XML_DEV_DL_USER + ">";
            if (_connect_canceled)
                xmlData += "<" + XML_DEV_CON_CANCELED + ">1</" + XML_DEV_CON_CANCELED + ">";
            else
                xmlData += "<" + XML_DEV_CON_CANCELED + ">0</" + XML_DEV_CON_CANCELED + ">";
            xmlData += "<" + XML_DEV_ATTR_ID + ">" + _accountAttrId + "</" + XML_DEV_ATTR_ID + ">";
            xmlData += "<" + XML_DEV_ATTR_NAME + ">" + SecurityElement.Escape(_accountAttrName) + "</" + XML_DEV_ATTR_NAME + ">";
            xmlData += "<" + XML_DEVICE_NAME + ">" + SecurityElement.Escape(_deviceAttrname) + "</" + XML_DEVICE_NAME + ">";
            xmlData += "</" + XML_DEV_ROOT + ">";
            return xmlData;
        }
        public String currentCDetailPackage
        {
            get
            {
                return _currentCDetailPackage;
            }
            set
            {
                _currentCDetailPackage = value;
            }
        }
        public bool inMarketView
        {
            get
            {
                return _in_market_view;
            }
            set
            {
                _in_market_view = value;
            }
        }
        /// <summary>
        /// Both accessors hold marketLock around the field, so threads that read and write the flag
        /// see one another's values. The finally block releases the monitor even if the body
        /// throws.
        /// </summary>
        public bool isConnectingToMarket
        {
            get
            {
                try
                {
                    Monitor.Enter(marketLock);
                    return _is_connecting_to_market;
                }
                finally
                {
                    Monitor.Exit(marketLock);
                }
            }
            set
            {
                try
                {
                    Monitor.Enter(marketLock);
                    _is_connecting_to_market = value;
                }
                finally
                {
                    Monitor.Exit(marketLock);
                }
            }
        }
        /// <summary>
        /// Returns false if any of these is true: the ConfigBase edu account or token is empty, the
        /// token start is not positive, the account attribute id or name read through
        /// refBaseConfig.edumarketConfig is empty, or the dynamic server id is blank. Otherwise it
        /// compares the token's age with ConfigBase.LIMIT_TOKEN_SECONDS. While the token is still
        /// within the limit, it records _already_in_market = true under marketLock and returns
        /// true.
        /// </summary>
        public bool hasEnterMarket
        {
            get
            {
                bool ret = false;
                HelperGeneral.log("data has enter market acc edu : " + refBaseConfig.accountEdu);
                // Only "***" or an empty string is logged for the token, never the token itself.
                HelperGeneral.log("data has enter market token acc : " + (string.IsNullOrEmpty(refBaseConfig.tokenAccount) ? "" : "***"));
                HelperGeneral.log("data has enter market token start live: " + refBaseConfig.tokenStartLive);
                HelperGeneral.log("data has enter market edu acc attr id: " + refBaseConfig.edumarketConfig.accountAttrId);
                HelperGeneral.log("data has enter market edu acc name: " + refBaseConfig.edumarketConfig.accountAttrName);
                HelperGeneral.log("data has enter market dyn serv: " + dynamicServerID);
                if (refBaseConfig.accountEdu == "" || refBaseConfig.tokenAccount =="" 
                    || refBaseConfig.tokenStartLive <= 0
                    || refBaseConfig.edumarketConfig.accountAttrId == "" || refBaseConfig.edumarketConfig.accountAttrName == ""
                    || dynamicServerID.Trim() == "")
                {
                    return false;
                }
                ret = true;
                
                if (refBaseConfig.tokenAccount != "")
                {
                    if (refBaseConfig.tokenStartLive > 0)
                    {
                        try
                        {
                            DateTime now = DateTime.Now;
                            // tokenStartLive is treated as a DateTime tick count compared with
                            // local time. For example, a token started 90 seconds ago gives
                            // 900,000,000 ticks and a TotalSeconds of 90.
                            long elapsedTicks = now.Ticks - refBaseConfig.tokenStartLive;
                            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
                            // The test is strictly greater than, so a token whose age equals the
                            // limit still counts as valid.
                            if (elapsedSpan.TotalSeconds > ConfigBase.LIMIT_TOKEN_SECONDS)
                            {
                                return false;
                            }

                            try
                            {
                                Monitor.Enter(marketLock);
                                if (ret)
                                {
                                    _already_in_market = true;
                                    return true;
                                }
                                else
                                {
                                    return _already_in_market;
                                }
                            }
                            finally
                            {
                                Monitor.Exit(marketLock);
                            }
                        }
                        catch (Exception ex)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // Writes under marketLock. While the checks in the getter pass, the next read sets the
            // field back to true, so a false written here lasts only until then.
            set
            {
                try
                {
                    Monitor.Enter(marketLock);
                    _already_in_market = value;
                }
                finally
                {
                    Monitor.Exit(marketLock);
                }
            }
        }
        /// <summary>
        /// Unlike the XML loader, this setter does not turn a blank name into "-".
        /// </summary>
        public String deviceAttrname
        {
            get
            {
                return _deviceAttrname;
            }
            set
            {
                _deviceAttrname = value;
            }
        }
        public bool deviceAttrStatusNew
        {
            get
            {
                return _deviceAttrStatusNew;
            }
            set
            {
                _deviceAttrStatusNew = value;
            }
        }
        public String lastEduURL
        {
            get
            {
                return _last_edu_url;
            }
            set
            {
                _last_edu_url = value;
            }
        }
        public String marketUsername
        {
            get
            {
                return _market_username;
            }
            set
            {
                _market_username = value;
            }
        }
        public String accountAttrId
        {
            get
            {
                return _accountAttrId;
            }
            set
            {
                _accountAttrId = value;
            }
        }
        public String accountAttrName
        {
            get
            {
                return _accountAttrName;
            }
            set
            {
                _accountAttrName = value;
            }
        }
        public String marketPassword
        {
            get
            {
                return _market_password;
            }
            set
            {
                _market_password = value;
            }
        }
        public String oldDownloadUser
        {
            get
            {
                return _unused_download_user;
            }
            set
            {
                _unused_download_user = value;
            }
        }
        public String oldDownloadPassword
        {
            get
            {
                return _unused_download_password;
            }
            set
            {
                _unused_download_password = value;
            }
        }
        public String oldCoreUser
        {
            get
            {
                return _unused_core_user;
            }
            set
            {
                _unused_core_user = value;
            }
        }
        public String oldCorePassword
        {
            get
            {
                return _unused_core_password;
            }
            set
            {
                _unused_core_password = value;
            }
        }
        /// <summary>
        /// hasEnterMarket calls Trim on this value, so it must not be null while that getter can
        /// run.
        /// </summary>
        public String dynamicServerID
        {
            get
            {
                return _market_dyn_server;
            }
            set
            {
                _market_dyn_server = value;
            }
        }
        public int marketTableID
        {
            get
            {
                return _market_table_id;
            }
            set
            {
                _market_table_id = value;
            }
        }
        /// <summary>
        /// Saved as conn_cancel with the text "1" or "0", and restored by the same exact-"1" rule.
        /// </summary>
        public bool connectionCanceled
        {
            get
            {
                return _connect_canceled;
            }
            set
            {
                _connect_canceled = value;
            }
        }
        /// <summary>
        /// With true, the first caller takes the single slot and returns at once. Later callers
        /// block on the semaphore. With false, the slot passes to one waiter, or becomes free
        /// when none waits; extra release calls do nothing.
        /// </summary>
        public void getDratalinConnectionLock(bool performLock)
        {
            // Example: A locks, the counter becomes 1 and A proceeds. B locks, the counter becomes
            // 2 and B waits. A releases, the counter drops to 1 and Release wakes B. B releases,
            // the counter drops to 0 and no permit is added.
            bool mustWait = false;
            if (performLock)
            {
                lock (dratalinConnectionLock)
                {
                    // MAX_COUNTER_LOCK is 1, so only one holder passes without waiting. The
                    // counter holds the holder and its waiters.
                    counterConnectionLock++;
                    mustWait = counterConnectionLock > MAX_COUNTER_LOCK;
                }
                // If a release lands between the counter update and Wait, the permit stays in the
                // semaphore and Wait returns at once, so the wake-up is not lost.
                if (mustWait)
                {
                    // The wait happens outside the lock so that a release call can still take
                    // dratalinConnectionLock and wake this thread.
                    jalratraWaiter.Wait();
                }
            }
            else
            {
                lock (dratalinConnectionLock)
                {
                    // The slot is handed to one waiter, if any, so new callers keep waiting.
                    if (counterConnectionLock > 0)
                        counterConnectionLock--;
                    // When the count reaches zero the slot is free and no permit is added, so the
                    // next locking caller passes on the counter check alone.
                    if (counterConnectionLock > 0)
                        jalratraWaiter.Release();
                }
            }
        }
    }
}
