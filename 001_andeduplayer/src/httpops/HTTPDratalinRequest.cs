/*
 * Answers the page's local library requests. performURIProcessing resolves the request address
 * against the localhost base so its query can be read, then picks the route: the first pattern the
 * address contains wins, in the order checked below. Most routes hand over to a DBManager call,
 * post parameters come from the dictionary the caller gives, and the account route builds its JSON
 * here. Deleting a book clears the database first, then the files, then tells the main screen over
 * the message bus. An unknown address or a blank answer throws.
 */
using System;
using System.Collections.Generic;
using Android.App;
using and_eduplayer.managerdb;
using HelperZone;
using Newtonsoft.Json.Linq;

namespace and_eduplayer.httpops
{
    /// <summary>
    /// The page's local library routes (pages/ajax/local/...) : home, recent, favorites,
    /// collections, account, delete a book. Answers JSON, or throws.
    /// Lists take start (first row, from 0) and limit (rows; none = all) in the query; the
    /// collection views add s (search in the titles), getbookbyid the collection id; deletebook
    /// takes id. Collection actions are posted : delete id, addlabel title, move packageId and
    /// labelId (or delete-label).
    /// </summary>
    public class HTTPDratalinRequest : IDisposable
    {
        private Activity mainActivity;
        private string requestURI;
        private Dictionary<string, string> postParam;

        public HTTPDratalinRequest(Activity activity, string uri, Dictionary<string, string> param)
        {
            mainActivity = activity;
            requestURI = uri;
            postParam = param;
        }

        public string performURIProcessing()
        {
            // The activity must be a MainActivity; any other activity makes the cast null and this
            // call throw.
            DBManager bossDB = (mainActivity as MainActivity).getBossDB();
            // A relative address such as "pages/ajax/local/home?start=0" needs an absolute base
            // before Uri exposes its query.
            IReadOnlyDictionary<string, string> query = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, requestURI));
            string resSTR = "";

            // the page's cache-buster and the word encoding of its values are left out
            string search = getQueryValue(query, "s", null);
            // int.Parse throws on a non-numeric start or limit, so one bad value fails the whole
            // request; for example start=20 and limit=10 ask for ten rows from row 20.
            int start = int.Parse(getQueryValue(query, "start", "0"));
            // sqlite reads limit -1 as no limit
            int limit = int.Parse(getQueryValue(query, "limit", "-1"));

            HelperGeneral.log("local library request : " + requestURI);

            // Routes match by substring, so a pattern contained in a later route's address would
            // take that route's requests; keep the order in mind when adding one.
            if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_HOME) >= 0)
            {
                resSTR = bossDB.getHomeData(mainActivity);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_RECENT_VIEW) >= 0)
            {
                resSTR = bossDB.getRecentViewData(mainActivity);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_FAVORITE_VIEW) >= 0)
            {
                resSTR = bossDB.getFavoriteData(mainActivity, start, limit);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_ALLBOOK) >= 0)
            {
                // search is null only when s is absent, so an s present in the query always picks
                // the search method.
                resSTR = (search == null) ? bossDB.getViewAll(mainActivity, start, limit) : bossDB.searchViewAllData(mainActivity, search, start, limit);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_NONGROUP) >= 0)
            {
                resSTR = (search == null) ? bossDB.getViewNonRoot(mainActivity, start, limit) : bossDB.searchViewNonRoot(mainActivity, search, start, limit);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_SPEC_GROUP) >= 0)
            {
                // A missing id throws KeyNotFoundException; unlike the list values, it is only
                // URL-decoded and not word-decoded.
                string categoryID = query["id"];
                resSTR = (search == null) ? bossDB.getViewInCategory(mainActivity, categoryID, start, limit) : bossDB.searchViewInCategory(mainActivity, categoryID, search, start, limit);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_DEL_CATEGORY) >= 0)
            {
                // Post values are read by indexer, so a missing form field throws instead of
                // returning an error status.
                resSTR = bossDB.removeCustomCategory(mainActivity, postParam["id"]);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_NEW_CATEGORY) >= 0)
            {
                resSTR = bossDB.addCustomCategory(mainActivity, postParam["title"].Trim());
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_MOVE_BOOK_CATEGORY) >= 0)
            {
                resSTR = bossDB.entryBookCustomCategory(mainActivity, postParam[HelperContent.JSON_LIST_CONTENT_PACKAGE_ID], postParam[HelperContent.JSON_LIST_CONTENT_LABEL_ID]);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_LIST_CATEGORY) >= 0)
            {
                resSTR = bossDB.listAllCustomCategory(mainActivity);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_ACCOUNT_INFO) >= 0)
            {
                // Built here rather than in DBManager, and written without indentation as
                // {"status":"ok","data":{...}}.
                ConfigBase config = (mainActivity as MainActivity).getConfigData();
                JObject data = new JObject();
                data["account"] = config.accountEdu;
                data["id"] = config.edumarketConfig.accountAttrId;
                data["name"] = config.edumarketConfig.accountAttrName;
                data["device"] = config.edumarketConfig.deviceAttrname;
                data["login"] = config.edumarketConfig.hasEnterMarket;
                JObject reply = new JObject();
                reply["status"] = "ok";
                reply["data"] = data;
                resSTR = reply.ToString(Newtonsoft.Json.Formatting.None);
            }
            else if (requestURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_REMOVE_CONTENT) >= 0)
            {
                resSTR = removeBook(bossDB, query["id"]);
            }
            else
            {
                throw new Exception("Unknown local UI command model");
            }

            // A blank result from any route counts as failure, so this method never returns an
            // empty answer.
            if (resSTR.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return resSTR;
        }

        /* a query value URL-decoded, then word-decoded as the page encodes it */
        private static string getQueryValue(IReadOnlyDictionary<string, string> query, string name, string missing)
        {
            string value;
            // A missing name returns the default as given, not decoded; for s that default is
            // null, which selects the plain list.
            if (!query.TryGetValue(name, out value))
            {
                return missing;
            }
            return HelperHTTP.decodeHTTPRequest(value);
        }

        /* the book row, its notes and its component data, its package folder; the preinstalled books stay */
        private string removeBook(DBManager bossDB, string contentID)
        {
            List<string> runtimeFiles;
            string sourceContent;
            // On failure nothing on disk is touched and an error status returns; the file names
            // that come back are relative to the runtime component folder under the app's external
            // files directory.
            if (!bossDB.removeContent(contentID, out runtimeFiles, out sourceContent))
            {
                return "{\"status\":\"error\"}";
            }
            foreach (string fileName in runtimeFiles)
            {
                Java.IO.File runtimeFile = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + fileName);
                // Files already gone are skipped, so the loop continues past them.
                if (runtimeFile.Exists())
                {
                    runtimeFile.Delete();
                }
            }
            HelperAndroid.removeMarketContentFileAndFolder(contentID);
            // Goes to the main screen's bus id, after the database row and the files are gone.
            HelperAndroid.sendMessageBus(mainActivity, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_DATA, contentID });
            return "{\"status\":\"ok\"}";
        }

        /// <summary>
        /// Nothing to release: the activity, the address and the post dictionary are only
        /// referenced.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
