/*
 * Holds the edu store's shared constants and static helpers that read and rewrite market JSON
 * responses. The constants are file extensions, package XML node and attribute names, JSON keys
 * and connect step codes. The read helpers turn a JSON list into a map or pull out one value, and
 * any failure gives an empty result. The modify methods parse a market response, mark each item as
 * installed or updatable by comparing its remote version with a local version map, and return the
 * re-serialized text. The password helpers derive key pieces from a package ID, and no state is
 * shared beyond the public static fields.
 */
namespace HelperZone
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Text;

    using System.Collections.Generic;


    /// <summary>
    /// merupakan helper yang hanya khusus berhubungan dengan zmartstore 
    /// </summary>
    public sealed class HelperEduStore
    {
        /// <summary>
        /// The postfix goes after a page ID and the prefix before a page title. Both are plain
        /// mutable statics, not constants, so any assignment elsewhere changes them for every
        /// caller.
        /// </summary>
        public static String DEPLOY_SAMPLE_PAGE_ID_POSTFIX="-SAMPLE";
        public static String DEPLOY_SAMPLE_PAGE_TITLE_PREFIX = "SAMPLE-";

        /// <summary>
        /// The value the market uses when there is no account in the app.
        /// </summary>
        public static string MARKET_NO_ACCOUNT_IN_APP = "NO_JALRATRA_ACCOUNT";
        /// <summary>
        /// These base strings come back as prefixHash from getPasswordComponentForPackage and
        /// getPasswordComponentForLib. The package one is for packages and the component one for
        /// libs.
        /// </summary>
        public static String MARKET_PACKAGE_BASE_PASSWORD = "<MARKET_PACKAGE_BASE_PASSWORD>";
        public static String MARKET_COMPONENT_BASE_PASSWORD = "<MARKET_COMPONENT_BASE_PASSWORD>";

        /// <summary>
        /// Numeric codes for the two app types, desktop and mobile.
        /// </summary>
        public static int MARKET_APP_TYPE_DESKTOP = 5;
        public static int MARKET_APP_TYPE_MOBILE = 6;

        /// <summary>
        /// File extensions for the package, library, project, manifest, resource and sample config
        /// files. Each includes the leading dot, so it can be appended straight to a name.
        /// </summary>
        public static String MARKET_EXTENSION_PACKAGE = ".educontent";
        public static String COMPONENT_EXTENSION_PACKAGE = ".edulib";
        public static String PROJECT_EDULEARNING_PACKAGE = ".edulproject";
        public static String MARKET_CONTENT_MANIFEST_PACKAGE = ".edumf";
        public static String CONTENT_RESOURCE_DATA = ".edumres";
        public static String MARKET_SAMPLE_CONFIG_EXTENSION_PACKAGE = ".config";

        public static String SERVER_STATIC_KEY = "<SERVER_STATIC_KEY>";
        public static String CLIENT_STATIC_KEY = "<CLIENT_STATIC_KEY>";

        public static String PHP_CRYPT_BASE_IV = "<PHP_CRYPT_BASE_IV>";

        public static String EULA_MARKET_FILENAME = "market_eula_id.html";

        /// <summary>
        /// Separator and prefix strings for combined resources and manifests in published content.
        /// </summary>
        public static String EM_PUB_COMBINER_RESOURCE = "---";
        public static String EM_PUB_EDU_MANIFEST_PREFIX = "edu-->mf-combiner@";

        /// <summary>
        /// Postfixes added to downloaded content names to tell obsolete content from new content.
        /// </summary>
        public static String EM_DOWNLOAD_POSTFIX_OBSOLETE_CONTENT = "-obsolete";
        public static String EM_DOWNLOAD_POSTFIX_NEW_CONTENT = "-new";



        public static int APPLICATION_FENDAZA_HANDSHAKE_VERSION = 2;

        /// <summary>
        /// Connect steps use consecutive codes from 101 to 106. The login API step uses the
        /// separate code 201.
        /// </summary>
        public static int EM_CONNECT_STEP_0 = 101;
        public static int EM_CONNECT_STEP_1 = 102;
        public static int EM_CONNECT_STEP_2 = 103;
        public static int EM_CONNECT_STEP_3 = 104;
        public static int EM_CONNECT_STEP_4 = 105;
        public static int EM_CONNECT_STEP_5 = 106;
        public static int EM_CONNECT_STEP_LOGIN_API = 201;


        /// <summary>
        /// Extension, root element name and format version of the content package XML. The entries
        /// after this one are its child node names.
        /// </summary>
        public static String FENDAZA_CONTENT_PACKAGE_EXTENSION = ".edupack";
        public static String FENDAZA_CONTENT_PACKAGE_XML_ROOT = "edu";
        public static int FENDAZA_CONTENT_PACKAGE_XML_VERSION = 3;
        public static String FENDAZA_CONTENT_PACKAGE_XML_APPLICATION_CORE_NODE = "eduapp_source";
        public static String FENDAZA_CONTENT_PACKAGE_XML_VERSION_NODE = "verzion";
        public static String FENDAZA_CONTENT_PACKAGE_XML_APPTYPE_NODE = "learnvar";
        public static String FENDAZA_CONTENT_PACKAGE_XML_CREATED_NODE = "created";
        public static String FENDAZA_CONTENT_PACKAGE_XML_PACKAGE_FILE="filename";
        public static String FENDAZA_CONTENT_PACKAGE_XML_SECURITY_MID_USED_NODE = "mymid";

        public static String SYSTEM_CONTENT_LANGUAGE = "ID";
        public static String SYSTEM_CONTENT_LEVEL = "3";

        /// <summary>
        /// More package XML node names: total size, owner and the attribute container.
        /// </summary>
        public static String FENDAZA_CONTENT_PACKAGE_XML_ALL_SIZE = "sizeultimate";
        public static String FENDAZA_CONTENT_PACKAGE_XML_OWNER = "owner";
        public static String FENDAZA_CONTENT_PACKAGE_XML_ATTRIBUTE_NODE = "attr";

        /// <summary>
        /// Attribute names used inside the edu content XML.
        /// </summary>
        public static String EDU_XML_ATTR_ID = "id";
        public static String EDU_XML_ATTR_TITLE = "title";
        public static String EDU_XML_ATTR_LANGUAGE = "lang";
        public static String EDU_XML_ATTR_USE_PROGRESS = "use_progress";
        public static String EDU_XML_ATTR_DATA = "content_data";
        public static String EDU_XML_ATTR_DATA_SIZE = "content_size";
        public static String EDU_XML_ATTR_BOOK_DATA = "book_data";
        public static String EDU_XML_ATTR_HAS_CONTENT = "has_content";

        public static String EDU_XML_ATTR_WIDTH = "swf_width";
        public static String EDU_XML_ATTR_HEIGHT = "swf_height";

        public static String EDU_XML_ATTR_RECM_CLASS = "recm_class_name";
        public static String EDU_XML_ATTR_RECM_LESSON = "recm_lesson_name";

        public static String EDU_XML_ATTR_LEVEL_CONTENT = "content_level";
        public static String EDU_XML_ATTR_CURK13 = "cur_2013";
        public static String EDU_XML_ATTR_COVER = "front_cover";
        public static String EDU_XML_ATTR_PREVIEW_MARKET="preview_market_file";
        public static String EDU_XML_ATTR_DESCRIPTION = "desc";

        /// <summary>
        /// Sub-content entries sit under the subcontent node. Each item uses the c prefix and has a
        /// name and a size.
        /// </summary>
        public static String EDU_XML_ATTR_SUB_CONTENT_COUNT = "sub_content_count";
        public static String EDU_XML_ATTR_CONTENT_VERSION = "content_version";

        public static String EDU_XML_ATTR_SUBC = "subcontent";
        public static String EDU_XML_ATTR_SUBC_PREFIX_ITEM = "c";
        public static String EDU_XML_ATTR_SUBC_ITEM_NAME = "name";
        public static String EDU_XML_ATTR_SUBC_ITEM_SIZE = "size";

        /// <summary>
        /// Attribute names for the class, school and lesson admin data.
        /// </summary>
        public static String EDU_XML_ATTR_ADMIN_CLASS = "adminkelas";
        public static String EDU_XML_ATTR_ADMIN_SCHOOL = "adminsekolah";
        public static String EDU_XML_ATTR_ADMIN_LESSON = "pelajaran";
        public static String EDU_XML_ATTR_ADMIN_SECONDARY_ID = "secondary_id";
        public static String EDU_XML_ATTR_ADMIN_CONTENT = "content";
        public static String EDU_XML_ATTR_ADMIN_WIDTH = "width";
        public static String EDU_XML_ATTR_ADMIN_HEIGHT = "height";

        public static String APPLICATION_LEARNING_SYSTEM_HTML = "bse_edu_kreasi";

        //jalratra store json response
        // api response
        public static String JALRATRA_MARKET_JSON_DATA_PART = "data";
        /// <summary>
        /// isInstall, isUpdate, delete and isProgressDownload are written by the modify methods
        /// below. They are not read from the response.
        /// </summary>
        public static String JALRATRA_MARKET_JSON_DATA_SUB_ITEM_ID = "id";
        public static String JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE = "isUpdate";
        public static String JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL = "isInstall";
        public static String JALRATRA_MARKET_JSON_DATA_SUB_ITEM_ALLOW_DEL = "delete";
        public static string JALRATRA_MARKET_JSON_DATA_SUB_ITEM_IS_DOWNLOADING = "isProgressDownload";

        /// <summary>
        /// Every modify method reads items, packageId and version from the response. data is only
        /// walked by modifyMarketHomeJSON.
        /// </summary>
        public static String JALRATRA_MARKET_JSON_DATA_ITEMS = "items";
        public static String JALRATRA_MARKET_JSON_DATA_ITEM_SUB_PACKAGE_ID = "packageId";
        public static String JALRATRA_MARKET_JSON_DATA_ITEM_SUB_VERSION = "version";

        /// <summary>
        /// Only modifyMarketContentDetailJSON uses these. It reads sample and writes
        /// sample_installed.
        /// </summary>
        public static String JALRATRA_MARKET_JSON_DATA_SAMPLE_AVAILABILITY = "sample";
        public static String JALRATRA_MARKET_JSON_DATA_SAMPLE_IS_INSTALLED = "sample_installed";

        /// <summary>
        /// Builds a map whose keys and values are both the string of each entry under the home
        /// items key. Duplicate entries collapse into one key. Any failure returns an empty map:
        /// bad JSON, a missing key, a non-string entry, or a JSON null entry (a null dictionary key
        /// throws).
        /// </summary>
        public static Dictionary<String, String> getMyContentFromDratalinJSON(String jsontext)
        {
            Dictionary<String, String> myResult = new Dictionary<string, string>();
            // Logs the full input JSON before parsing.
            HelperGeneral.log("get my content data json : "+jsontext);
            try
            {
                var payload = JObject.Parse(jsontext);
                var jsonHomeItems = payload[HelperContent.JSON_HOME_ENGINE_PART_ITEMS].Children();

                foreach (var jt in jsonHomeItems)
                {
                    // The indexer is used rather than Add, so a repeated value overwrites itself
                    // instead of throwing.
                    myResult[jt.Value<String>()]=jt.Value<String>();
                }
                
            }
            catch (Exception ex)
            {
                // Clearing drops entries added before the failing one, so callers get either the
                // whole list or nothing.
                myResult.Clear();
            }
            return myResult;
        }
        /// <summary>
        /// Same rules as getMyContentFromDratalinJSON, over the restored-book list. Any failure,
        /// including one bad entry, returns an empty map.
        /// </summary>
        public static Dictionary<String, String> getRestorationContentData(String jsontext)
        {
            Dictionary<String, String> myResult = new Dictionary<string, string>();
            try
            {
                var payload = JObject.Parse(jsontext);
                // The restored-book list is found under the restore key from HelperContent.
                var jsonRestored = payload[HelperContent.SYSTEM_RESTORE_KEY_RESTORED_BOOK].Children();

                foreach (var jt in jsonRestored)
                {
                    myResult[jt.Value<String>()] = jt.Value<String>();
                }

            }
            catch (Exception ex)
            {
                myResult.Clear();
            }
            return myResult;
        }
        /// <summary>
        /// Returns the device name string from the restore JSON. Invalid JSON or a lookup that
        /// throws gives an empty string instead of an exception.
        /// </summary>
        public static String getDeviceNameFromRestorationJSON(String jsonData)
        {
            String deviceName="";
            try
            {
                var payload = JObject.Parse(jsonData);
                var deviceNameToken = payload[HelperContent.SYSTEM_RESTORE_KEY_DEVICE_NAME];
                deviceName = deviceNameToken.Value<String>();
            }
            catch (Exception ex)
            {
                deviceName =  "";
            }
            return deviceName;
        }
        //hasil modif home.json
        public static String modifyMarketHomeJSON(String jsonData, Dictionary<string, int> allContentMap)
        {
            JObject root = JObject.Parse(jsonData);
            using (var enumItems = root[JALRATRA_MARKET_JSON_DATA_PART].Children().GetEnumerator())
            {
                while (enumItems.MoveNext())
                {
                    var section = enumItems.Current;
                    using (var enumSubItems = section[JALRATRA_MARKET_JSON_DATA_ITEMS].Children().GetEnumerator())
                    {
                        while (enumSubItems.MoveNext())
                        {
                            var item = enumSubItems.Current;
                            String packID = item[JALRATRA_MARKET_JSON_DATA_ITEM_SUB_PACKAGE_ID].Value<String>();
                            Int32 version = item[JALRATRA_MARKET_JSON_DATA_ITEM_SUB_VERSION].Value<Int32>();

                            Int32 localVersion = 0;
                            // Whether a package ID matches follows the comparer of the dictionary
                            // passed in.
                            if (allContentMap.ContainsKey(packID))
                            {
                                allContentMap.TryGetValue(packID, out localVersion);
                                item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL] = true;
                                // An update is flagged only when the remote version is strictly
                                // greater. An equal or older remote version counts as up to date.
                                if (version > localVersion)
                                {
                                    item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = true;
                                }
                                else
                                {
                                    item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
                                }
                            }
                            else
                            {
                                // A package missing from the local map is always reported as not
                                // installed and not updatable, whatever its remote version.
                                item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL] = false;
                                item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
                            }
                        }
                    }
                }
            }

            // Re-serializes the whole tree, with every untouched field kept.
            return root.ToString();
        }
        /// <summary>
        /// Same flag rule as modifyMarketHomeJSON, but the items array sits at the top level with
        /// no section wrapper.
        /// </summary>
        public static string modifyMarketChannelBookJSON(string jsonData, Dictionary<string, int> allContentMap)
        {
            JObject root = JObject.Parse(jsonData);
            using (var enumItems = root[JALRATRA_MARKET_JSON_DATA_ITEMS].Children().GetEnumerator())
            {
                while (enumItems.MoveNext())
                {
                    var item = enumItems.Current;
                    String packID = item[JALRATRA_MARKET_JSON_DATA_ITEM_SUB_PACKAGE_ID].Value<String>();
                    Int32 version = item[JALRATRA_MARKET_JSON_DATA_ITEM_SUB_VERSION].Value<Int32>();

                    Int32 localVersion = 0;
                    if (allContentMap.ContainsKey(packID))
                    {
                        allContentMap.TryGetValue(packID, out localVersion);
                        item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL]=true;
                        if (version > localVersion)
                        {
                            item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = true;
                        }
                        else
                        {
                            item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
                        }
                    }
                    else
                    {
                        item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL] = false;
                        item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
                    }
                }
            }

            return root.ToString();
        }
        /// <summary>
        /// Same flag rule and same top-level items layout as modifyMarketChannelBookJSON, applied
        /// to the browse response.
        /// </summary>
        public static string modifyMarketBrowseGetByJSON(string jsonData, Dictionary<string, int> allContentMap)
        {
            JObject root = JObject.Parse(jsonData);
            using (var enumItems = root[JALRATRA_MARKET_JSON_DATA_ITEMS].Children().GetEnumerator())
            {
                while (enumItems.MoveNext())
                {
                    var item = enumItems.Current;
                    String packID = item[JALRATRA_MARKET_JSON_DATA_ITEM_SUB_PACKAGE_ID].Value<String>();
                    Int32 version = item[JALRATRA_MARKET_JSON_DATA_ITEM_SUB_VERSION].Value<Int32>();

                    Int32 localVersion = 0;
                    if (allContentMap.ContainsKey(packID))
                    {
                        allContentMap.TryGetValue(packID, out localVersion);
                        item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL] = true;
                        if (version > localVersion)
                        {
                            item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = true;
                        }
                        else
                        {
                            item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
                        }
                    }
                    else
                    {
                        item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL] = false;
                        item[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
                    }
                }
            }
            return root.ToString();
        }

        //hasil modif 
        public static string modifyMarketContentDetailJSON(String jsonData, Int32 dbCurrentVersion, String author,
            String sourceContent, bool isDownloading, Int32 dbCurrentVersionSample)
        {
            HelperGeneral.log("adapt content detail manifest ORIGINAL : " + jsonData);
            JObject root = JObject.Parse(jsonData);
            Int32 version = root[JALRATRA_MARKET_JSON_DATA_ITEM_SUB_VERSION].Value<Int32>();
            // Example: remote version 7 with dbCurrentVersion 5 gives isInstall true and isUpdate
            // true. With dbCurrentVersion 0 both flags are false.
            if (dbCurrentVersion>0)
            {
                root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL] = true;
                if (version > dbCurrentVersion)
                {
                    root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = true;
                }
                else
                {
                    root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
                }
            }
            else
            {
                root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_INSTALL] = false;
                root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_HAS_UPDATE] = false;
            }

            // Preinstalled content from the FENDAZA author is never deletable, matched
            // case-insensitively. A null author or sourceContent throws here, and it is not
            // caught.
            if (author.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper() &&
                sourceContent.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
            {
                root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_ALLOW_DEL] = false;
            }
            else
            {
                // Any other content can be deleted only when it is installed, meaning a local
                // version above zero.
                if (dbCurrentVersion <= 0)
                {
                    root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_ALLOW_DEL] = false;
                }
                else
                {
                    root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_ALLOW_DEL] = true;
                }
            }
            root[JALRATRA_MARKET_JSON_DATA_SUB_ITEM_IS_DOWNLOADING] = isDownloading;
            try
            {
                // A missing sample key makes this lookup throw. The catch below then records the
                // sample as not installed, so the flag is always written.
                if (root[JALRATRA_MARKET_JSON_DATA_SAMPLE_AVAILABILITY].Value<bool>())
                {
                    // sample_installed is true only when the market offers a sample and the local
                    // sample version is above zero.
                    if (dbCurrentVersionSample > 0)
                    {
                        root[JALRATRA_MARKET_JSON_DATA_SAMPLE_IS_INSTALLED] = true;
                    }
                    else
                    {
                        root[JALRATRA_MARKET_JSON_DATA_SAMPLE_IS_INSTALLED] = false;
                    }
                }
                else
                {
                    root[JALRATRA_MARKET_JSON_DATA_SAMPLE_IS_INSTALLED] = false;
                }
            }
            catch (Exception ex)
            {
                root[JALRATRA_MARKET_JSON_DATA_SAMPLE_IS_INSTALLED] = false;
            }

            return root.ToString();
        }


        /// <summary>
        /// Splits a package ID into three password pieces. The first is the package base string.
        /// The second is the sum of the ID's UTF-8 bytes. The third is a slice chosen by the first
        /// decimal digit of that sum. Example: "abc" sums to 97+98+99=294, the first digit 2 is
        /// even, and the first 2 characters "ab" are taken. "ab" sums to 195, the first digit 1 is
        /// odd, and the last 1 character is taken and passed through HelperGeneral.Reverse. An
        /// empty ID gives sum 0 and an empty piece. An ID shorter than the digit makes Substring
        /// throw.
        /// </summary>
        public static void getPasswordComponentForPackage(String packageID, out String prefixHash, out int counterPart, out String uniquePiece)
        {
            prefixHash = HelperEduStore.MARKET_PACKAGE_BASE_PASSWORD;
            byte[] asciiBytes = System.Text.Encoding.UTF8.GetBytes(packageID);
            counterPart = 0;
            foreach (byte b in asciiBytes)
            { counterPart = counterPart + b; }
            // Only the leading digit of the decimal sum counts, so subcount is in the range 0 to
            // 9.
            int subcount = Int32.Parse(counterPart.ToString().Substring(0, 1));
            if ((subcount % 2) == 0)
            {
                uniquePiece = packageID.Substring(0, subcount);
            }
            else
            {
                uniquePiece = HelperGeneral.Reverse(packageID.Substring(packageID.Length - subcount));
            }
        }
        /// <summary>
        /// Same derivation as getPasswordComponentForPackage, except prefixHash is the component
        /// base string. Equal IDs give the same counter and piece in both methods.
        /// </summary>
        public static void getPasswordComponentForLib(String packageID, out String prefixHash, out int counterPart, out String uniquePiece)
        {
            prefixHash = HelperEduStore.MARKET_COMPONENT_BASE_PASSWORD;
            byte[] asciiBytes = System.Text.Encoding.UTF8.GetBytes(packageID);
            counterPart = 0;
            foreach (byte b in asciiBytes)
            { counterPart = counterPart + b; }
            int subcount = Int32.Parse(counterPart.ToString().Substring(0, 1));
            if ((subcount % 2) == 0)
            {
                uniquePiece = packageID.Substring(0, subcount);
            }
            else
            {
                uniquePiece = HelperGeneral.Reverse(packageID.Substring(packageID.Length - subcount));
            }
        }
        /// <summary>
        /// Returns true only if the text parses as a JSON object. A top-level array or scalar fails
        /// JObject.Parse and returns false, as does malformed text. Both the input and any parse
        /// error message are logged.
        /// </summary>
        public static bool validateDratalinJSON(String jsonString)
        {
            bool isValid = false;
            try
            {
                HelperGeneral.log("validating  dratalin json :" + jsonString);
                var jsonObject = JObject.Parse(jsonString);
                isValid = true;
            }
            catch(Exception ex)
            {
                HelperGeneral.log("validate dratalin json erro :" + ex.Message);
                isValid = false;
            }
            return isValid;
        }
    }
}
