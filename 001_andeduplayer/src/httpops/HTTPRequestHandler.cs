/*
 * Turns one request URI for the app's local web server into a status code, MIME type and response
 * stream, all returned through the out parameters of performOperation. The constructor only stores
 * the URI and the activity. performOperation then works in a fixed order: it applies local-only,
 * user-agent and custom-header checks when the listener server is in use, requires and strips one
 * of the activity's random root prefixes, and runs an if/else chain of substring tests in which
 * the first matching pattern picks the handler. Handlers cover a Bluetooth gateway, storage and
 * backend adapters, database listings, searches and notes, packaged assets, widget image saving,
 * and package resources served from cache files, store packages or the OBB zip. Shared state lives
 * in the activity cast to MainActivity: the storage lock, the database, the config data and the UI
 * hooks.
 */
using System;
using System.IO;
using and_eduplayer.stream;
using Android.App;
using Android.Content;
using ICSharpCode.SharpZipLib.Zip;


#pragma warning disable 1591
#pragma warning disable 612
#pragma warning disable 618

using HelperZone;

using System.Collections.Generic;

using System.Net;
using and_eduplayer.marketops;
using Android.Content.Res;

namespace and_eduplayer.httpops
{
    /// <summary>
    /// handles requests to the local web server by URI
    /// </summary>
    public class HTTPRequestHandler
    {

        //============

        /// <summary>
        ///  opsURI
        ///  address full for ops to be done
        /// </summary>
        string opsURI;

        /// <summary>
        /// The activity is cast to MainActivity everywhere it is used: for the random roots, the
        /// storage lock, the database, the config data and the UI calls. The first of these casts
        /// in performOperation sits outside any try block, so a different Activity type makes the
        /// call throw to its caller.
        /// </summary>
        Activity mainActivity;       

        //============

        /// <summary>
        ///  constructor
        ///  init with URI
        /// </summary>
        /// <param name="URI"> URI for to perfom the request</param>
        /// <param name="mainActivity">mainActivity</param>
        public HTTPRequestHandler(string URI, ref Activity mainActivity)
        {
            // The URI is kept as given. performOperation later rewrites this field by removing the
            // random-root prefix, so after one call the instance no longer holds the raw request
            // path.
            this.opsURI = URI;
            this.mainActivity = mainActivity;

            HelperGeneral.log("Operate server local ORIGINAL for : " + opsURI);
            


        }

        //=================
        
        /// <summary>
        /// perform server ops for the operation being called
        /// </summary>
        /// <param name="statusCode">target status code to send back</param>
        /// <param name="mimeType">mime type for the expected output</param>
        /// <param name="data">data to send back</param>
        /// <param name="refZip">zip reference for cleanup</param>
        /// <param name="dataSize">data size</param>
        /// <param name="listenerRequest">listener request</param>
        /// <param name="postParam">POST param if any (optional)</param>
        public void performOperation(out int statusCode,out string mimeType,out Stream data, out long dataSize,out ZipFile refZip, out Stream disposalStream1,out string cacheFileName, HttpListenerRequest listenerRequest = null,Dictionary<string,string> postParam = null)
        {

            // C# requires every out parameter to be assigned before any return, and the early
            // returns below rely on these defaults. A request that reaches no branch, or a branch
            // whose own parameter checks fail without throwing, answers 400 as plain text with a
            // null stream and size 0.
            statusCode = HelperHTTP.HTTP_CODE_BAD_REQUEST;

            mimeType = HelperHTTP.MIME_TXT;

            data = null;

            dataSize = 0;

            refZip = null;

            disposalStream1 = null;

            // cacheFileName stays empty except when an encrypted audio or video cache copy is
            // served. In that case it carries the hashed name from which the decryption key is
            // derived.
            cacheFileName = "";

            // Holds only the first value of each request header. It is filled after the user-agent
            // check and is what the custom header validation reads.
            Dictionary<string, string> headerMap = new Dictionary<string, string>();

            

            // zipFile is opened only by the combined-URL branch. serveFromZip starts true and
            // turns false only when an already extracted cache file will be served, which tells
            // the catch blocks whether a zip is theirs to close.
            ZipFile zipFile = null;

            bool serveFromZip = true;

            HelperGeneral.log("Operate server local for : " + opsURI);

            // Header checks need the HttpListenerRequest, so they run only for the listener
            // server. With the pure socket server this whole gate is skipped and listenerRequest
            // may be null.
            if (!HelperHTTP.HTTP_SERVER_USE_PURE_SOCKET)
            {


                // Requests from anything other than the local host are refused with 500 before any
                // header is read.
                if (!listenerRequest.IsLocal) {

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                    return;
           
                }

                // Any exception in this block becomes a 500 through the catch at its end. That
                // includes a request without a User-Agent header, where GetValues returns null and
                // the index throws.
                try {

                    System.Collections.Specialized.NameValueCollection headers = listenerRequest.Headers;

                    string userAgentHeader = headers.GetValues("User-Agent")[0];

                    HelperGeneral.log("test UA data : " + userAgentHeader + " ==> " + opsURI);

                    /**
                     * CDN for BSEPlayerData
                     */
                    bool bypassSecurity = false;
                    // When this flag is set, the user agent is checked in one of two ways. Audio
                    // ogg and video webm files under the combined-URL path accept the exact agent
                    // string, or any agent whose lower-cased form contains either of two markers.
                    // Every other path demands the exact agent string.
                    if (HelperGeneral.SYSTEM_FOR_DRATALIN) {
                        if (opsURI.IndexOf(HelperWebPattern.PATTERN_COMBINED_URL_DATA) >= 0) {
                            if (
                                    (opsURI.IndexOf("/" + HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO + "/") >= 0 && opsURI.EndsWith(HelperHTTP.EXTENSION_OGG))
                                    ||
                                    (opsURI.IndexOf("/" + HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO + "/") >= 0 && opsURI.EndsWith(HelperHTTP.EXTENSION_WEBM))                                    
                                ) {
                                // This flag widens the set of accepted agents for the media case;
                                // it does not skip the agent check.
                                bypassSecurity = true;
                            }
                        }


                        if (bypassSecurity) {
                            if (!(userAgentHeader == HelperWebPattern.JALRATRA_SECURITY_USER_AGENT)) {

                                // Reached only when the agent is not the exact string. The request
                                // passes if either marker appears in the lower-cased header, and
                                // is refused with 500 if neither does.
                                if (userAgentHeader.ToLower().IndexOf(HelperWebPattern.JALRATRA_SECURITY_ANDROID_AGENT) < 0
                                    &&
                                   userAgentHeader.ToLower().IndexOf(HelperWebPattern.JALRATRA_SECURITY_LINUX_AGENT) < 0
                                    )
                                {
                                   
                                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                                    return;
                                }

                            }
                        }
                        else if (userAgentHeader != HelperWebPattern.JALRATRA_SECURITY_USER_AGENT) {

                            statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                            return;
                        }

                    }
                    
                    // Copied for every request, whether or not the custom header check below runs.
                    foreach (string key in headers.AllKeys)
                    {
                        headerMap[key] = headers.GetValues(key)[0];
                    }

                    // The custom header check applies only to URIs that isHTTPHeaderSecurityNeeded
                    // selects. The flag it validates against depends on the path.
                    if (HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_ADD_CUSTOM_HEADER)
                    {

                        if (HelperAndroid.HTTPSecuritySystem.isHTTPHeaderSecurityNeeded(opsURI))
                        {

                            string flag = HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_FLAG_ENGINE;

                            // The player path is tested before the designer path, so a URI
                            // containing both is validated with the player flag. Any other path
                            // keeps the engine flag.
                            if ((opsURI.IndexOf("/" + HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/") >= 0))
                            {
                                flag = HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_FLAG_BSE_PLAYER;
                            }
                            else if ((opsURI.IndexOf("/bse-designer/") >= 0))
                            {
                                flag = HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_FLAG_DESIGNER;
                            }

                            HelperGeneral.log("VALIDATE security on : " + opsURI + " ==> " + flag);

                            // A failed validation is logged and answered with 500, like every
                            // other refusal in this gate.
                            if (!HelperAndroid.HTTPSecuritySystem.is_passed_jalratra_security_head(headerMap,flag))
                            {

                                HelperGeneral.log("request HTTP path NOT APPROVED 1 : " + opsURI);

                                statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                                return;
                            }
                        }
                    }




                } catch (Exception) {

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                    return;
                }
            }


            // After the gate, the URI must begin with one of two random roots supplied by the
            // activity, and that root is removed before dispatch. With a root of abc, the URI
            // /abc/notes/list becomes /notes/list.
            bool hasReferer = false;
            bool hasEngine = false;

            bool hasEngineSecure = false;

            string refererRoot = ((MainActivity)mainActivity).getREF_WEBSERVER_RANDOM_ROOT();
            string engineRoot = ((MainActivity)mainActivity).getENGINE_WEBSERVER_RANDOM_ROOT();            

            // An empty root counts as absent. The guard matters because IndexOf of a slash plus an
            // empty root finds the first slash, which is at position 0 for ordinary paths, so an
            // empty root would otherwise match every URI.
            if (refererRoot != "") {

                hasReferer = true;

            }


            if (engineRoot != "")
            {

                hasEngine = true;

            }


            // Only a match at position 0 counts; the root appearing later in the path clears the
            // flag.
            if (hasReferer && opsURI.IndexOf("/" + refererRoot) != 0)
            {
                hasReferer = false;
            }

            if (hasEngine && opsURI.IndexOf("/" + engineRoot) != 0)
            {
                hasEngine = false;
            }

            // If both roots match, the referer root is stripped and the engine root is left in
            // place.
            if (hasReferer || hasEngine) {
                if (hasReferer)
                {
                    opsURI = opsURI.Substring(("/" + refererRoot).Length);
                }
                else {
                    opsURI = opsURI.Substring(("/" + engineRoot).Length);
                }


            }
            else {
                // A URI carrying neither root is marked for rejection. The checks below still let
                // two kinds of path through.
                hasEngineSecure = true;
            }
            
            #region referer_engine_protocol                                  

            if (hasEngineSecure)
            {
                // The local search pattern is accepted without a root.
                if ((opsURI.IndexOf(HelperLocalWebEduPattern.LOCALZMART_SERVER_PATTERN_PERFORM_SEARCH) >= 0))
                {
                    hasEngineSecure = false;
                }
			}

            if (hasEngineSecure)
            {

                HelperGeneral.log("Protocol security rejected : " + opsURI);


                // Paths under the player content folder are also accepted without a root, with a
                // log entry noting it.
                if ((opsURI.IndexOf(HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/" + HelperWebPattern.PATTERN_BASE_BSE_CONTENT) >= 0))
                {
                    HelperGeneral.log("Protocol security rejected IGNORED : " + opsURI);

                    hasEngineSecure = false;
                }
                else
                {

                    // Every other root-less URI ends here with 500.
                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                    return;
                }
            }

            #endregion referer_engine_protocol


            /**
             * APIS AND OPERATIONS !
             */
            if (
                (opsURI.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_LIST_ENGINE) >= 0)
                ||
                (opsURI.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_PAIRING_ENGINE) >= 0)
                ||
                (opsURI.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_UNPAIRING_ENGINE) >= 0)
                ||
                (opsURI.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_PREPARING_LAB_ACTIVITY) >= 0)
                ||
                (opsURI.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_STOPPING_LAB_ACTIVITY) >= 0)
                ||
                (opsURI.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_SEND_DATA_TO_HARDWARE) >= 0)

            ) {
                // From here on, each branch is chosen by IndexOf anywhere in the rewritten URI,
                // tested in the order written. The first pattern found wins, so a pattern that
                // contains an earlier one never reaches its own branch. The six console patterns
                // all go to the Bluetooth gateway on the Android assistant, which receives the URI
                // and the POST parameters.
                try {
                    // Bluetooth gateway data

                    HelperGeneral.log("HTTP request for dratalin device");

                    // An empty reply is treated as a failure and becomes a 500 through the catch
                    // below.
                    string result = HelperAndroid.androidAssistant.performURIProcessing(opsURI,postParam);

                    if (result == "")
                    {
                        throw new Exception("Blank data response");
                    }

                    statusCode = HelperHTTP.HTTP_CODE_OK;


                    // Only a leading { marks the reply as JSON. A reply starting with [ or
                    // anything else is sent as plain text.
                    if (result.StartsWith("{"))
                    {
                        mimeType = HelperHTTP.MIME_JSON;
                    }
                    else {
                        mimeType = HelperHTTP.MIME_TXT;
                    }
                    
                    // Text replies are sent as UTF-8 bytes in a MemoryStream, and dataSize is the
                    // byte count, not the character count. For example, a reply of three ASCII
                    // characters plus one two-byte character gives a size of 5.
                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(result);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;

                } catch (Exception exc) {

                    HelperGeneral.log("android BLE http erorr : " + exc.Message + " --> " + exc.StackTrace);

                    HelperAndroid.logAndroid("android BLE http erorr : " + exc.Message + " --> " + exc.StackTrace);
                    
                    // Gateway failures are written to both the general log and the Android log
                    // before the 500.
                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }            
            else if (opsURI.IndexOf(HelperWebPattern.STORAGE_API_COMPONENT_FLAG_PATTERN) >= 0)
            {

                // The storage component is created per request and disposed when this using block
                // ends, which includes the returns inside it.
                using (HTTPComponentStorageAPI httpcomp = new HTTPComponentStorageAPI(mainActivity, opsURI, postParam, listenerRequest))
                {

                    // Storage API

                    HelperGeneral.log("storage request started : " + opsURI);

                    try
                    {

                        StorageAPIResult res = null;

                        /**
                         * LOCK !!!
                         */

                        lock (((MainActivity)mainActivity).getStorageAPILocker())
                        {

                            // The call runs under the activity's storage lock, the same object the
                            // widget storage branch locks, so storage operations from concurrent
                            // requests run one at a time. Exceptions are swallowed here and turned
                            // into a null result, which the check after the lock rethrows so that
                            // it becomes a 500.
                            try
                            {
                                res = httpcomp.performURIProcessing();
                            }
                            catch (Exception Texc)
                            {
                                HelperGeneral.log("HTTP handler storage API error : " + Texc.Message);
                                res = null;
                            }
                        }

                        if (res == null)
                        {
                            throw new Exception("Return value failed - A");
                        }

                        statusCode = HelperHTTP.HTTP_CODE_OK;

                        mimeType = res.mimeType;

                        

                        // A stream result is handed out as is, with its size taken from the result
                        // rather than measured. When the result came from a zip, that zip is
                        // passed out in refZip so it can be closed after the stream is sent.
                        if (res.resultIsStream)
                        {

                            data = res.streamResult;

                            dataSize = res.streamSize;

                            if (res.refZip != null)
                            {
                                refZip = res.refZip;
                            }

                        }
                        else
                        {

                            // Text results are UTF-8 encoded like every other text reply, and
                            // their size is the encoded byte count.
                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res.textResult);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;

                        }

                        return;


                    }
                    catch (Exception exc)
                    {

                        HelperGeneral.log("API storage processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                        statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                        return;
                    }

                }
            }
            else if (opsURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_BASE_PATTERN) >= 0)
            {

                // Backend adapter requests are answered as JSON. When the adapter reports that no
                // account is registered, the page is told to show the account dialog and the reply
                // is replaced by an error object, still sent with status 200.
                using (HTTPDratalinAdapter httpApi = new HTTPDratalinAdapter(mainActivity, opsURI, postParam))
                {

                    // UI Backend API


                    try
                    {

                        string result = httpApi.performURIProcessing();

                        if(result == HelperEduStore.MARKET_NO_ACCOUNT_IN_APP) {

                            //JS show account auth

                            string jsSuccessAccountIntegration = "javascript:" + HelperCommProtocol.JS_SCRIPT_SHOW_ACCOUNT_AUTH + "()";

                            // The account dialog is triggered through the web socket when that
                            // server is active. Otherwise it is triggered by running a javascript:
                            // URL in the web view with no delay argument.
                            if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                            {

                                ((MainActivity)mainActivity).sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_SHOW_ACCOUNT_AUTH);

                            } else { 

                                ((MainActivity)mainActivity).callJSOnThisWebView(jsSuccessAccountIntegration,0);

                            }

                            // The message text comes from the activity's translation for the given
                            // key.
                            result = "{\"status\":\"error\",\"message\":\"" + ((MainActivity)mainActivity).translateLang("market.no_account_registered_yet") + "\"}";

						}

                        statusCode = HelperHTTP.HTTP_CODE_OK;

                        mimeType = HelperHTTP.MIME_JSON;

                        byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(result);

                        data = new MemoryStream(resultbyte);

                        dataSize = data.Length;

                        return;


                    }
                    catch (Exception exc)
                    {

                        HelperGeneral.log("jalratra UI processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                        statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                        return;
                    }


                }



            }
            else if (opsURI.IndexOf(HelperLocalWebEduPattern.LOCALZMART_SERVER_PATTERN_PERFORM_SEARCH) >= 0)
            {

                // The local search processor's reply is always sent as JSON. Any exception goes to
                // both the general and the Android log and becomes a 500.
                using (HTTPLocalDratalinServerProcessor httpApi = new HTTPLocalDratalinServerProcessor(mainActivity, opsURI, postParam))
                {


                    try
                    {

                        string result = httpApi.performURIProcessing();

                        statusCode = HelperHTTP.HTTP_CODE_OK;

                        mimeType = HelperHTTP.MIME_JSON;

                        byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(result);

                        data = new MemoryStream(resultbyte);

                        dataSize = data.Length;

                        return;


                    }
                    catch (Exception exc)
                    {

                        HelperGeneral.log("local jalratra UI processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                        HelperAndroid.logAndroid("local jalratra UI processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                        statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                        return;
                    }


                }



            }
            else if (opsURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_BASE_PATTERN) >= 0)
            {

                // Local server requests are answered as JSON. The response stream is built before
                // the UI steps below, so an exception from those steps lands in the catch and
                // turns an already built reply into a 500.
                using (HTTPDratalinRequest httpApi = new HTTPDratalinRequest(mainActivity, opsURI, postParam))
                {


                    try
                    {

                        string result = httpApi.performURIProcessing();


                        statusCode = HelperHTTP.HTTP_CODE_OK;

                        mimeType = HelperHTTP.MIME_JSON;

                        byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(result);

                        data = new MemoryStream(resultbyte);

                        dataSize = data.Length;

                        //add security layer
                        if ((opsURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_HOME) >= 0)
                            ||
                            (opsURI.IndexOf(HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_ALLBOOK) >= 0)

                            
                            ) {

                            ((MainActivity)mainActivity).hideInitDialog(false, true, "", false);

                            // Home and all-books listing requests have just closed the start-up
                            // dialog. An empty account string means no account is configured,
                            // which opens the account dialog; any other value triggers a recheck
                            // of that account.
                            if(((MainActivity)mainActivity).getConfigData().accountEdu == "")
                            {
                                //JS show account auth

                                string jsSuccessAccountIntegration = "javascript:" + HelperCommProtocol.JS_SCRIPT_SHOW_ACCOUNT_AUTH + "()";

                                if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                                {

                                    ((MainActivity)mainActivity).sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_SHOW_ACCOUNT_AUTH);

                                } else { 

                                    ((MainActivity)mainActivity).callJSOnThisWebView(jsSuccessAccountIntegration,0);

                                }

                            } else { 

                                //recheck account private
                                ((MainActivity)mainActivity).performRecheckAccount();

                            }   


                        }

                        return;


                    }
                    catch (Exception exc)
                    {

                        HelperGeneral.log("jalratra UI processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                        statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                        return;
                    }


                }



            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_LIST_ALL_NOTES) >= 0)
            {
                // The content ID is read from the first id= after the pattern, up to the end of
                // what remains once the ignored suffix is cut: a remainder ending in id=42 gives
                // the ID 42. Without id= after the pattern, no branch sets a reply and the default
                // 400 is returned.
                string contentID = "";
                try {

                    if (opsURI.IndexOf("id=") >= 0)
                    {

                        string sub = opsURI.Substring(opsURI.IndexOf(HelperWebPattern.PATTERN_LIST_ALL_NOTES));

                        // Everything from the first PATTERN_IGNORED on is dropped before parsing,
                        // so that trailing text never becomes part of a parameter value. The later
                        // listing and notes branches cut the remainder the same way.
                        int spos = sub.IndexOf(HelperWebPattern.PATTERN_IGNORED);

                        if (spos >= 0)
                        {
                            sub = sub.Substring(0, spos);
                        }

                        spos = sub.IndexOf("id=");

                        if (spos >= 0)
                        {

                            contentID = sub.Substring(spos + "id=".Length);

                            string res = ((MainActivity)mainActivity).getBossDB().processLogicListNotes(contentID);

                            statusCode = HelperHTTP.HTTP_CODE_OK;

                            mimeType = HelperHTTP.MIME_JSON;

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;

                        }
                    }

                } catch (Exception exc) {

                    HelperGeneral.log("List notes request for " + contentID + " process eorr : " + exc.Message + " --> " + exc.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_LIST_ALL_CATEGORY) >= 0)
            {
                try
                {


                    // The category list needs no parameters. The start-up dialog is closed after
                    // the reply is built, and a failure there turns the reply into a 500.
                    string res = ((MainActivity)mainActivity).getBossDB().processLogicListCategory();

                    statusCode = HelperHTTP.HTTP_CODE_OK;

                    mimeType = HelperHTTP.MIME_JSON;

                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;

                    ((MainActivity)mainActivity).hideInitDialog(false, true, "", false);


                }
                catch (Exception exc)
                {

                    HelperGeneral.log("List category request process eorr : " + exc.Message + " --> " + exc.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_LIST_CONTENT) >= 0)
            {
                try
                {

                    // This listing expects its parameters in the order cat1, cat2, start, limit,
                    // because each value is cut at the start of the next key. For
                    // cat1=3&cat2=x&start=20&limit=10, cat1 is 3, cat2 is x, start is 20 and limit
                    // is 10. The outer test only asks for start=, while the inner one needs
                    // &start=, so start cannot be the first parameter.
                    if ((opsURI.IndexOf("start=") >= 0) && (opsURI.IndexOf("&limit=") >= 0) && (opsURI.IndexOf("cat1=") >= 0) && (opsURI.IndexOf("cat2=") >= 0))
                    {


                        string sub = opsURI.Substring(opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_LIST_CONTENT));

                        int spos = sub.IndexOf(HelperWebPattern.PATTERN_IGNORED);

                        if (spos >= 0)
                        {
                            sub = sub.Substring(0, spos);
                        }

                        HelperGeneral.log("listing content data pass 1 :" + sub);

                        int posstart = sub.IndexOf("&start=");

                        int poslimit = sub.IndexOf("&limit=");

                        int poscat1 = sub.IndexOf("cat1=");

                        int poscat2 = sub.IndexOf("&cat2=");

                        if ((posstart >= 0) && (poslimit >= 0) && (poscat1 >= 0) && (poscat2 >= 0))
                        {

                            HelperGeneral.log("listing content data pass 2");

                            // Any other order makes a Substring length negative, and a non-number
                            // makes int.Parse throw; both become a 500 in the catch. When only the
                            // inner position checks fail, nothing is set and the reply stays 400.
                            int start = int.Parse(sub.Substring(posstart + "&start=".Length, (poslimit - posstart - "&start=".Length)));

                            int limit = int.Parse(sub.Substring(poslimit + "&limit=".Length));

                            int cat1 = int.Parse(sub.Substring(poscat1 + "cat1=".Length, (poscat2 - poscat1 - "cat1=".Length)));

                            // cat2 is text, so it is the only listing value passed through
                            // decodeHTTPRequest.
                            string cat2 = sub.Substring((poscat2 + "&cat2=".Length), posstart - poscat2 - "&cat2=".Length);

                            cat2 = HelperHTTP.decodeHTTPRequest(cat2);


                            // The database takes the rows to skip and the rows to return. For
                            // example, start=20 and limit=20 passes 20 and 20.
                            string res = ((MainActivity)mainActivity).getBossDB().processLogicListContent(start, limit, cat1, cat2);


                            // json test
                            HelperGeneral.log("listing content data JSON : " + res);


                            statusCode = HelperHTTP.HTTP_CODE_OK;

                            mimeType = HelperHTTP.MIME_JSON;

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;

                            

                        }
                    }



                }
                catch (Exception e)
                {

                    HelperGeneral.log("List content request process eorr : " + e.Message + " --> " + e.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_SEARCH_CONTENT) >= 0)
            {
                try
                {

                    // The search expects the order s, cat1, cat2, start, limit. The search text is
                    // taken from "s=" up to "&cat1=" and decoded like cat2.
                    if ((opsURI.IndexOf("s=") >= 0) && (opsURI.IndexOf("&start=") >= 0) && (opsURI.IndexOf("&limit=") >= 0) && (opsURI.IndexOf("&cat1=") >= 0) && (opsURI.IndexOf("&cat2=") >= 0))
                    {


                        string sub = opsURI.Substring(opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_SEARCH_CONTENT));

                        int spos = sub.IndexOf(HelperWebPattern.PATTERN_IGNORED);

                        if (spos >= 0)
                        {
                            sub = sub.Substring(0, spos);
                        }

						// posss is the first s= in the remainder, and the search text runs from
						// there to &cat1=. With s=abc&cat1=&cat2=x&start=0&limit=10, the text is
						// abc, cat1 is empty and so 0, cat2 is x, start is 0 and limit is 10.
						int posss = sub.IndexOf("s=");

                        int posstart = sub.IndexOf("&start=");

                        int poslimit = sub.IndexOf("&limit=");

                        int poscat1 = sub.IndexOf("&cat1=");

                        int poscat2 = sub.IndexOf("&cat2=");

                        if ((posss >= 0) && (posstart >= 0) && (poslimit >= 0) && (poscat1 >= 0) && (poscat2 >= 0))
                        {

                            HelperGeneral.log("listing content data pass 2");

							string s = HelperHTTP.decodeHTTPRequest(sub.Substring(posss + "s=".Length, (poscat1 - posss - "s=".Length)));

                            int start = int.Parse(sub.Substring(posstart + "&start=".Length, (poslimit - posstart - "&start=".Length)));

                            int limit = int.Parse(sub.Substring(poslimit + "&limit=".Length));

                            // Unlike the plain listing, an empty or non-numeric cat1 falls back to
                            // 0 here instead of failing the request.
                            int cat1 = 0;
                            try
                            {
                                string cat1Res = sub.Substring(poscat1 + "&cat1=".Length, (poscat2 - poscat1 - "&cat1=".Length));
                                if (cat1Res != "")
                                {
                                    cat1 = int.Parse(cat1Res);

                                }
                            }
                            catch (Exception)
                            {
                                cat1 = 0;
                            }

                            string cat2 = sub.Substring((poscat2 + "&cat2=".Length), posstart - poscat2 - "&cat2=".Length);

                            cat2 = HelperHTTP.decodeHTTPRequest(cat2);


                            string res = ((MainActivity)mainActivity).getBossDB().processLogicSearchContent(s,start, limit, cat1, cat2);


                            statusCode = HelperHTTP.HTTP_CODE_OK;

                            mimeType = HelperHTTP.MIME_JSON;

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;



                        }
                    }



                }
                catch (Exception e)
                {

                    HelperGeneral.log("List content search process eorr : " + e.Message + " --> " + e.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_LIST_FAVORITE) >= 0)
            {
                try
                {

                    // Favourites take start first and limit second, with limit running to the end
                    // of the remainder: start=0&limit=20 gives start 0 and limit 20.
                    if ((opsURI.IndexOf("start=") >= 0) && (opsURI.IndexOf("&limit=") >= 0))
                    {


                        string sub = opsURI.Substring(opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_LIST_FAVORITE));

                        int spos = sub.IndexOf(HelperWebPattern.PATTERN_IGNORED);

                        if (spos >= 0)
                        {
                            sub = sub.Substring(0, spos);
                        }


                        int posstart = sub.IndexOf("start=");

                        int poslimit = sub.IndexOf("&limit=");


                        // If &limit= is missing from the remainder after cutting, nothing is set
                        // and the reply stays 400; a non-numeric value throws and gives a 500.
                        if ((posstart >= 0) && (poslimit >= 0))
                        {
                            int start = int.Parse(sub.Substring(posstart + "start=".Length, (poslimit - posstart - "start=".Length)));

                            int limit = int.Parse(sub.Substring(poslimit + "&limit=".Length));


                            string res = ((MainActivity)mainActivity).getBossDB().processLogicListFavorite(start, limit);

                            statusCode = HelperHTTP.HTTP_CODE_OK;

                            mimeType = HelperHTTP.MIME_JSON;

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;

                            HelperGeneral.log("listing favorite content data JSON : " + res);


                        }
                    }



                }
                catch (Exception e)
                {

                    HelperGeneral.log("List content request process eorr : " + e.Message + " --> " + e.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_DETAIL_CONTENT) >= 0)
            {

                string contentID = "";
                try
                {

                    // The content ID follows the first c= in the remainder and runs to its end, so
                    // c=abc gives abc. A URI without c= after the pattern gets the default 400.
                    if (opsURI.IndexOf("c=") >= 0)
                    {


                        string sub = opsURI.Substring(opsURI.IndexOf(HelperWebPattern.PATTERN_DATA_DETAIL_CONTENT));

                        int spos = sub.IndexOf(HelperWebPattern.PATTERN_IGNORED);

                        if (spos >= 0)
                        {
                            sub = sub.Substring(0, spos);
                        }

                        spos = sub.IndexOf("c=");

                        if (spos >= 0)
                        {

                            contentID = sub.Substring(spos + "c=".Length);

                            string res = ((MainActivity)mainActivity).getBossDB().processLogicDetailContent(contentID);

                            statusCode = HelperHTTP.HTTP_CODE_OK;

                            mimeType = HelperHTTP.MIME_JSON;

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;

                        }
                    }

                }
                catch (Exception e)
                {

                    HelperGeneral.log("detail content request for " + contentID + " process eorr : " + e.Message + " --> " + e.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if ((opsURI.IndexOf(HelperWebPattern.PATTERN_BASE_ENGINE_PAGES) >= 0))
            {

                // Engine pages are packaged assets. The asset path is the URI prefixed with one of
                // two asset folder names, chosen by DRATALIN_SERVER_USES_SECURE_PROTOCOL, and cut
                // at the first question mark so that query strings do not reach the asset lookup.
                HelperGeneral.log("Pattern engine pages detected : " + opsURI);

                string pattern = "";
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    pattern = "fendaza" + opsURI;
                }
                else {
                    pattern = "edulocal" + opsURI;
                }


                // bypass variable confuser for static
                int pos = pattern.IndexOf("?");

                if (pos >= 0)
                {

                    pattern = pattern.Substring(0, pos);

                }


                try
                {

                    // The asset is opened once only to measure its size and then closed. It is
                    // then reopened with random access, so the caller receives a fresh stream
                    // rather than the one used for measuring.
                    data = mainActivity.Assets.Open(pattern);

                    dataSize = HelperStreamByte.readStreamForSize(data);

                    data.Close();

                    data = mainActivity.Assets.Open(pattern, Access.Random);

                    statusCode = HelperHTTP.HTTP_CODE_OK;


                    string mimeMatch = "";
                    // The MIME type comes from the file extension. An extension missing from
                    // mimeMap leaves TryGetValue's out value null, so mimeType is then null.
                    string ext = HelperGeneral.getRealFileExtension(pattern);

                    HelperHTTP.mimeMap.TryGetValue(ext, out mimeMatch);

                    mimeType = mimeMatch;


                }
                catch (Exception e)
                {

                    HelperGeneral.log("engine pages pattern for request for " + pattern + " process eorr : " + e.Message + " --> " + e.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if ((opsURI.IndexOf(HelperWebPattern.PATTERN_BASE_ENGINE_LOCALE) >= 0))
            {

                // Locale files follow the same asset path, size and MIME steps as engine pages,
                // including the choice of folder by the protocol flag.
                HelperGeneral.log("Pattern engine locale detected : " + opsURI);

                string pattern = "";
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    pattern = "fendaza" + opsURI;
                }
                else {
                    pattern = "edulocal" + opsURI;
                }

                // bypass variable confuser for static
                int pos = pattern.IndexOf("?");

                if (pos >= 0)
                {

                    pattern = pattern.Substring(0, pos);

                }


                try
                {

                    data = mainActivity.Assets.Open(pattern);

                    dataSize = HelperStreamByte.readStreamForSize(data);

                    data.Close();

                    data = mainActivity.Assets.Open(pattern, Access.Random);

                    statusCode = HelperHTTP.HTTP_CODE_OK;


                    string mimeMatch = "";
                    string ext = HelperGeneral.getRealFileExtension(pattern);

                    HelperHTTP.mimeMap.TryGetValue(ext, out mimeMatch);

                    mimeType = mimeMatch;


                }
                catch (Exception e)
                {

                    HelperGeneral.log("engine pages locale for request for " + pattern + " process eorr : " + e.Message + " --> " + e.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if ((opsURI.IndexOf(HelperWebPattern.PATTERN_BASE_ENGINE_FILES) >= 0))
            {

                HelperGeneral.log("Pattern engine files detected : " + opsURI);

                // Engine files always use the first asset folder name, whatever the protocol flag
                // says.
                string pattern = "fendaza" + opsURI;

                // bypass variable confuser for static
                int pos = pattern.IndexOf("?");

                if (pos >= 0)
                {

                    pattern = pattern.Substring(0, pos);

                }


                try
                {

                    data = mainActivity.Assets.Open(pattern);

                    dataSize = HelperStreamByte.readStreamForSize(data);

                    data.Close();

                    data = mainActivity.Assets.Open(pattern, Access.Random);

                    statusCode = HelperHTTP.HTTP_CODE_OK;


                    string mimeMatch = "";
                    string ext = HelperGeneral.getRealFileExtension(pattern);

                    HelperHTTP.mimeMap.TryGetValue(ext, out mimeMatch);

                    mimeType = mimeMatch;


                }
                catch (Exception e)
                {

                    HelperGeneral.log("engine pages files for request for " + pattern + " process eorr : " + e.Message + " --> " + e.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;


                     // On failure, the stream opened so far, if there is one, is disposed before
                     // the 500.
                     if (data != null)
                        data.Dispose();
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_COMBINED_WIDGET_STORAGE) >= 0)
            {
                // Widget storage repeats the storage API branch with the same lock and the same
                // result handling; only the log texts and the error message differ.
                using (HTTPComponentStorageAPI httpcomp = new HTTPComponentStorageAPI(mainActivity, opsURI, postParam, listenerRequest))
                {

                    // Storage API

                    HelperGeneral.log("widget storage request started : " + opsURI);

                    try
                    {

                        StorageAPIResult res = null;

                        /**
                         * LOCK !!!
                         */
                        lock (((MainActivity)mainActivity).getStorageAPILocker())
                        {

                            try
                            {
                                // As in the storage API branch, an exception here is logged and
                                // turned into a null result, which is rethrown after the lock and
                                // becomes a 500.
                                res = httpcomp.performURIProcessing();
                            }
                            catch (Exception Texc)
                            {
                                HelperGeneral.log("HTTP handler widget storage API error : " + Texc.Message);
                                res = null;
                            }
                        }

                        if (res == null)
                        {
                            throw new Exception("Return value failed - QWA");
                        }

                        statusCode = HelperHTTP.HTTP_CODE_OK;

                        mimeType = res.mimeType;



                        if (res.resultIsStream)
                        {

                            data = res.streamResult;

                            dataSize = res.streamSize;

                            if (res.refZip != null)
                            {
                                refZip = res.refZip;
                            }

                        }
                        else
                        {

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res.textResult);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;

                        }

                        return;


                    }
                    catch (Exception exc)
                    {

                        HelperGeneral.log("API widget storage processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                        statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;

                        return;
                    }

                }
            }
			else if (opsURI.IndexOf(HelperWebPattern.PATTERN_PLAYER_SAVE_WIDGET_IMAGE) >= 0)
			{

                HelperGeneral.log("save image from widget started : " + opsURI);

				try
				{

                    // The image arrives base64 encoded in the POST field data, and a leading
                    // BASE64_IMG_MARKER, if present, is removed before decoding. A missing field
                    // or invalid base64 throws and gives a 500.
                    string imgData = postParam["data"];
                    if(imgData.StartsWith(HelperGeneral.BASE64_IMG_MARKER)) {
                        imgData = imgData.Substring(HelperGeneral.BASE64_IMG_MARKER.Length);
                    }

                    byte[] binImg = Convert.FromBase64String(imgData);

                    // The file name prefix depends on the current language: the English setting,
                    // compared case-insensitively, switches to image_, and any other language
                    // keeps the default. A timestamp and the JPG extension follow.
                    string filenameFinal = "gambar_";

                    if (((MainActivity)mainActivity).getCurrentLanguage().ToLower() == HelperLangpack.LANGUAGE_SYSTEM_ENGLISH.ToLower())
                    {
                        filenameFinal = "image_";
                    }

                    filenameFinal = filenameFinal + HelperGeneral.getFormattedDateTimeForFileSave(DateTime.Now) + HelperHTTP.EXTENSION_JPG;

					// The image is saved to the device documents and also handed to the activity.
					// The reply is the chosen file name as plain text.
					HelperAndroid.saveImageFileToDocument(mainActivity, binImg, filenameFinal);

					((MainActivity)mainActivity).setImageDataForSaving(binImg);

					statusCode = HelperHTTP.HTTP_CODE_OK;

                    mimeType = HelperHTTP.MIME_TXT;

                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(filenameFinal);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;


				}
				catch (Exception exc)
				{

					HelperGeneral.log("save image from widget processor eorr : " + exc.Message + " --> " + exc.StackTrace);

					statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;


				}

			}
            else if (opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_INSERT_NEW) >= 0)
            {

                HelperGeneral.log("insert new notes data system :" + opsURI);

                try
                {


                    // All six POST fields must be present, because the dictionary indexer throws
                    // on a missing key, and x, y and page must convert to integers. A blank type
                    // is refused before anything is written.
                    int x = Convert.ToInt32(postParam["x"]);

                    int y = Convert.ToInt32(postParam["y"]);

                    string title = postParam["title"];

                    string noteData = postParam["data"];

                    string type = postParam["type"];

                    int page = Convert.ToInt32(postParam["page"]);

                    HelperGeneral.log("new notes data => x=" + x.ToString() + " ,y=" + y.ToString() + ",title=" + title + ",data=" + noteData + ",type=" + type + ",page=" + page.ToString());


                    if (type.Trim() == "")
                    {
                        throw new Exception("empty type detected");
                    }

                    ((MainActivity)mainActivity).getBossDB().notesUserAddData(((MainActivity)mainActivity).getConfigData().openedPlayerID, x, y, type, page, title, noteData);

                    ((MainActivity)mainActivity).notifyPlayeraboutEditingNotes(true);




                    // The note is stored against the player ID currently opened in the config, and
                    // the player is told that notes changed. The reply is a fixed ok object; no
                    // value from the database call is used for it.
                    string res = "{\"status\":\"ok\"}";

                    statusCode = HelperHTTP.HTTP_CODE_OK;

                    mimeType = HelperHTTP.MIME_JSON;

                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;


                }
                catch (Exception exc)
                {

                    HelperGeneral.log("user notes insert new request processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_LIST_ALL) >= 0)
            {

                HelperGeneral.log("get all notes system :" + opsURI);

                try
                {


                    // hasResult is filled by the database call but not consulted, so res is sent
                    // as JSON whether or not notes were found.
                    bool hasResult = false;

                    string res = "";

                    ((MainActivity)mainActivity).getBossDB().notesGetAllData(((MainActivity)mainActivity).getConfigData().openedPlayerID, out hasResult, out res);



                    statusCode = HelperHTTP.HTTP_CODE_OK;

                    mimeType = HelperHTTP.MIME_JSON;

                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;


                }
                catch (Exception exc)
                {

                    HelperGeneral.log("user notes get all data request processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_PAGE_LIST) >= 0)
            {
                HelperGeneral.log("get notes system in page :" + opsURI);

                // Without page= after the pattern, nothing is set and the reply is 400.
                if (opsURI.IndexOf("page=") >= 0)
                {

                    string sub = opsURI.Substring(opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_PAGE_LIST));

                    // the page's cache-buster is cut as on every other route
                    if (sub.IndexOf(HelperWebPattern.PATTERN_IGNORED) >= 0) { sub = sub.Substring(0, sub.IndexOf(HelperWebPattern.PATTERN_IGNORED)); }


                    int spos = sub.IndexOf("page=");

                    if (spos >= 0)
                    {


                        // The page value runs to the end of what remains, so any other trailing
                        // text makes Convert.ToInt32 throw, which gives a 500.
                        string page = sub.Substring(spos + "page=".Length);

                        HelperGeneral.log("get notes for page : " + page);

                        try
                        {


                            string res = ((MainActivity)mainActivity).getBossDB().notesGetDataForPage(((MainActivity)mainActivity).getConfigData().openedPlayerID, Convert.ToInt32(page));

                            statusCode = HelperHTTP.HTTP_CODE_OK;

                            mimeType = HelperHTTP.MIME_JSON;

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;


                        }
                        catch (Exception exc)
                        {

                            HelperGeneral.log("user notes get data for specific page request processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                            statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                        }
                    }

                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_DETAIL) >= 0)
            {

                HelperGeneral.log("get notes detail :" + opsURI);

                // Without id= after the pattern, the reply is the default 400.
                if (opsURI.IndexOf("id=") >= 0)
                {

                    string sub = opsURI.Substring(opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_DETAIL));

                    // the page's cache-buster is cut as on every other route
                    if (sub.IndexOf(HelperWebPattern.PATTERN_IGNORED) >= 0) { sub = sub.Substring(0, sub.IndexOf(HelperWebPattern.PATTERN_IGNORED)); }


                    int spos = sub.IndexOf("id=");

                    if (spos >= 0)
                    {


                        // The id runs to the end of what remains. It is combined with the page index
                        // currently open in the player.
                        string id = sub.Substring(spos + "id=".Length);

                        HelperGeneral.log("get notes detail for id : " + id);

                        try
                        {


                            string res = ((MainActivity)mainActivity).getBossDB().notesGetDataDetail(((MainActivity)mainActivity).getConfigData().openedPlayerID, id, ((MainActivity)mainActivity).getCurrentOpenedPageIndex());

                            statusCode = HelperHTTP.HTTP_CODE_OK;

                            mimeType = HelperHTTP.MIME_JSON;

                            byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                            data = new MemoryStream(resultbyte);

                            dataSize = data.Length;


                        }
                        catch (Exception exc)
                        {

                            HelperGeneral.log("user notes get detail  processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                            statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                        }
                    }

                }

            }
            else if (opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_UPDATE) >= 0)
            {

                HelperGeneral.log("update notes data system :" + opsURI);

                try
                {


                    // The update needs id, title, data and type in the POST fields. Only a blank
                    // id is refused explicitly, and the reply is the string the database update
                    // returns.
                    string id = postParam["id"];

                    string title = postParam["title"];

                    string noteData = postParam["data"];

                    string type = postParam["type"];

                    HelperGeneral.log("update notes data => ,title=" + title + ",data=" + noteData + ",type=" + type + ",id=" + id);


                    if (id.Trim() == "")
                    {
                        throw new Exception("empty id detected");
                    }

                    string res = ((MainActivity)mainActivity).getBossDB().notesUserUpdateData(((MainActivity)mainActivity).getConfigData().openedPlayerID, id, type, title, noteData);

                    ((MainActivity)mainActivity).notifyPlayeraboutEditingNotes(true);


                    statusCode = HelperHTTP.HTTP_CODE_OK;

                    mimeType = HelperHTTP.MIME_JSON;

                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;


                }
                catch (Exception exc)
                {

                    HelperGeneral.log("user notes insert new request processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }
            }
            else if (opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_DELETE) >= 0)
            {

                HelperGeneral.log("delete notes data system :" + opsURI);

                try
                {



                    // Only id is read, and a blank id is refused before the database call. After
                    // removal the player is notified and the database reply is returned as JSON.
                    string id = postParam["id"];
                     
                    

                    HelperGeneral.log("delete notes data => id=" + id);


                    if (id.Trim() == "")
                    {
                        throw new Exception("empty id detected");
                    }

                    string res = ((MainActivity)mainActivity).getBossDB().notesRemoveData(((MainActivity)mainActivity).getConfigData().openedPlayerID, id);

                    ((MainActivity)mainActivity).notifyPlayeraboutEditingNotes(true);


                    statusCode = HelperHTTP.HTTP_CODE_OK;

                    mimeType = HelperHTTP.MIME_JSON;

                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;


                }
                catch (Exception exc)
                {

                    HelperGeneral.log("user notes remove notes request processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }
            }
            else if (opsURI.IndexOf(HelperWebPattern.DRATALIN_PATTERN_ACTION_NOTES_DELETE_ALL) >= 0)
            {

                HelperGeneral.log("delete ALL notes data system :" + opsURI);

                try
                {


                    // Removes every note of the content currently opened in the player; no POST
                    // field is read.
                    string res = ((MainActivity)mainActivity).getBossDB().notesClearForContent(((MainActivity)mainActivity).getConfigData().openedPlayerID);

                    ((MainActivity)mainActivity).notifyPlayeraboutEditingNotes(true);


                    statusCode = HelperHTTP.HTTP_CODE_OK;

                    mimeType = HelperHTTP.MIME_JSON;

                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(res);

                    data = new MemoryStream(resultbyte);

                    dataSize = data.Length;


                }
                catch (Exception exc)
                {

                    HelperGeneral.log("user notes remove all request processor eorr : " + exc.Message + " --> " + exc.StackTrace);

                    statusCode = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                }
            }
            else if (opsURI.IndexOf(HelperWebPattern.PATTERN_COMBINED_URL_DATA) >= 0) {

                // The pattern is removed by its length, not by its position, so this branch
                // assumes the rewritten URI begins with PATTERN_COMBINED_URL_DATA. The remainder
                // is then cut at both ignored markers, first the main one and then the
                // alternative.
                string subopsURI = opsURI.Substring(HelperWebPattern.PATTERN_COMBINED_URL_DATA.Length);

                int subpos = subopsURI.IndexOf(HelperWebPattern.PATTERN_IGNORED);

                if (subpos >= 0) {
                    subopsURI = subopsURI.Substring(0, subpos);
                }

                subpos = subopsURI.IndexOf(HelperWebPattern.PATTERN_IGNORED_ALTERNATIVE);

                if (subpos >= 0)
                {
                    subopsURI = subopsURI.Substring(0, subpos);
                }


                HelperGeneral.log("MAIN target in OBB fetch : " + opsURI + " --> " + subopsURI);

				// point1 seperator
				int temp_pos1 = subopsURI.IndexOf("/");

				// The first path segment names the content package and the rest is the resource
				// inside it. A remainder without any slash matches no case and answers 400.
				if (temp_pos1 >= 0) { 


                    string temp_pack = subopsURI.Substring(0,temp_pos1);

                    string temp_rest = subopsURI.Substring(temp_pos1+1);

                    string temp_restPath = temp_rest;

                    // The query is removed only for the parent-segment check. temp_rest keeps it,
                    // because the availability check below looks for its marker there.
                    int temp_queryPos = temp_restPath.IndexOf("?");

                    if (temp_queryPos >= 0)
                    {
                        temp_restPath = temp_restPath.Substring(0, temp_queryPos);
                    }

                    // A .. segment in either part is refused with 400 before any file or zip
                    // lookup.
                    if (hasParentSegment(temp_pack) || hasParentSegment(temp_restPath))
                    {
                        HelperGeneral.log("Invalid resource path : " + subopsURI);

                        statusCode = HelperHTTP.HTTP_CODE_BAD_REQUEST;

                        return;
                    }

                    // entryPath is the resource's path inside the OBB with the query removed, and
                    // its MD5 hash becomes the cache file name. As a result, every query variant
                    // of the same path maps to one cache file.
                    string entryPath = HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/" + HelperWebPattern.PATTERN_BASE_BSE_CONTENT + "/" + temp_pack + "/" + temp_rest;

                    // CACHE TEMP !
                    subpos = entryPath.IndexOf("?");

				    if (subpos >= 0)
				    {
                        entryPath = entryPath.Substring(0, subpos);
				    }

                    // Cache files are looked up in this temporary directory under their hashed
                    // names.
                    Java.IO.File temp_folder = HelperAndroid.getActionDirInTemp(mainActivity);

                    string temp_targetFilename = HelperAndroid.HelperCrypto.hashMD5(entryPath);

                    // widget_func is the path prefix that marks widget component requests inside a
                    // package.
                    string widget_func = HelperWebPattern.PATTERN_BASE_CONTENT_COMPONENT + "/" + HelperWebPattern.PATTERN_BASE_CONTENT_COMPONENT_WIDGETS + "/";

                    // This marker turns the request into an availability check instead of a
                    // content fetch. checkQuery starts at "src=" and holds the "&"-separated check
                    // parameters.
                    int checkQueryPos = temp_rest.IndexOf("?src=cek&type=");

                    if (checkQueryPos >= 0)
                    {
                        // source check

                        HelperGeneral.log("HTTP request in source check:" + widget_func);

                        // checkQuery skips the question mark, and temp_processed is the resource
                        // path before the marker.
                        string checkQuery = temp_rest.Substring(checkQueryPos + 1);

                        string temp_processed = temp_rest.Substring(0, checkQueryPos);

						// The exceptions thrown in this availability check are not inside any try
						// block in this method. They propagate to the caller of performOperation
						// instead of producing a status code here.
						if (temp_rest.IndexOf(widget_func) == 0)
						{
							// WIDGET

							HelperGeneral.log("HTTP request in source check WIDGET");

							// trim
							string widgetPath = temp_processed.Substring(widget_func.Length);


							// The widget ID is the segment before the first slash after the widget
							// prefix. A path without a further slash makes Substring throw.
							int slashPos = widgetPath.IndexOf("/");

							string widgetID = widgetPath.Substring(0, slashPos);

							//    parse

							string[] checkParams = checkQuery.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);

							// Exactly four non-empty &-separated parameters are required. The
							// value of the third goes to the resource fetcher and the value of the
							// fourth is the wanted version: with a=1&b=2&c=u&d=7 the version is 7.
							// Values are read as the second piece of a split on =, so a value that
							// itself contains = is cut there.
							if (checkParams.Length != 4)
							{
								throw new Exception("Component check request invalid");
							}

							int ver = int.Parse(checkParams[3].Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries)[1]);

							HelperGeneral.log("HTTP request in source check WIDGET wanted version : " + ver.ToString());

							bool needDownload = false;

                            //      current package MARKET FIRST
                            Java.IO.File widgetMarketRootDir = HelperAndroid.getWidgetComponentFromStore(widgetID);

							// An installed market copy of the widget is checked first. A version
							// at or above the wanted one answers OK with 200; anything lower asks
							// for a download.
							if (widgetMarketRootDir.Exists())
							{

								// check is not upgrade needed

                                int current_code = HelperAndroid.getMarketWidgetComponentVersion(widgetMarketRootDir, widgetID);

								HelperGeneral.log("HTTP request in source check WIDGET MARKET current version : " + current_code.ToString());

								if (current_code >= ver)
								{
									// send bypass

									statusCode = HelperHTTP.HTTP_CODE_OK;

									mimeType = HelperHTTP.MIME_TXT;

									byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes("OK");

									data = new MemoryStream(resultbyte);

									dataSize = data.Length;

									HelperGeneral.log("HTTP request in source check WIDGET MARKET send OK");


								}
								else
								{
									// download more
									needDownload = true;

								}

							}
							else {

                                // Without a market copy, the widget manifest is looked up in the
                                // OBB with the entry name matched case-insensitively. No manifest
                                // means a download is needed.
                                HelperGeneral.log("HTTP request in source check WIDGET PREINSTALLED ");

                                // semi preinstalled in OBB WIDGET

                                zipFile = new ZipFile(HelperAndroid.getObbFileObject(mainActivity).AbsolutePath);

                                // The OBB zip is kept in zipFile, so it can be closed once the
                                // version check is done.
                                zipFile.Password = HelperAndroid.DEPLOY_OBB_PASSWORD;

                                entryPath = HelperWebPattern.PATTERN_BASE_CONTENT_COMPONENT_WIDGETS + "/" + widgetID + "/" + HelperContent.WIDGET_MANIFEST_NAME;

								int entryIndex = zipFile.FindEntry(entryPath,true);

								if (entryIndex < 0)
								{

									needDownload = true;


								}
								else
								{
									// check is not upgrade needed

                                    // we use manifest version file - fast
                                    using (MemoryStream manifestBuffer = new MemoryStream())
                                    {

                                        // Only the manifest is read, into memory, and its version
                                        // is parsed from the text, so the widget itself is not
                                        // extracted for the check.
                                        ZipEntry manifestEntry = zipFile.GetEntry(entryPath);

                                        zipFile.GetInputStream(manifestEntry).CopyTo(manifestBuffer);

                                        string widgetManifestContent = System.Text.Encoding.UTF8.GetString(manifestBuffer.ToArray());

                                        manifestBuffer.Close();

                                        int current_code = HelperAndroid.getMarketWidgetComponentVersion(widgetManifestContent);

                                        HelperGeneral.log("HTTP request in source check WIDGET PREINSTALLED current version:" + current_code.ToString());


                                        if (current_code >= ver)
									    {
										    // send bypass

										    statusCode = HelperHTTP.HTTP_CODE_OK;

										    mimeType = HelperHTTP.MIME_TXT;

										    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes("OK");

										    data = new MemoryStream(resultbyte);

										    dataSize = data.Length;

										    HelperGeneral.log("HTTP request in source check WIDGET PREINSTALLED send OK");

									    }
									    else
									    {
										    // download more
										    needDownload = true;

									    }
                                    }
								}


							}

							// Nothing is streamed from the zip in this check, so it is closed here
							// whichever path opened it.
							if (zipFile != null)
							{
								zipFile.Close();
							}

							// A needed download is queued on the resource fetcher thread with the
							// wanted version. The throw that follows keeps the caller from getting
							// an OK for a widget that is not there yet.
							if (needDownload)
							{
								// no available package -> call download
                                
								((MainActivity)mainActivity).getResourceFetcherThread().postNewJob(checkParams[2].Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries)[1], EduMarketResourceFetcher.EDUMARKET_RESOURCE_COMPONENT,widgetID,widgetID,ver,false);

								throw new Exception("Component availability requires download");

							}



						}
                        else if((temp_rest.IndexOf(HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO + "/") == 0)
                                ||
                                (temp_rest.IndexOf(HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO + "/") == 0)
                                ) {

                            // Audio and video checks take exactly three parameters, and the value
                            // of the third goes to the fetcher.
                            string[] checkParams = checkQuery.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);

                            if (checkParams.Length != 3)
                            {
                                throw new Exception("Component check request invalid");
                            }


                            HelperGeneral.log("HTTP request in source check AV");


                            // Dropping the first segment of the path before the marker removes the
                            // audio or video folder name, leaving the file name used by the store
                            // lookup and the fetcher.
                            int slashPos = temp_processed.IndexOf("/");

                            string avfilename = temp_processed.Substring(slashPos + 1);


                            // avfilename : content_id/file_bsec

                            Java.IO.File avMarketPakFile = HelperAndroid.getContentPackageStoreResource(temp_pack, avfilename);

                            Java.IO.File avMarketPakRootDir = HelperAndroid.getPackageDirFromStore(temp_pack);


                            // needAVfetch asks the fetcher for a job. extractOnly is set when the
                            // package data exists, in the store or in the OBB, but the cache copy
                            // with the current version prefix is missing, so the job only has to
                            // extract it.
                            bool needAVfetch = false;
                            bool extractOnly = false;


                            // package to cache
                            Java.IO.File avTempTargetFileInCache = new Java.IO.File(temp_folder, HelperGeneral.CACHE_PREFIX_VERSION_CURRENT + temp_targetFilename);


                            HelperGeneral.log("REquest AV data : " 
                                              + "tempTargetInCache=" + avTempTargetFileInCache.AbsolutePath
                                              + " , storePakFile=" + avMarketPakFile.AbsolutePath
                                              + " , storePakRootDir=" + avMarketPakRootDir.AbsolutePath
                                              );


                            // With a store package present, OK is sent only if the cache copy also
                            // exists.
                            if (avMarketPakFile.Exists())
                            {

                                if (avTempTargetFileInCache.Exists())
                                {
                                    statusCode = HelperHTTP.HTTP_CODE_OK;

                                    mimeType = HelperHTTP.MIME_TXT;

                                    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes("OK");

                                    data = new MemoryStream(resultbyte);

                                    dataSize = data.Length;


                                    HelperGeneral.log("HTTP request in source check AV MARKET send OK");
                                }
                                else {

                                    needAVfetch = true;

                                    extractOnly = true;

                                }



                            }
                            else {


                                // semi preinstalled in OBB WIDGET

                                zipFile = new ZipFile(HelperAndroid.getObbFileObject(mainActivity).AbsolutePath);

                                // Without a store package, the OBB is searched for entryPath. An
                                // absent entry means a full fetch; a present entry with a cache
                                // copy answers OK; a present entry without one asks for extraction
                                // only.
                                zipFile.Password = HelperAndroid.DEPLOY_OBB_PASSWORD;

                                HelperGeneral.log("HTTP request in source check AV with piece name : " + entryPath);

                                int entryIndex = zipFile.FindEntry(entryPath, true);

                                if (entryIndex < 0)
                                {

                                    needAVfetch = true;


                                }
                                else
                                {

                                    //check cache
                                    if (avTempTargetFileInCache.Exists())
                                    {
                                        statusCode = HelperHTTP.HTTP_CODE_OK;

                                        mimeType = HelperHTTP.MIME_TXT;

                                        byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes("OK");

                                        data = new MemoryStream(resultbyte);

                                        dataSize = data.Length;

                                        HelperGeneral.log("HTTP request in source check AV PREINSTALLED send OK : " + entryPath);
                                    }
                                    else
                                    {

                                        needAVfetch = true;

                                        extractOnly = true;

                                    }

                                }

                            }

                            if (zipFile != null)
                            {
                                zipFile.Close();
                            }

                            // The job type follows the folder, video for the video folder and
                            // audio otherwise, and the version argument is 0.
                            if (needAVfetch)
                            {
                                // no available package -> call download

                                if (temp_rest.IndexOf(HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO + "/") == 0)
                                {
                                    ((MainActivity)mainActivity).getResourceFetcherThread().postNewJob(checkParams[2].Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries)[1], EduMarketResourceFetcher.EDUMARKET_RESOURCE_VIDEO,temp_pack,avfilename,0,extractOnly);
                                }
                                else {

                                    ((MainActivity)mainActivity).getResourceFetcherThread().postNewJob(checkParams[2].Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries)[1], EduMarketResourceFetcher.EDUMARKET_RESOURCE_AUDIO,temp_pack,avfilename,0,extractOnly);
                                }
                                

                                throw new Exception("Resourve availability requires download");

                            }
                        }
                        else
                        {

                            // Availability checks exist only for widgets, video and audio; any
                            // other path throws.
                            throw new Exception("Check component not avilable");
                        }

					}
                    else if (temp_rest.IndexOf(widget_func) == 0) {

                        // WIDGET HTTP ACCESS

                        // trim
                        string widgetPath = temp_rest.Substring(widget_func.Length);


                        // Plain widget requests are served from an extracted cache file named by
                        // the MD5 of the widget path if one exists, and otherwise straight from a
                        // zip.
                        int slashPos = widgetPath.IndexOf("/");

                        string widgetID = widgetPath.Substring(0,slashPos);

                        try
                        {

                            temp_folder = HelperAndroid.getActionDirInTemp(mainActivity);

                            temp_targetFilename = HelperAndroid.HelperCrypto.hashMD5(widgetPath);

                            Java.IO.File widgetTarget = new Java.IO.File(temp_folder, temp_targetFilename);

                            if (widgetTarget.Exists())
                            {

                                serveFromZip = false;

                                HelperGeneral.log("fetch widget data NON OBB :" + entryPath);

                            }
                            else
                            {

                                HelperGeneral.log("perform widget extract to cache mechanism:" + entryPath);

                                // An installed market widget is opened with its own component
                                // password, and the entry is the widget path itself. Otherwise the
                                // OBB is used with the deploy password, and the entry lies under
                                // the widgets folder.
                                Java.IO.File widgetPossible = HelperAndroid.getWidgetComponentFromStore(widgetID);

                                if (widgetPossible.Exists())
                                {
                                    zipFile = new ZipFile(widgetPossible.AbsolutePath);

                                    zipFile.Password = HelperAndroid.getPasswordForComponentLib(widgetID);

                                    entryPath = widgetPath;

                                }
                                else
                                {

                                    zipFile = new ZipFile(HelperAndroid.getObbFileObject(mainActivity).AbsolutePath);

                                    zipFile.Password = HelperAndroid.DEPLOY_OBB_PASSWORD;

                                    HelperGeneral.log("perform widget extract with OBB password");


                                    entryPath = HelperWebPattern.PATTERN_BASE_CONTENT_COMPONENT_WIDGETS + "/" + widgetPath;

                                }


                                // A missing entry throws; the catch below logs it and leaves the
                                // status at the default 400.
                                if (zipFile.FindEntry(entryPath, true) < 0)
                                {
                                    throw new Exception("Data widgets not exist in OBB");
                                }

                                ZipEntry entry = zipFile.GetEntry(entryPath);

                                // A directory entry is served as its index.html, so entryPath is
                                // expected to end with a slash for the joined name to resolve.
                                if (entry.IsDirectory)
                                {
                                    entry = zipFile.GetEntry(entryPath + "index.html");
                                }

                                // The zip is not closed on success because the entry stream is
                                // read from it, so it is passed out in refZip. dataSize is the
                                // entry's uncompressed size.
                                data = zipFile.GetInputStream(entry);

                                refZip = zipFile;

                                dataSize = entry.Size;

                            }

                            if (serveFromZip == false)
                            {

                                // A cached widget file is served through EduFileStream, and its
                                // size is the length that stream reports.
                                data = new EduFileStream(widgetTarget.AbsolutePath, FileMode.Open, FileAccess.Read);

                                dataSize = data.Length;

                            }

                            HelperGeneral.log("Data in widget size for " + entryPath + " = " + dataSize.ToString());

                            statusCode = HelperHTTP.HTTP_CODE_OK;


                            // The extension comes from entryPath. On the cached path this is still
                            // the OBB-style path set earlier, which ends in the same file name.
                            string mimeMatch = "";
                            string ext = HelperGeneral.getRealFileExtension(entryPath);

                            HelperHTTP.mimeMap.TryGetValue(ext, out mimeMatch);

                            mimeType = mimeMatch;


                        }
                        catch (Exception exc)
                        {

                            // Only a zip this branch opened is closed, and the status is not
                            // changed, so a failed widget fetch answers 400.
                            if (serveFromZip && zipFile != null)
                            {
                                zipFile.Close();
                            }



                            HelperGeneral.log("exception in OBB EXISTS assets fetch : " + subopsURI + " --> " + exc.Message + " -> " + exc.StackTrace);
                        }




					}
					else {


                        // ZIPFILE CACHE ADAPTER !!
                        try
                        {

                            // A resource has two possible cache names: the plain MD5 name and the
                            // same name with the current version prefix. Finding either one serves
                            // the resource from the cache instead of a zip.
                            Java.IO.File targetFile = new Java.IO.File(temp_folder, temp_targetFilename);

                            Java.IO.File versionedCacheFile = new Java.IO.File(temp_folder,HelperZone.HelperGeneral.CACHE_PREFIX_VERSION_CURRENT + temp_targetFilename);

                            bool isStreamEncrypted = false;

                            if ((targetFile.Exists()) || (versionedCacheFile.Exists()))
                            {

                                serveFromZip = false;

                                // Audio and video are always read from the version-prefixed cache
                                // copy, which is encrypted. The hashed name is returned in
                                // cacheFileName because the key below is derived from it.
                                if ((temp_rest.IndexOf(HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO + "/") == 0)
                                ||
                                (temp_rest.IndexOf(HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO + "/") == 0)
                                ) {

                                    // Audio and video switch to the prefixed file even when only
                                    // the plain one exists. If the prefixed file is absent,
                                    // opening it throws and the catch answers 400.
                                    targetFile = new Java.IO.File(temp_folder,HelperZone.HelperGeneral.CACHE_PREFIX_VERSION_CURRENT + temp_targetFilename);

                                    isStreamEncrypted = true;

                                    cacheFileName = temp_targetFilename;

                                }
                                else
                                {
                                    // Any other file type keeps the plain name and is served
                                    // without decryption.
                                    isStreamEncrypted = false;
                                }


                                HelperGeneral.log("fetch data NON OBB INTERNAL :" + entryPath);


                            }
                            else
                            {

                                // With no cache copy, the source is chosen in order. First comes a
                                // store package for the content, where audio and video live in a
                                // separate per-file resource zip with its own password and every
                                // other file sits under pack/path in the package zip. Otherwise
                                // the OBB is used, with the deploy password and the entryPath
                                // built above.
                                HelperGeneral.log("perform OBB extract to cache mechanism:" + entryPath);

                                // BSE Storepak SCAN

                                Java.IO.File storePackageFile = HelperAndroid.getPackageFromStore(temp_pack);

                                HelperGeneral.log("perform test storepak file:" + storePackageFile.AbsolutePath);


                                if (storePackageFile.Exists())
                                {

                                    // AV exception
                                    if ((temp_rest.IndexOf(HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO + "/") == 0)
                                        ||
                                        (temp_rest.IndexOf(HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO + "/") == 0)
                                        ) {

                                        // the path without its query, as the OBB lookup takes it
                                        int posS1 = temp_restPath.IndexOf("/");
                                        // rest2 drops the first segment, the audio or video
                                        // folder, so video/clip.bsec gives clip.bsec.
                                        string rest2 = temp_restPath.Substring(posS1+1);

                                        targetFile = HelperAndroid.getContentPackageStoreResource(temp_pack, rest2);

                                        if (!(targetFile.Exists())) {
                                           
                                            // A store package without the per-file resource fails
                                            // the request; this path does not fall back to the
                                            // OBB.
                                            throw new Exception("Market resource data not exist in market folder");

                                        }

                                        zipFile = new ZipFile(targetFile.AbsolutePath);

                                        zipFile.Password = HelperAndroid.getPasswordForStoreContentResource(temp_pack, rest2);

                                        entryPath = rest2;

								    }
                                    else {

                                        // reformat target
                                        entryPath = temp_pack + "/" + temp_restPath;

                                        HelperGeneral.log("perform use storepak file:" + entryPath);

                                        zipFile = new ZipFile(storePackageFile.AbsolutePath);

                                        zipFile.Password = HelperAndroid.getPasswordForStoreContent(temp_pack);

                                    }
                                                

								}
								else
								{


									HelperGeneral.log("perform use android OBB file:" + entryPath);

									// use OBB thereafter	

									zipFile = new ZipFile(HelperAndroid.getObbFileObject(mainActivity).AbsolutePath);

									zipFile.Password = HelperAndroid.DEPLOY_OBB_PASSWORD;

								}


                                // A package manifest, named pack/pack plus the manifest postfix,
                                // is not sent raw, and this step runs only when no cache copy of
                                // it exists. The database adapts its text for this package, and
                                // the player is told through the message bus whether content
                                // navigation is available, along with the chapter data. The
                                // adapted text goes back as JSON, and the zip is closed before the
                                // early return because nothing streams from it.
                                if (entryPath.EndsWith(temp_pack + "/" + temp_pack + HelperZone.HelperContent.CONTENT_MANIFEST_POSTFIX_PATTERN))
                                {
                                    /*
                                     * BSE MANIFEST PROCESS !
                                     */

                                    // original stream is the manifest

                                    using (MemoryStream manifestBuffer = new MemoryStream())
                                    {

                                        ZipEntry manifestEntry = zipFile.GetEntry(entryPath);

                                        zipFile.GetInputStream(manifestEntry).CopyTo(manifestBuffer);

                                        string manifestText = System.Text.Encoding.UTF8.GetString(manifestBuffer.ToArray());

                                        Boolean hasContentNavigation = false;
                                        Dictionary<string,string> chapterData = null;

                                        string manifestAdapted = ((MainActivity)mainActivity).getBossDB().processLogicAdaptContentManifest(mainActivity,manifestText,temp_pack,out hasContentNavigation,out chapterData);

                                        HelperAndroid.sendMessageBus(mainActivity, HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER, new object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_CONTENT_NAV_PLAYER_AVAILABILITY, hasContentNavigation ? "1" : "0", chapterData });


                                        statusCode = HelperHTTP.HTTP_CODE_OK;

									    mimeType = HelperHTTP.MIME_JSON;

									    byte[] resultbyte = System.Text.Encoding.UTF8.GetBytes(manifestAdapted);

									    data = new MemoryStream(resultbyte);

									    dataSize = data.Length;

                                        manifestBuffer.Close();
                                    }

                                    zipFile.Close();
                                    return;



                                }

                                // serveFromZip is still true on this path, since only the cache
                                // branch clears it.
                                if (serveFromZip)
                                {

                                    // Entry lookup ignores case. A missing entry throws, and the
                                    // catch answers 400.
                                    if (zipFile.FindEntry(entryPath, true) < 0)
                                    {

                                        throw new Exception("Data not exist in OBB");

									}

									ZipEntry entry = zipFile.GetEntry(entryPath);


									if (entry.IsDirectory)
									{
										entry = zipFile.GetEntry(entryPath + "index.html");
									}

									// As with widgets, the zip stays open for the entry stream and
									// is handed out in refZip. dataSize is the uncompressed entry
									// size.
									data = zipFile.GetInputStream(entry);

                                    refZip = zipFile;

									dataSize = entry.Size;

                                }


                            }


                            if (serveFromZip == false)
                            {

                                if (isStreamEncrypted)
                                {
                                    
                                    // Encrypted cache copies are read through XtsStream. Its key
                                    // is the SHA-1 hash of a fixed salt joined to the hashed cache
                                    // name, so each resource path gets its own key.
                                    data = new Rebex.Security.XtsStream(File.OpenRead(targetFile.AbsolutePath), HelperAndroid.HelperCrypto.hashSHA1(HelperStreamByte.AV_DATA_ENCRYPTED_SALT + cacheFileName));
                                }
                                else
                                {
                                    data = new EduFileStream(targetFile.AbsolutePath, FileMode.Open, FileAccess.Read);
                                }

                                // The size is whatever the chosen stream reports as its length.
                                dataSize = data.Length;


                            }

                            if (serveFromZip) {
                                HelperGeneral.log("REQUEST Data in OBB size for " + entryPath + " = " + dataSize.ToString());
                            }
                            else
                            {
                                HelperGeneral.log("REQUEST Data in ZIP size for " + targetFile.AbsolutePath + " = " + dataSize.ToString());
                            }

							statusCode = HelperHTTP.HTTP_CODE_OK;


							string mimeMatch = "";
							// The MIME type comes from entryPath's extension; an unknown extension
							// leaves mimeType null.
							string ext = HelperGeneral.getRealFileExtension(entryPath);

							HelperHTTP.mimeMap.TryGetValue(ext, out mimeMatch);

							mimeType = mimeMatch;

						}
                        catch (Exception exc)
						{

							// Closes only a zip that was opened for streaming, and leaves the
							// status at the default 400.
							if (serveFromZip && zipFile != null)
							{
								zipFile.Close();
							}



							HelperGeneral.log("exception in OBB EXISTS assets fetch : " + subopsURI + " --> " + exc.Message + " -> " + exc.StackTrace);
						}
					}
                }
            }

		}

        /// <summary>
        /// checks whether a relative path contains a parent directory segment
        /// </summary>
        private static bool hasParentSegment(string path)
        {
            // Splits on both slash kinds and flags only a segment that is exactly two dots. a/../b
            // and ..\x give true, while a..b, ... and an empty path give false.
            foreach (string segment in path.Split('/', '\\'))
            {
                if (segment == "..")
                {
                    return true;
                }
            }

            return false;
        }

        
    }

}
