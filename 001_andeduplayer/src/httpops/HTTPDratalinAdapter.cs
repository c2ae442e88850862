/*
 * Answers requests from the app's web pages by turning each request URI and its posted fields into
 * a market-server call or a local purchase, account or restore action, and returns the reply text
 * for the page. The constructor keeps the activity, the URI and the form fields.
 * performURIProcessing blocks on performInternalURIProcessing and turns any failure or empty reply
 * into one exception. That method first applies an account and market-connection gate, then runs
 * an if/else-if chain of substring tests on the URI, where the first match handles the request.
 * Handlers share the activity's config, market config, content database and downloader threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Runtime;
using Android.Graphics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using HelperZone;
using Android.Net.Wifi;
using Newtonsoft.Json.Linq;
using Java.Interop;
using Java.Util;
using and_eduplayer.marketops;

namespace and_eduplayer.httpops
{
    /// <summary>
    /// Single-request adapter: the URI and form fields are fixed when it is built and
    /// performURIProcessing reads them, so one instance serves one request. Dispose has an empty
    /// body because the instance holds no HTTP client or connector in its fields. Those are created
    /// and released inside each handler of performInternalURIProcessing.
    /// </summary>
    public class HTTPDratalinAdapter : IDisposable
    {
        /// <summary>
        /// Cast to MainActivity with as at most uses, so the activity given to the constructor must
        /// be a MainActivity. For any other Activity the cast yields null, and the first member
        /// access through it throws NullReferenceException, which performURIProcessing reports as
        /// its generic error. GetSystemService and GetExternalFilesDir are also called on it
        /// directly as a plain Activity.
        /// </summary>
        private Activity mainActivity;
        /// <summary>
        /// Serves two roles. Handlers test it with IndexOf against pattern constants to pick a
        /// route. Query-based handlers parse it as a Uri relative to
        /// EduUriExtensions.BasicHelperURI to read their parameters, so a relative path carrying a
        /// query string is accepted.
        /// </summary>
        private string originalURI;
        /// <summary>
        /// Posted form fields from the page. Handlers read the keys they need with the indexer, so
        /// an absent key throws KeyNotFoundException. A present but blank value is caught by the
        /// handler's own Trim test and rejected as a malformed security model. Either way the
        /// caller of performURIProcessing ends up with its generic error.
        /// </summary>
        private Dictionary<string, string> postParam;

        /// <summary>
        /// Stores the three arguments by reference, without checks or copies, so the handlers later
        /// read whatever the caller's dictionary holds when performURIProcessing runs. param must
        /// not be null: its Count and Keys are read here for logging, so a null dictionary fails at
        /// construction rather than inside a handler.
        /// </summary>
        public HTTPDratalinAdapter(Activity refActivity, string URI, Dictionary<string, string> param)
        {
            this.mainActivity = refActivity;
            this.originalURI = URI;
            this.postParam = param;

            HelperGeneral.log("data jalratra keys count = " + param.Count);

            // Only key names are logged here. Several handlers later log selected values as well,
            // such as the email on login and register and every posted value on the midtrans
            // notify route.
            foreach (string pk in param.Keys)
            {
                HelperGeneral.log("data jalratra keys : " + pk);
            }
        }


        /// <summary>
        /// Empty body: nothing owned by the instance needs releasing, because clients and
        /// connectors are created and disposed inside performInternalURIProcessing.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Blocking entry point for the caller. It starts the async handler and waits on it, so the
        /// calling thread is held for the lock call, any market reconnect and the network round
        /// trip. Whatever goes wrong inside, including the messages the handlers throw on purpose,
        /// is logged and swallowed here. The caller only ever sees one exception text, Data
        /// processing error !, for failures and empty replies alike.
        /// </summary>
        public string performURIProcessing()
        {
            string res = "";
            // Exceptions thrown inside an async method, even before its first await, are captured
            // in the returned task rather than raised by this call. That is why the call can sit
            // outside the try and still have its failures caught at Wait.
            Task<string> chainWorker = performInternalURIProcessing();
            try
            {
                chainWorker.Wait();
                res = chainWorker.Result;
            }catch(Exception irex)
            {
                // irex is the AggregateException raised by Wait, with the handler's exception as
                // its inner exception. The logged message and trace therefore belong to the
                // wrapper, not directly to the handler that threw.
                HelperGeneral.log("URI error dratalin adapter : " + irex.Message + " ===> " + irex.StackTrace);
                HelperAndroid.logAndroid("URI error dratalin adapter : " + irex.Message);
                
                // Resetting to empty lets the single check below turn a caught exception into the
                // same error as an empty reply.
                res = "";
            }

            // Trim makes whitespace-only replies count as empty, so a body of three spaces throws
            // here. Error JSON composed by a handler is non-empty and passes, so the page receives
            // it as a normal reply. Only blank results and exceptions swallowed above raise.
            if (res.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }

            return res;
        }

        /// <summary>
        /// Produces the reply for originalURI or throws. Phase one decides whether an account is
        /// required and, if the market has not been entered, reconnects under the config's
        /// connection lock. Phase two walks the if/else-if chain: IndexOf &gt;= 0 on the whole URI
        /// selects the first matching route. A URI containing two patterns therefore goes to the
        /// earlier one, and reordering branches changes routing. A URI matching none throws Unknown
        /// UI command model.
        /// </summary>
        private async Task<string> performInternalURIProcessing()
        {
            string resSTR = "";
            // Starts true, so every route not named in the exemption test below needs a stored
            // account and an entered market before its handler runs. That includes the voucher
            // purchase, restoration and device-name routes.
            bool needAccountValidation = true;

            HelperGeneral.log("jalratra adapter  processor start : " + originalURI);
            HelperAndroid.logAndroid("jalratra adapter  processor start : " + originalURI);
            //internal processor for dratalin should be in here
            //some exceptional URI should not require any validation : login, register, account deauth, forget password, acc activation
            //because dratalin can't constant with account information for setup the login / register uri post param
            if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_LOGIN_PATTERN) >= 0 ||
                originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_REGISTER_PATTERN) >= 0 ||
                originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_FORGOT_PWD_PATTERN) >= 0 ||
                originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_ACTIVATION_PATTERN) >= 0 ||
                originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_DEAUTHORIZE_PATTERN) >= 0 ||
                originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_REMOVAL) >= 0)
            {
                // Exemption is a substring test over the whole URI, query string included, and
                // covers login, register, forgot password, activation, deauthorize and account
                // removal. Because of this, the deauthorize and removal handlers perform their own
                // accountEdu check further down.
                HelperGeneral.log("Jalratra adapater do NOT NEED ACCOUNT");
                HelperAndroid.logAndroid("Jalratra adapater do NOT NEED ACCOUNT");
                needAccountValidation = false;
            }

            // When an account is required but accountEdu is empty, the method returns the
            // MARKET_NO_ACCOUNT_IN_APP constant at once. This happens before
            // getDratalinConnectionLock is called or any network request is made, so this case
            // never touches the lock.
            if (needAccountValidation)
            {
                if((mainActivity as MainActivity).getConfigData().accountEdu == "")
                {
                    resSTR = HelperZone.HelperEduStore.MARKET_NO_ACCOUNT_IN_APP;
                    return resSTR;
                }
            }
            

            // Kept as a separate test from the no-account check so that the early return above
            // happens before the lock call. Merging the two would have to keep that order.
            if (needAccountValidation)
            {
               
                HelperGeneral.log("Jalratra adapater NEED ACCOUNT :: " + (mainActivity as MainActivity).getConfigData().accountEdu);
                HelperAndroid.logAndroid("Jalratra adapater NEED ACCOUNT :: " + (mainActivity as MainActivity).getConfigData().accountEdu);
                //market is not entered
                
                HelperGeneral.log("jalratra adapter BEFORE LOCK ");
                //lock question : this process can only be accessed by accounted instance, if other instance presence, this operation may lead 
                //into illegal operation.
                (mainActivity as MainActivity).getConfigData().edumarketConfig.getDratalinConnectionLock(true);

                HelperGeneral.log("jalratra adapter AFTER LOCK : " + ((mainActivity as MainActivity).getConfigData().edumarketConfig.hasEnterMarket ? "In Market" : "Not in market"));

                // hasEnterMarket is read after getDratalinConnectionLock(true), so a reconnect
                // that another request completed during that call is seen here and not repeated.
                // When the flag is true the whole block is skipped, and the request goes on with
                // the stored token.
                if (!(mainActivity as MainActivity).getConfigData().edumarketConfig.hasEnterMarket)
                {
                    HelperGeneral.log("Jalratra adapater NEED ACCOUNT but not entered market yet");
                    //aggressive reauth to market
                    //even, if another reconnect are started from another thread,  so far the pre-condition request in reconnect
                    //are : has entered market , so the reconnect request will not be sent twice 
                    EduMarketCancelDialog dlg = new EduMarketCancelDialog();
                    dlg.refConfig = (mainActivity as MainActivity).getConfigData().edumarketConfig;
                    bool processPermission = true;

                    //print screen mode / mid generate mode should be ok when accessing login without internet connection
                    if (!HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                    {
                        //LIVE MODE NEED ACTIVE WIFI CONNECTION
                        if (HelperAndroid.getMacAddrees(mainActivity).Trim() == "" && ((WifiManager)mainActivity.GetSystemService(Context.WifiService)).IsWifiEnabled == false)
                        {
                            // Refusal needs both conditions at once: an empty MAC address from
                            // HelperAndroid.getMacAddrees and Wi-Fi switched off in WifiManager. A
                            // device that reports a MAC while Wi-Fi is off, or has Wi-Fi on with
                            // no MAC, goes on to connect. With PLAYER_USE_MID_VIRTUAL set, the
                            // test is skipped entirely.
                            processPermission = false;
                            // This early return leaves the block before its closing release call,
                            // so the lock is released explicitly just below. The reply is an error
                            // JSON carrying the translated market.connect_no_wifi text.
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("market.connect_no_wifi") + @"""}";
                            (mainActivity as MainActivity).getConfigData().edumarketConfig.getDratalinConnectionLock(false);
                            HelperGeneral.log("jalratra adapter EXIT3 LOCK");
                            return resSTR;
                        }
                    }

                    // When permission is refused, the error reply set above has already been
                    // returned after the lock was released.
                    if (processPermission == true)
                    {
                        //dratalin adapater is a part of web evaluation, so that's why i used V1 .
                        await EduMarketConnector.performConnect_V1((mainActivity as MainActivity).getConfigData(), mainActivity, dlg, "", "", true);
                        // The reconnect above passes an empty email and password and true, whereas
                        // the login handler passes the posted credentials and false. Its outcome
                        // is read only from hasEnterMarket afterwards. If the flag is still false,
                        // the request is answered with an error and the lock is released before
                        // returning.
                        if (!(mainActivity as MainActivity).getConfigData().edumarketConfig.hasEnterMarket)
                        {

                            // Chooses the failure reply. If the connector recorded a failing step
                            // other than EM_CONNECT_STEP_LOGIN_API, the page gets the translated
                            // market.conenct_failed_c text. If the login API step failed and
                            // login_connect_error_api holds that API's reply, the reply is
                            // returned unchanged, so the server's own message reaches the page. An
                            // empty saved reply falls back to the translated text.
                            if ((mainActivity as MainActivity).getConfigData().edumarketConfig.login_connect_error_message != HelperZone.HelperEduStore.EM_CONNECT_STEP_LOGIN_API)
                            {
                                resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("market.conenct_failed_c") + @"""}";
                            }
                            else
                            {
                                if ((mainActivity as MainActivity).getConfigData().edumarketConfig.login_connect_error_api == "")
                                {
                                    resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("market.conenct_failed_c") + @"""}";
                                }
                                else
                                {
                                    // Returned verbatim, without validateDratalinJSON, so whatever
                                    // the connector stored is exactly what the page receives.
                                    resSTR = (mainActivity as MainActivity).getConfigData().edumarketConfig.login_connect_error_api;
                                }
                            }

                            (mainActivity as MainActivity).getConfigData().edumarketConfig.getDratalinConnectionLock(false);
                            HelperGeneral.log("jalratra adapter EXIT2 LOCK");
                            return resSTR;
                        }
                    }

                }

                (mainActivity as MainActivity).getConfigData().edumarketConfig.getDratalinConnectionLock(false);
                // Normal end of the gate, reached when the market was already entered or the
                // reconnect succeeded; the two earlier releases cover the refusal and failure
                // returns. An exception from performConnect_V1 leaves the method without passing
                // any of these three release calls.
                HelperGeneral.log("jalratra adapter EXIT LOCK");


            }

            // The voucher purchase routes are tested first. Each builds a VoucherPurchaseConnector
            // from the activity's config, content database, language pack, current language and
            // in-app manager, and the using block disposes it whether the call returns or throws.
            // Connector failures are logged and rethrown with a route-specific prefix, which
            // performURIProcessing then replaces with its generic message. Results are returned
            // without validateDratalinJSON.
            if(originalURI.IndexOf(HelperWebPattern.VOUCHER_PURCHASE_INIT_GET_PRODUCT_DATA) >= 0)
            {
                using (and_eduplayer.paygate.VoucherPurchaseConnector purchaseController = new paygate.VoucherPurchaseConnector((mainActivity as MainActivity).getConfigData(),
                    (mainActivity as MainActivity).getBossDB(),
                    (mainActivity as MainActivity).getPureLangPack(),
                    (mainActivity as MainActivity).getCurrentLanguage(),
                    (mainActivity as MainActivity).getGoogleInAppManager(),
                    mainActivity))
                {
                    HelperGeneral.log("VOUCHER purchase get product : " + originalURI);
                    try
                    {
                        // The product string is returned as the page reply without a JSON check.
                        // An empty string here would become the generic error upstream.
                        resSTR = purchaseController.getAllVoucherProduct();
                    }
                    catch (Exception viex)
                    {
                        HelperGeneral.log("VOUCHER purchase get all product error : " + viex.Message + " --> " + viex.StackTrace);
                        throw new Exception("get product data error :" + viex.Message);
                    }
                }
            }
            else if(originalURI.IndexOf(HelperWebPattern.VOUCHER_PURCHASE_ACTION_GET_ALL_PENDING_PAYMENT) >= 0)
            {
                using (and_eduplayer.paygate.VoucherPurchaseConnector purchaseController = new paygate.VoucherPurchaseConnector((mainActivity as MainActivity).getConfigData(),
                    (mainActivity as MainActivity).getBossDB(),
                    (mainActivity as MainActivity).getPureLangPack(),
                    (mainActivity as MainActivity).getCurrentLanguage(),
                    (mainActivity as MainActivity).getGoogleInAppManager(),
                    mainActivity))
                {
                    HelperGeneral.log("VOUCHER purchase get all pending payment : " + originalURI);
                    try
                    {
                        resSTR = purchaseController.getAllUnverifiedOrder();
                        HelperGeneral.log("VOUCHER purchase get all pending payment result : " + resSTR);
                    }
                    catch (Exception viex)
                    {
                        HelperGeneral.log("VOUCHER purchase get all pending payment error : " + viex.Message + " --> " + viex.StackTrace);
                        throw new Exception("get all pending payment error :" + viex.Message);
                    }
                }
            }
            else if (originalURI.IndexOf(HelperWebPattern.VOUCHER_PURCHASE_ACTION_PERFORM_PURCHASE) >= 0)
            {
                using (and_eduplayer.paygate.VoucherPurchaseConnector purchaseController = new paygate.VoucherPurchaseConnector((mainActivity as MainActivity).getConfigData(),
                    (mainActivity as MainActivity).getBossDB(),
                    (mainActivity as MainActivity).getPureLangPack(),
                    (mainActivity as MainActivity).getCurrentLanguage(),
                    (mainActivity as MainActivity).getGoogleInAppManager(),
                    mainActivity))
                {

                    // voucher and method_payment are read before the try, so a missing key throws
                    // KeyNotFoundException outside the catch and reaches performURIProcessing
                    // without the perform purchase prefix. The request object also gets an empty
                    // extra_data object. For example, voucher V1 and method_payment M give
                    // {"voucher":"V1","method_payment":"M","extra_data":{}}, which ToString writes
                    // in indented form.
                    string paramVoucher = postParam["voucher"];
                    string paramPaymentMethod = postParam["method_payment"];
                    JObject rawRequest = JObject.Parse("{}");
                    rawRequest["voucher"] = paramVoucher;
                    rawRequest["method_payment"] = paramPaymentMethod;
                    rawRequest["extra_data"] = JObject.Parse("{}");

                    // performPurchase receives this serialized text, not the JObject itself.
                    string rawData = rawRequest.ToString();

                    HelperGeneral.log("VOUCHER perform purchase : " + originalURI + " => rawdata: " + rawData);
                    try
                    {
                        resSTR = purchaseController.performPurchase(rawData);
                    }
                    catch (Exception viex)
                    {
                        HelperGeneral.log("VOUCHER perform purchase error : " + viex.Message + " --> " + viex.StackTrace);
                        throw new Exception("perform purchase error :" + viex.Message);
                    }
                }
            }else if (originalURI.IndexOf(HelperWebPattern.VOUCHER_PURCHASE_ACTION_SYNC_ALL_PENDING_PAYMENT) >= 0)
            {
                using (and_eduplayer.paygate.VoucherPurchaseConnector purchaseController = new paygate.VoucherPurchaseConnector((mainActivity as MainActivity).getConfigData(),
                    (mainActivity as MainActivity).getBossDB(),
                    (mainActivity as MainActivity).getPureLangPack(),
                    (mainActivity as MainActivity).getCurrentLanguage(),
                    (mainActivity as MainActivity).getGoogleInAppManager(),
                    mainActivity))
                {
                    HelperGeneral.log("VOUCHER sync unverified purchase : " + originalURI);
                    try
                    {
                        // syncVoucherPurchase takes nothing from the request. The URI only selects
                        // this route, and postParam is not read here.
                        resSTR = purchaseController.syncVoucherPurchase();

                    }
                    catch (Exception viex)
                    {
                        HelperGeneral.log("VOUCHER sync unverified  purchase error : " + viex.Message + " --> " + viex.StackTrace);
                        throw new Exception("sync all pending payment :" + viex.Message);
                    }
                    
                }
            }
            else if (originalURI.IndexOf(HelperWebPattern.VOUCHER_PURCHASE_NOTIFY_MIDTRANS_SNAP_SUCCESS_PAYMENT) >= 0)
            {
                //midtrans success notify data
                using (and_eduplayer.paygate.VoucherPurchaseConnector purchaseController = new paygate.VoucherPurchaseConnector((mainActivity as MainActivity).getConfigData(),
                    (mainActivity as MainActivity).getBossDB(),
                    (mainActivity as MainActivity).getPureLangPack(),
                    (mainActivity as MainActivity).getCurrentLanguage(),
                    (mainActivity as MainActivity).getGoogleInAppManager(),
                    mainActivity))
                {
                    // Before parsing, the count of posted fields and then every posted key with
                    // its value are written to the log, response_data included.
                    HelperGeneral.log("VOUCHER verify snap perform purchase post param data : " + postParam.Keys.Count);
                    foreach (string pk in postParam.Keys)
                    {
                        HelperGeneral.log("VOUCHER verify snap perform purchase post param \"" + pk + "\" : " + postParam[pk]);
                    }
                    try
                    {
                        // Here the key lookups sit inside the try, unlike the perform purchase
                        // route. A missing gateway, voucher, method_payment or response_data key
                        // is therefore logged and rethrown with the snap success prefix.
                        string gatewayParam = postParam["gateway"];
                        string paramVoucher = postParam["voucher"];
                        string paramPaymentMethod = postParam["method_payment"];

                        HelperGeneral.log("VOUCHER verify snap success pay gateway="+ gatewayParam +" , voucher=" + paramVoucher + " , method_payment="+ paramPaymentMethod);

                        // response_data goes through HelperHTTP.decodeHTTPRequest and must then
                        // parse as a JSON object. A JSON array, plain text or truncated data makes
                        // JObject.Parse throw, which ends in the catch below.
                        JObject rawRequestData = JObject.Parse(HelperHTTP.decodeHTTPRequest(postParam["response_data"]));

                        JObject rawRequest = JObject.Parse("{}");
                        rawRequest["voucher"] = paramVoucher;
                        rawRequest["method_payment"] = paramPaymentMethod;
                        rawRequest["gateway"] = gatewayParam;

                        // Assigned as a nested JObject, not as a string. The connector therefore
                        // receives, for example,
                        // {"voucher":...,"method_payment":...,"gateway":...,"response_data":{...}}
                        // with the payment reply embedded as structured JSON.
                        rawRequest["response_data"] = rawRequestData;
                        string rawData = rawRequest.ToString();

                        HelperGeneral.log("VOUCHER verify snap perform purchase : " + originalURI + " => rawdata: " + rawData);
                        // The connector's result becomes the page reply without a JSON check.
                        resSTR = purchaseController.performSuccessPurchaseNotifyDratalinVoucher(rawData);
                    }
                    catch (Exception viex)
                    {
                        HelperGeneral.log("VOUCHER verify snap perform purchase error : " + viex.Message + " --> " + viex.StackTrace);
                        throw new Exception("snap success payment data error :" + viex.Message);
                    }
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_HOME_PATTERN) >= 0)
            {
                // Home posts only the token, the current language and, in non-secure mode, the
                // protocol fields; nothing from the URI's query is forwarded. The client targets
                // the fixed home adapter address with the shared socket timeout.
                HelperGeneral.log("home pattern : " + HelperWebEduPattern.ONLINE_JALRATRA_SERVER_HOME_PATTERN_ADAPTER);
                //simple http post, with language appended
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_HOME_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                // Remains null when DRATALIN_SERVER_USES_SECURE_PROTOCOL is true. Each later use
                // in this route sits under the same flag test, which keeps the null from being
                // dereferenced.
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    // Built for the non-HTTPS post with true as its second argument. If its setup
                    // reports initError, the client is disposed and the route throws before any
                    // request is sent.
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }

                // The pairs are kept in a list, not a dictionary, so their order is fixed, and two
                // entries with the same key would both be sent.
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if(HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    // The protocol layer's paramSectionPost pairs go last, after the request's own
                    // fields, the token and the language.
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                // FormUrlEncodedContent encodes the pairs as application/x-www-form-urlencoded in
                // list order and keeps duplicate keys as separate entries.
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HelperGeneral.log("jalratra adapter  processor get HOME ");
                // postAsync yields only the status. The body and headers are read from the client
                // afterwards, so the client has to stay undisposed until ReadAsStringAsync and
                // getSpecificHeaderFieldValue have run.
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                HelperGeneral.log("jalratra adapter  processor get HOME 2");
                if (cSTT != HttpStatusCode.OK)
                {
                    // On a non-OK status, the body is read and logged as received, without
                    // decryptReplyData. The route then throws with the status name; for example, a
                    // 404 gives jalratra home Protocol error - NotFound.
                    HelperGeneral.log("jalratra adapter  processor get HOME error : " + (await jalratraClient.ReadAsStringAsync()));
                    jalratraClient.Dispose();

                    throw new Exception("jalratra home Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        // In non-secure mode, the value of the reply header named by
                        // DRATALIN_NON_HTTPS_REPLY_HEADER_KEY must pass validateReplyHeaderData
                        // before the body is read. A failure throws a message that differs from
                        // the setup failure only by the space before the colon. Both become the
                        // generic error upstream.
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }

                    // The body is read only after the header check. In non-secure mode it then
                    // goes through decryptReplyData, and the protocol object is dropped, since
                    // each route builds its own.
                    resSTR = await jalratraClient.ReadAsStringAsync();

                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }

                    // Logged after decryptReplyData, so the log holds the text that the checks
                    // below see.
                    HelperGeneral.log("jalratra adapter  processor get HOME data :" + resSTR);

                    // Only replies beginning exactly with {"status":"ok" are rewritten:
                    // modifyMarketHomeJSON receives the trimmed text and the installed package
                    // versions from getAllContentMapVersion. The prefix test runs on the untrimmed
                    // text. A reply with leading whitespace, or one written as {"status" : "ok",
                    // therefore skips the rewrite and is only vetted by validateDratalinJSON.
                    if (resSTR.Trim() != "" && resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        Dictionary<string, int> installedPackageVersions = (mainActivity as MainActivity).getBossDB().getAllContentMapVersion();
                        resSTR = HelperZone.HelperEduStore.modifyMarketHomeJSON(resSTR.Trim(), installedPackageVersions);
                    }
                    else
                    {
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            // Replacement error JSON with the translated system.general_failed
                            // text, used when the reply is neither an ok reply nor valid JSON. The
                            // page thus gets either the server's JSON or this fixed shape.
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }

                    // Disposed here on success; each throw path above disposes the client before
                    // throwing.
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_PRIMARY_CATEGORY_PATTERN) >= 0)
            {
                //simple http post, with language appended
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_PRIMARY_CATEGORY_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }

                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                // A non-OK status throws Protocol error with the status name, for example Protocol
                // error - InternalServerError for a 500, which upstream becomes the generic error.
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }
                    //should be JSON again
                    if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                    {
                        resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                    }

                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SECONDARY_CATEGORY_PATTERN) >= 0)
            {
                // The query is parsed relative to BasicHelperURI, and only primaryid is used. It
                // is posted under the name parent without decodeHTTPRequest. A URI without
                // primaryid fails at that lookup and throws before any request is sent.
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SECONDARY_CATEGORY_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                pairPost.Add(new KeyValuePair<string, string>("parent", paramDataURI["primaryid"]));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }
                    //should be JSON again
                    if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                    {
                        resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                    }

                    jalratraClient.Dispose();
                    jalratraClient = null;
                }

            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_TYPE_PATTERN) >= 0)
            {
                // Every query key is forwarded. type goes through the table below, and all other
                // keys are decoded with decodeHTTPRequest before posting. They are followed by the
                // token, the language and any protocol fields.
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));
                //build new post request without : need for browse by index, it's old api support
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_TYPE_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                foreach (string pk in paramDataURI.Keys)
                {
                    if(pk == "type")
                    {

                        // type is compared in its raw, undecoded form. release becomes since,
                        // download becomes downloaded and view becomes viewed; free and premium
                        // pass unchanged. Any other value, for example type=latest, leaves
                        // refinedTypeValue empty, so the form carries an empty type instead of the
                        // request being rejected.
                        string typeValue = paramDataURI[pk];
                        string refinedTypeValue = "";
                        if(typeValue == "release")
                        {
                            refinedTypeValue = "since";
                        }else if(typeValue == "download")
                        {
                            refinedTypeValue = "downloaded";
                        }
                        else if (typeValue == "view")
                        {
                            refinedTypeValue = "viewed";
                        }
                        else if (typeValue == "free")
                        {
                            refinedTypeValue = "free";
                        }
                        else if (typeValue == "premium")
                        {
                            refinedTypeValue = "premium";
                        }

                        pairPost.Add(new KeyValuePair<string, string>(pk, refinedTypeValue));

                        
                    }
                    else
                    {
                        // Keys other than type keep their names and are passed through
                        // decodeHTTPRequest before posting.
                        pairPost.Add(new KeyValuePair<string, string>(pk, HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));
                    }
                }
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }

                    // Browse replies starting exactly with {"status":"ok" are rewritten by
                    // modifyMarketBrowseGetByJSON with the installed package versions. Search and
                    // by-category use the same rewrite; other replies are only vetted.
                    if (resSTR.Trim() != "" && resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        Dictionary<string, int> installedPackageVersions = (mainActivity as MainActivity).getBossDB().getAllContentMapVersion();
                        resSTR = HelperZone.HelperEduStore.modifyMarketBrowseGetByJSON(resSTR.Trim(), installedPackageVersions);
                    }
                    else
                    {
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }

                    

                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SEARCH_PATTERN) >= 0)
            {
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));

                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SEARCH_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                foreach (string pk in paramDataURI.Keys)
                {
                    // The page's s key is renamed key for the server. For example, ?s=math&page=2
                    // posts key=math and page=2, both passed through decodeHTTPRequest. Other keys
                    // keep their names.
                    if (pk == "s")
                    {
                        pairPost.Add(new KeyValuePair<string, string>("key", HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));
                    }
                    else
                    {
                        pairPost.Add(new KeyValuePair<string, string>(pk, HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));
                    }

                }
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }

                    if (resSTR.Trim() != "" && resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        Dictionary<string, int> installedPackageVersions = (mainActivity as MainActivity).getBossDB().getAllContentMapVersion();
                        // Same browse rewrite as the get-by-type route, so search results carry
                        // the installed versions in the same way.
                        resSTR = HelperZone.HelperEduStore.modifyMarketBrowseGetByJSON(resSTR.Trim(), installedPackageVersions);
                    }
                    else
                    {
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }

                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_BY_CATEGORY_PATTERN) >= 0)
            {
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_BY_CATEGORY_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                string param_primary = "";
                string param_secondary = "";
                // primaryid and secondid are held back while the loop forwards every other key,
                // decoded, in query order. The two are added after the token and language.
                foreach (string pk in paramDataURI.Keys)
                {
                    if(pk == "primaryid")
                    {
                        param_primary = paramDataURI[pk];
                        
                    }else if(pk == "secondid")
                    {
                        //optional value
                        param_secondary = paramDataURI[pk];
                    }
                    else
                    {
                        pairPost.Add(new KeyValuePair<string, string>(pk, HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));
                    }

                }
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));

                // second is sent only for a non-empty secondid that is not all in any letter case.
                // secondid=ALL or an absent secondid sends nothing, while secondid=12 sends
                // second=12.
                if(param_secondary != "" && param_secondary.ToLower() != "all")
                {
                    pairPost.Add(new KeyValuePair<string, string>("second", param_secondary));    
                }
                // id is always posted, and it is empty when primaryid was absent. Neither id nor
                // second passes through decodeHTTPRequest, unlike the other forwarded keys.
                pairPost.Add(new KeyValuePair<string, string>("id", param_primary));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }


                    if (resSTR.Trim() != "" && resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        Dictionary<string, int> installedPackageVersions = (mainActivity as MainActivity).getBossDB().getAllContentMapVersion();
                        resSTR = HelperZone.HelperEduStore.modifyMarketBrowseGetByJSON(resSTR.Trim(), installedPackageVersions);
                    }
                    else
                    {
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CONTENT_DETAIL_PATTERN) >= 0)
            {
                // Content detail forwards every query key decoded. The id is handled specially so
                // that sample and full detail pages share one server request.
                HelperGeneral.log("data detail book URI : " + originalURI);
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CONTENT_DETAIL_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                string paramID = "";
                foreach (string pk in paramDataURI.Keys)
                {
                    //id 2023-07-03 need 2 detail api systems :  download manifest sample (naming convention ends with -sample) and download manifest actual (not sample)
                    HelperGeneral.log("data detail book : " + pk + " ==> " + paramDataURI[pk]);
                    if (pk == "id")
                    {
                        // Writing DEPLOY_SAMPLE_PAGE_ID_POSTFIX as P, an id of abcP is cut to abc
                        // by removing P's length from the end, while abc passes unchanged. Only
                        // one trailing occurrence is removed. Decoding happens first, so the
                        // postfix is matched against the decoded id.
                        paramID = HelperHTTP.decodeHTTPRequest(paramDataURI[pk]);
                        if (paramID.EndsWith(HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
                        {
                            paramID = paramID.Substring(0, paramID.Length - HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length);
                        }
                        // The cut id is also stored in the shared market config as
                        // currentCDetailPackage, and the reply handling below reads it back for
                        // database and queue lookups. A query without an id key leaves that field
                        // at whatever an earlier call stored.
                        pairPost.Add(new KeyValuePair<string, string>(pk, paramID));
                        (mainActivity as MainActivity).getConfigData().edumarketConfig.currentCDetailPackage = paramID;
                    }
                    else
                    {
                        pairPost.Add(new KeyValuePair<string, string>(pk, HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));
                    }

                }
                
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }

                    // For an ok reply, the detail JSON is enriched with local state: the installed
                    // version, source and author of the package, the installed sample's version,
                    // and whether the package is queued for download.
                    if (resSTR.Trim() != "" && resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        // Filled by getContentVersionSourceAuthor for currentCDetailPackage. An
                        // exception from this lookup is not caught here and ends the call.
                        int versioncode;
                        string source;
                        string author;
                        (mainActivity as MainActivity).getBossDB().getContentVersionSourceAuthor((mainActivity as MainActivity).getConfigData().edumarketConfig.currentCDetailPackage, out versioncode, out source, out author);

                        bool inQueue;
                        int verSample = 0;
                        string sourceSample = "";
                        string authorSample = "";
                        // The sample package id is the stored id plus the sample postfix. Any
                        // failure in its lookup resets verSample to 0 and the two strings to
                        // empty, so a missing sample passes version 0 to the rewrite.
                        try
                        {
                            //id 2023-07-03 this is for detecting existing sample content in local, tho it wouldn't cause any exception, it's just a complement meta needed
                            //only for css styling in sample button in content detail
                            (mainActivity as MainActivity).getBossDB().getContentVersionSourceAuthor((mainActivity as MainActivity).getConfigData().edumarketConfig.currentCDetailPackage + HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX, out verSample, out sourceSample, out authorSample);
                        }
                        catch(Exception ex)
                        {
                            verSample = 0;
                            sourceSample = "";
                            authorSample = "";
                        }
                        // checkIfContentInDownloadQueue is asked about the same stored id, so the
                        // detail reflects a download that is already queued.
                        inQueue = (mainActivity as MainActivity).getDownloaderThread().checkIfContentInDownloadQueue((mainActivity as MainActivity).getConfigData().edumarketConfig.currentCDetailPackage);
                        

                        // modifyMarketContentDetailJSON receives the trimmed reply together with
                        // the installed version, source, author, queue state and sample version.
                        resSTR = HelperZone.HelperEduStore.modifyMarketContentDetailJSON(resSTR.Trim(), versioncode, source, author, inQueue, verSample);
                    }
                    else
                    {
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                    HelperGeneral.log("adapt content detail manifest result : " + resSTR);
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_PURCHASE_PATTERN) >= 0)
            {
                // id and password come from the posted form, not the URI, and password is sent
                // under the field name pass. Both must be non-blank after Trim, though the
                // untrimmed values are what gets posted. A blank one throws malformed security
                // model.
                string paramID = postParam["id"];
                string paramPwd = postParam["password"];

                if (paramID.Trim() != "" && paramPwd.Trim() != "")
                {
                    // The token and language follow id and pass in the form, then any protocol
                    // fields.
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_PURCHASE_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("id", paramID));
                    pairPost.Add(new KeyValuePair<string, string>("pass", paramPwd));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HelperGeneral.log("purchase action C");
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    HelperGeneral.log("purchase action D");
                    // Unlike most routes, a non-OK status here does not throw. The translated
                    // system.general_failed error JSON is returned instead, and the client is
                    // still disposed below.
                    if (cSTT != HttpStatusCode.OK)
                    {
                        resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }

                        HelperGeneral.log("purchase action E");
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        HelperGeneral.log("purchase action F");
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        HelperGeneral.log("buy receive data : " + resSTR);
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_COMMENT_PATTERN) >= 0)
            {
                // Comments forward every query key after decodeHTTPRequest, with no renaming,
                // followed by the token and language; the reply is only vetted.
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_COMMENT_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                foreach (string pk in paramDataURI.Keys)
                {
                    pairPost.Add(new KeyValuePair<string, string>(pk, HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));
                }
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }

                    //should be JSON again
                    if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                    {
                        resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                    }

                    jalratraClient.Dispose();
                    jalratraClient = null;
                    HelperGeneral.log("content comment result : " + resSTR);
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SUBMIT_COMMENT_PATTERN) >= 0)
            {
                // id and message are taken from the posted form and sent under the same names.
                // Both must be non-blank after Trim.
                string paramID = postParam["id"];
                string paramComment = postParam["message"];

                if (paramID.Trim() != "" && paramComment.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SUBMIT_COMMENT_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("id", paramID));
                    pairPost.Add(new KeyValuePair<string, string>("message", paramComment));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_LOGIN_PATTERN) >= 0)
            {
                // This route is exempt from the account gate at the top but takes the connection
                // lock itself, because it connects to the market with the posted credentials. The
                // email is logged; the password is not.
                string paramEmail = postParam["email"];
                string paramPwd = postParam["password"];
                HelperAndroid.logAndroid("login with param email=\"" + paramEmail + "\"");

                if (paramEmail.Trim() != "" && paramPwd.Trim() != "")
                {
                    HelperAndroid.logAndroid("jalratra login process A");
                    
                    (mainActivity as MainActivity).getConfigData().edumarketConfig.getDratalinConnectionLock(true);
                    HelperAndroid.logAndroid("jalratra login process B");
                    // If the market was already entered, nothing inside runs and resSTR stays
                    // empty. A repeated login therefore reaches performURIProcessing as an empty
                    // reply and raises its generic error.
                    if (!(mainActivity as MainActivity).getConfigData().edumarketConfig.hasEnterMarket)
                    {
                        HelperAndroid.logAndroid("jalratra login process C");
                        EduMarketCancelDialog dlg = new EduMarketCancelDialog();
                        HelperAndroid.logAndroid("jalratra login process C1");
                        dlg.refConfig = (mainActivity as MainActivity).getConfigData().edumarketConfig;
                        bool processPermission = true;

                        HelperAndroid.logAndroid("jalratra login process D");
                        //print screen mode / mid generate mode should be ok when accessing login without internet connection
                        if (!HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                        {
                            //LIVE MODE NEED ACTIVE WIFI CONNECTION
                            if (HelperAndroid.getMacAddrees(mainActivity).Trim() == "" && ((WifiManager)mainActivity.GetSystemService(Context.WifiService)).IsWifiEnabled == false)
                            {
                                // Unlike the gate, refusal here does not return early. It only
                                // sets the no-Wi-Fi error reply, and control falls through to the
                                // single lock release after this block.
                                processPermission = false;
                                resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("market.connect_no_wifi") + @"""}";
                            }
                        }

                        if (processPermission == true)
                        {
                            //dratalin adapater is a part of web evaluation, so that's why i used V1 .
                            if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                            {
                                // In virtual-MID mode a MID for the trimmed email is created
                                // before connecting, so it is in place when performConnect_V1
                                // runs.
                                HelperAndroid.logAndroid("jalratra login process V1");
                                (mainActivity as MainActivity).createNewMIDForUser(paramEmail.Trim());
                            }

                            HelperAndroid.logAndroid("jalratra login process V2");
                            // Connects with the posted, untrimmed email and password and false.
                            // The outcome is read from hasEnterMarket: true gives a fixed ok reply
                            // and starts content restoration, and false picks an error reply
                            // below.
                            await EduMarketConnector.performConnect_V1((mainActivity as MainActivity).getConfigData(), mainActivity, dlg, paramEmail, paramPwd, false);

                            if ((mainActivity as MainActivity).getConfigData().edumarketConfig.hasEnterMarket)
                            {
                                resSTR = @"{""status"":""ok"",""message"":""Connection OK""}";

                                //2021.10.10 disable auto fetch for existing content after accessing new device
                                //now with fetching the content from others device, in edu-market mode
                                Dictionary<string, string> filteredContent = new Dictionary<string, string>();

                                //occurs only when app is using printscreen configuration
                                if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                                {
                                    // Only in virtual-MID mode is the market asked for the
                                    // account's existing content, using the token and current
                                    // language. In live mode filteredContent stays empty and is
                                    // passed to restoreAllContentFromArchive as it is.
                                    filteredContent = await EduMarketConnector.fetchExistingContentFromMarket((mainActivity as MainActivity).getConfigData().tokenAccount, (mainActivity as MainActivity).getCurrentLanguage());
                                }

                                //should be run in the end of login process
                                (mainActivity as MainActivity).getBossDB().restoreAllContentFromArchive(filteredContent);

                                //for print screen purpose, there will be BOOK NOT FOUND in content list due of MID-RELATED content, if there is active content with backup 
                                //system.
                                if(HelperGeneral.PLAYER_USE_MID_VIRTUAL == true && (mainActivity as MainActivity).alreadyUnderstoodRestoreProcess((mainActivity as MainActivity).getConfigData().edumarketConfig.accountAttrId)==false)
                                {
                                    (mainActivity as MainActivity).notifyUnderstandRestoreProcess((mainActivity as MainActivity).getConfigData().edumarketConfig.accountAttrId);
                                    //after user restoration process and interaction completions, use is already understood about restoration process
                                    HelperGeneral.log("prepace first time restoration dialog");
                                    
                                    // The restore modal appears once per accountAttrId.
                                    // notifyUnderstandRestoreProcess records it before the modal
                                    // is triggered, so a later login for the same account skips it
                                    // even if the page never showed it. With
                                    // ACTIVATE_WEB_SOCKET_SERVER set, the bare function name is
                                    // sent over the web socket; otherwise the javascript: URL is
                                    // handed to propagateJSCall with 1700 as its second argument.
                                    string jsShowRestoreModal = "javascript:" + HelperCommProtocol.JS_SCRIPT_SHOW_RESTORE_MODEL + "()";
                                    if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                                     {
                                        (mainActivity as MainActivity).sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_SHOW_RESTORE_MODEL);
                                     }else
                                     {
                                        (mainActivity as MainActivity).propagateJSCall(jsShowRestoreModal, 1700);
                                     }
                                }
                                
                            }
                            else
                            {
                                // Same error selection as the gate above, but with the
                                // market.conenct_failed_b text. A non-empty
                                // login_connect_error_api from the login API step is returned
                                // verbatim.
                                if ((mainActivity as MainActivity).getConfigData().edumarketConfig.login_connect_error_message != HelperZone.HelperEduStore.EM_CONNECT_STEP_LOGIN_API)
                                {
                                    resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("market.conenct_failed_b") + @"""}";
                                }
                                else
                                {
                                    if ((mainActivity as MainActivity).getConfigData().edumarketConfig.login_connect_error_api == "")
                                    {
                                        resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("market.conenct_failed_b") + @"""}";
                                    }
                                    else
                                    {
                                        resSTR = (mainActivity as MainActivity).getConfigData().edumarketConfig.login_connect_error_api;
                                    }
                                }
                            }
                        }
                    }

                    (mainActivity as MainActivity).getConfigData().edumarketConfig.getDratalinConnectionLock(false);
                    // The release sits after the whole block, so it runs on success, on failure,
                    // on Wi-Fi refusal and when the market was already entered. An exception
                    // thrown before it, such as from performConnect_V1, leaves the method without
                    // it.
                    HelperGeneral.log("LOck condition exit in login zone : RESULT=" + resSTR);
                    
                }
                else
                {
                    HelperAndroid.logAndroid("malformed security model");
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_REGISTER_PATTERN) >= 0)
            {
                // email, password and name must all be non-blank. name is posted as username, and
                // unlike most routes no token field is sent, only the current language.
                string paramEmail = postParam["email"];
                string paramPwd = postParam["password"];
                string paramName = postParam["name"];

                if (paramEmail.Trim() != "" && paramPwd.Trim() != "" && paramName.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_REGISTER_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }

                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("email", paramEmail));
                    pairPost.Add(new KeyValuePair<string, string>("password", paramPwd));
                    pairPost.Add(new KeyValuePair<string, string>("username", paramName));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HelperGeneral.log("START register process : email=" + paramEmail + " , name=" + paramName);
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }
                        HelperGeneral.log("register receive data : " + resSTR);
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_FORGOT_PWD_PATTERN) >= 0)
            {
                // Only email is required. It is posted together with the stored token and the
                // current language.
                string paramEmail = postParam["email"];
                HelperGeneral.log("forgot pwd start A : " + paramEmail);
                if (paramEmail.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_FORGOT_PWD_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    HelperGeneral.log("forgot pwd start B");

                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("email", paramEmail));
                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                    
                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    HelperGeneral.log("forgot pwd start C");
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HelperGeneral.log("forgot pwd start D : " + HelperWebEduPattern.ONLINE_JALRATRA_SERVER_FORGOT_PWD_PATTERN_ADAPTER);
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    HelperGeneral.log("forgot pwd A");
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        HelperGeneral.log("forgot pwd B");
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        HelperGeneral.log("forgot pwd C");
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        HelperGeneral.log("forgot pwd D:" + resSTR);
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {   
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_ACTIVATION_PATTERN) >= 0)
            {
                // Activation posts the code and the current language, with no token.
                string paramCode = postParam["code"];
                if (paramCode.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_ACTIVATION_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }

                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("code", paramCode));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_DEAUTHORIZE_PATTERN) >= 0)
            {
                // Deauthorization is exempt from the gate, so it checks accountEdu itself. With no
                // account it returns this error JSON without contacting the server or touching
                // local data.
                if ((mainActivity as MainActivity).getConfigData().accountEdu == "")
                {
                    resSTR = "{\"status\" : \"error\",\"message\":\"No account registered\"}";
                }
                else
                {
                    // The deauthorize address comes from a method call here, while most other
                    // routes read their adapter address directly.
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_DEAUTHORIZE_PATTERN_ADAPTER(), HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    // The account is identified by accountEdu, and the stored midEdu is sent
                    // twice, as mid and as nmid, along with the token and language.
                    pairPost.Add(new KeyValuePair<string, string>("user", (mainActivity as MainActivity).getConfigData().accountEdu));
                    pairPost.Add(new KeyValuePair<string, string>("mid", (mainActivity as MainActivity).getConfigData().midEdu));
                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    pairPost.Add(new KeyValuePair<string, string>("nmid", (mainActivity as MainActivity).getConfigData().midEdu));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);

                    //added 2023-11-24 for NMID compatibility . if the logout is using nmid backdoor-method, then the server defines the MID with hashed SHA-1 (the logged-in account data is including hashed MID)
                    string currentAccountID = (mainActivity as MainActivity).getConfigData().edumarketConfig.accountAttrId;
                    // currentAccountID is read before the success path below resets the market
                    // config. That saved value is what operateCompatibilityLoginApp later
                    // receives.
                    if ((mainActivity as MainActivity).alreadyLoggedInWithCompatibilityApp(currentAccountID) == true)
                    {
                        postData = new FormUrlEncodedContent(pairPost);
                        HelperGeneral.log("logout using NMID system ");
                    }
                    
                    HelperGeneral.log("jalratra deauth for :" + HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_DEAUTHORIZE_PATTERN_ADAPTER() + " with account edu : " + (mainActivity as MainActivity).getConfigData().accountEdu + " , mid edu : " + (mainActivity as MainActivity).getConfigData().midEdu);
                    try
                    {
                        // Failures inside this try are handled according to mode in the catch: in
                        // secure mode they end the call, and in non-secure mode they are turned
                        // into a success reply.
                        HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                        if (cSTT != HttpStatusCode.OK)
                        {
                            jalratraClient.Dispose();
                            // Nulled before throwing so the cleanup after the catch can see that
                            // this client was already disposed.
                            jalratraClient = null;
                            throw new Exception("Protocol error - " + cSTT.ToString());
                        }
                        else
                        {
                            if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                            {
                                if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                                {
                                    jalratraClient.Dispose();
                                    jalratraClient = null;
                                    throw new Exception("Non secure protocol error: init system");
                                }
                            }
                            resSTR = await jalratraClient.ReadAsStringAsync();
                            if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                            {
                                resSTR = socketSecLogic.decryptReplyData(resSTR);
                                socketSecLogic = null;
                            }
                            HelperGeneral.log("deauth dratalin result : " + resSTR);
                            HelperAndroid.logAndroid("deauth dratalin result : " + resSTR);
                        }
                    }catch(Exception exr)
                    {
                        // In secure mode the failure is rethrown as a new Exception carrying only
                        // the message, without the original type or stack. Local data stays
                        // untouched, and performURIProcessing returns its generic error.
                        if(HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == true)
                        {
                            throw new Exception(exr.Message);
                        }
                        else
                        {
                            //regardless of server response, the deauth should always be success in backdoor mode
                            resSTR = "{\"status\":\"ok\",\"message\":\"Akun sudah terhapus\"}";
                        }
                    }

                    // In non-secure mode, any reply that does not start exactly with
                    // {"status":"ok" is replaced by the fixed ok reply. Once the request has been
                    // attempted, the local logout below therefore runs in that mode even after a
                    // server error reply or a failed header check.
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if(resSTR.IndexOf("{\"status\":\"ok\"") != 0)
                        {
                            resSTR = "{\"status\":\"ok\",\"message\":\"Akun sudah terhapus\"}";
                        }
                    }

                    // Paths that threw inside the try after a non-OK status or a failed header
                    // check already disposed and nulled the client. In non-secure mode, where the
                    // catch does not rethrow, an exception from postAsync or from reading leaves
                    // the client set, so it is disposed here.
                    if (jalratraClient != null)
                    {
                        jalratraClient.Dispose();
                    }
                    jalratraClient = null;
                    // Local logout, for an ok reply only. It turns off the compatibility login for
                    // the saved account id, moves the user's content to the archive, drops the
                    // virtual MID data when that mode is on, resets the market config,
                    // deauthorizes the config data and clears recent views.
                    if (resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        HelperAndroid.logAndroid("logout START");
                        (mainActivity as MainActivity).operateCompatibilityLoginApp(currentAccountID, false);
                        (mainActivity as MainActivity).getBossDB().moveAllContentFromCurrentUserToArchive();
                        HelperAndroid.logAndroid("logout A");
                        if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                        {
                            (mainActivity as MainActivity).removeMIDDataForCurrentAccount();
                        }
                        HelperGeneral.log("deauth dratalin save config A");
                        HelperAndroid.logAndroid("deauth dratalin save config A");
                        (mainActivity as MainActivity).getConfigData().edumarketConfig.reset(true);
                        HelperGeneral.log("deauth dratalin save config B");
                        HelperAndroid.logAndroid("deauth dratalin save config B");
                        (mainActivity as MainActivity).getConfigData().deauthorizeData();
                        HelperGeneral.log("deauth dratalin save config C");
                        HelperAndroid.logAndroid("deauth dratalin save config C");
                        (mainActivity as MainActivity).getBossDB().performRecentViewClear();
                        // The config file is written after reset(true) and deauthorizeData, so the
                        // saved file holds the cleared account; writing it earlier would persist
                        // the old account.
                        HelperAndroid.savePrivateConfigFile(mainActivity, (mainActivity as MainActivity).getConfigData().getXMLConfigByte(), (mainActivity as MainActivity).getConfigData().configFile);

                        //cancel all active download and remove from queue
                        HelperGeneral.log("deauth dratalin save config D");
                        (mainActivity as MainActivity).getDownloaderThread().cancelAllDownload(true);
                        // Downloads are cancelled and fetch queues cleared after the account data
                        // is gone. The resource fetcher is given an empty string here, whereas the
                        // restore route passes a package id.
                        HelperGeneral.log("deauth dratalin save config E");
                        (mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue("");
                        HelperGeneral.log("deauth dratalin save config F");
                    }
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_REMOVAL) >= 0)
            {

                // Account removal mirrors deauthorization. It has its own accountEdu check, posts
                // the same fields plus the posted pwd sent as password, and applies the same
                // failure handling and the same local logout.
                if ((mainActivity as MainActivity).getConfigData().accountEdu == "")
                {
                    resSTR = "{\"status\" : \"error\",\"message\":\"No account registered\"}";
                }
                else
                {
                    //2021.09.21
                    //after cloud logout request sent, then the server should be responded the request ,
                    //with this request either. 
                    string paramPwd = postParam["pwd"];
                    HelperAndroid.logAndroid("remove account with account edu:" + (mainActivity as MainActivity).getConfigData().accountEdu);
                    HelperGeneral.log("remove account with account edu:" + (mainActivity as MainActivity).getConfigData().accountEdu);
                    // A blank pwd throws malformed security model before any client is created.
                    if (paramPwd.Trim() != "")
                    {

                        EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_REMOVAL_PATTERN_ADAPTER(), HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                        HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                            if (socketSecLogic.initError == true)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error : init system");
                            }
                        }
                        List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                        pairPost.Add(new KeyValuePair<string, string>("user", (mainActivity as MainActivity).getConfigData().accountEdu));
                        pairPost.Add(new KeyValuePair<string, string>("mid", (mainActivity as MainActivity).getConfigData().midEdu));
                        pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                        pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));

                        pairPost.Add(new KeyValuePair<string, string>("nmid", (mainActivity as MainActivity).getConfigData().midEdu));
                        pairPost.Add(new KeyValuePair<string, string>("password", paramPwd));
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            pairPost.AddRange(socketSecLogic.paramSectionPost);
                        }
                        FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);

                        //added 2023-11-24 for NMID compatibility . if the logout is using nmid backdoor-method, then the server defines the MID with hashed SHA-1 (the logged-in account data is including hashed MID)
                        string currentAccountID = (mainActivity as MainActivity).getConfigData().edumarketConfig.accountAttrId;
                        if ((mainActivity as MainActivity).alreadyLoggedInWithCompatibilityApp(currentAccountID) == true)
                        {
                            postData = new FormUrlEncodedContent(pairPost);
                            HelperGeneral.log("remove account using NMID system ");
                        }

                        HelperGeneral.log("jalratra remove account for :" + HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_REMOVAL_PATTERN_ADAPTER() + " with account edu : " + (mainActivity as MainActivity).getConfigData().accountEdu + " , mid edu : " + (mainActivity as MainActivity).getConfigData().midEdu);
                        try
                        {
                        // Same outcome rules as deauthorization: a failure in secure mode ends the
                        // call, and in non-secure mode it becomes the ok reply.
                        HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                        if (cSTT != HttpStatusCode.OK)
                        {
                            jalratraClient.Dispose();

                            jalratraClient = null;
                            throw new Exception("Protocol error - " + cSTT.ToString());
                        }
                        else
                        {
                            if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                            {
                                if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                                {
                                    jalratraClient.Dispose();

                                    jalratraClient = null;
                                    throw new Exception("Non secure protocol error: init system");
                                }
                            }
                            resSTR = await jalratraClient.ReadAsStringAsync();
                            if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                            {
                                resSTR = socketSecLogic.decryptReplyData(resSTR);
                                socketSecLogic = null;
                            }
                            HelperGeneral.log("remove account dratalin result : " + resSTR);
                            HelperAndroid.logAndroid("remove account dratalin result : " + resSTR);
                        }
                        }
                        catch (Exception exr)
                        {
                            if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == true)
                            {
                                throw new Exception(exr.Message);
                            }
                            else
                            {
                                //regardless of server response, the deauth should always be success in backdoor mode
                                resSTR = "{\"status\":\"ok\",\"message\":\"Akun sudah terhapus\"}";
                            }
                        }

                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (resSTR.IndexOf("{\"status\":\"ok\"") != 0)
                            {
                                resSTR = "{\"status\":\"ok\",\"message\":\"Akun sudah terhapus\"}";
                            }
                        }

                        if (jalratraClient != null)
                        {
                            jalratraClient.Dispose();
                        }
                        jalratraClient = null;
                        // Runs the same local logout sequence as deauthorization, in the same
                        // order, with the config file saved after the reset.
                        if (resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                        {
                            HelperAndroid.logAndroid("logout START");
                            (mainActivity as MainActivity).operateCompatibilityLoginApp(currentAccountID, false);
                            (mainActivity as MainActivity).getBossDB().moveAllContentFromCurrentUserToArchive();
                            HelperAndroid.logAndroid("logout A");
                            if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                            {
                                (mainActivity as MainActivity).removeMIDDataForCurrentAccount();
                            }
                            HelperGeneral.log("remove account dratalin save config A");
                            HelperAndroid.logAndroid("remove account dratalin save config A");
                            (mainActivity as MainActivity).getConfigData().edumarketConfig.reset(true);
                            HelperGeneral.log("remove account dratalin save config B");
                            HelperAndroid.logAndroid("remove account dratalin save config B");
                            (mainActivity as MainActivity).getConfigData().deauthorizeData();
                            HelperGeneral.log("remove account dratalin save config C");
                            HelperAndroid.logAndroid("remove account dratalin save config C");
                            (mainActivity as MainActivity).getBossDB().performRecentViewClear();
                            HelperAndroid.savePrivateConfigFile(mainActivity, (mainActivity as MainActivity).getConfigData().getXMLConfigByte(), (mainActivity as MainActivity).getConfigData().configFile);

                            //cancel all active download and remove from queue
                            HelperGeneral.log("remove account dratalin save config D");
                            (mainActivity as MainActivity).getDownloaderThread().cancelAllDownload(true);
                            HelperGeneral.log("remove account dratalin save config E");
                            (mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue("");
                            HelperGeneral.log("remove account dratalin save config F");
                        }
                    }
                    else
                    {
                        HelperAndroid.logAndroid("malformed security model");
                        throw new Exception("malformed security model");
                    }
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CHANNEL_GET_DATA_PATTERN) >= 0)
            {
                //ketemenya harus slug
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));
                // Channel data forwards every query key decoded, followed by the token and
                // language. The reply is only vetted.
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CHANNEL_GET_DATA_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                foreach (string pk in paramDataURI.Keys)
                {
                    pairPost.Add(new KeyValuePair<string, string>(pk, HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));

                }
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }
                    //should be JSON again
                    if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                    {
                        resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                    }

                    jalratraClient.Dispose();
                    jalratraClient = null;
                    HelperGeneral.log("channel group data result : " + resSTR);
                }

            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CHANNEL_GET_BOOK_ON_CHANNEL_PATTERN) >= 0)
            {
                
                IReadOnlyDictionary<string, string> paramDataURI = EduUriExtensions.ParseQueryString(new Uri(EduUriExtensions.BasicHelperURI, originalURI));
                // Channel books forward query keys decoded in the same way as channel data. An ok
                // reply, however, is rewritten by modifyMarketChannelBookJSON with the installed
                // package versions.
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CHANNEL_GET_BOOK_ON_CHANNEL_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                foreach (string pk in paramDataURI.Keys)
                {
                    pairPost.Add(new KeyValuePair<string, string>(pk, HelperHTTP.decodeHTTPRequest(paramDataURI[pk])));

                }

                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                if (cSTT != HttpStatusCode.OK)
                {
                    jalratraClient.Dispose();

                    throw new Exception("Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }
                    resSTR = await jalratraClient.ReadAsStringAsync();
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }

                    if (resSTR.Trim() != "" && resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        Dictionary<string, int> installedPackageVersions = (mainActivity as MainActivity).getBossDB().getAllContentMapVersion();
                        resSTR = HelperZone.HelperEduStore.modifyMarketChannelBookJSON(resSTR.Trim(), installedPackageVersions);
                    }
                    else
                    {
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                       



                    jalratraClient.Dispose();
                    jalratraClient = null;
                    HelperGeneral.log("channel book from group data result : " + resSTR);
                }
                


            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_VOUCHER_PATTERN) >= 0)
            {

                using (HelperZone.EduHTTPClient jalratraClient = new HelperZone.EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_VOUCHER_PATTERN_ADAPTER, HelperZone.HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET))
                {

                    // Available vouchers posts the token and language only, and the using block
                    // disposes the client when the block is left.
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new System.Exception("Non secure protocol error : init system");
                        }
                    }

                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();


                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));

                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);

                    HelperGeneral.log("jalratra adapter  processor topup get available voucher ");

                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);

                    if (cSTT != HttpStatusCode.OK)
                    {
                        // Logs the raw error body, then throws with the same "jalratra home" prefix
                        // as the home route, so logs alone cannot tell which route failed.
                        HelperGeneral.log("jalratra adapter  processor get available voucher error : " + (await jalratraClient.ReadAsStringAsync()));
                        jalratraClient.Dispose();

                        throw new Exception("jalratra home Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }

                        resSTR = await jalratraClient.ReadAsStringAsync();

                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        HelperGeneral.log("jalratra adapter  processor get AVAILABLE VOUCHER data :" + resSTR);
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                }


            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_BANK_PATTERN) >= 0)
            {

                using (HelperZone.EduHTTPClient jalratraClient = new HelperZone.EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_BANK_PATTERN_ADAPTER, HelperZone.HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET))
                {

                    // Available banks has the same shape as the available voucher route, including
                    // the same error prefix on a non-OK status.
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new System.Exception("Non secure protocol error : init system");
                        }
                    }

                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));

                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);

                    HelperGeneral.log("jalratra adapter  processor topup get bank data");

                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);

                    if (cSTT != HttpStatusCode.OK)
                    {
                        HelperGeneral.log("jalratra adapter  processor get BANK DATA error : " + (await jalratraClient.ReadAsStringAsync()));
                        jalratraClient.Dispose();

                        throw new Exception("jalratra home Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }

                        resSTR = await jalratraClient.ReadAsStringAsync();

                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        HelperGeneral.log("jalratra adapter  processor get BANK data :" + resSTR);

                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                }


            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_BUY_VOUCHER_PATTERN) >= 0)
            {
                // nominal and bank must both be non-blank. They are posted under the same names
                // with the token and language.
                string paramNominal = postParam["nominal"];
                string paramBank = postParam["bank"];

                if (paramNominal.Trim() != "" && paramBank.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_BUY_VOUCHER_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("nominal", paramNominal));
                    pairPost.Add(new KeyValuePair<string, string>("bank", paramBank));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_CONFIRM_PAYMENT_PATTERN) >= 0)
            {
                string paramNominal = postParam["nominal"];
                string paramID = postParam["id"];
                string paramBank = postParam["bank"];

                string paramName = postParam["name"];
                string paramTransferTime = postParam["time_transfer"];

                // All five fields, nominal, id, bank, name and time_transfer, must be non-blank
                // after Trim. Any blank one throws malformed security model before a client is
                // created.
                if (paramNominal.Trim() != "" && paramID.Trim() != "" && paramBank.Trim() != "" && paramName.Trim() != "" && paramTransferTime.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_CONFIRM_PAYMENT_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("nominal", paramNominal));
                    pairPost.Add(new KeyValuePair<string, string>("bank", paramBank));

                    pairPost.Add(new KeyValuePair<string, string>("id", paramID));
                    pairPost.Add(new KeyValuePair<string, string>("name", paramName));
                    pairPost.Add(new KeyValuePair<string, string>("time_transfer", paramTransferTime));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);

                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }

                        resSTR = await jalratraClient.ReadAsStringAsync();

                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_REMOVE_TRANSACTION_PATTERN) >= 0)
            {
                // Removing a transaction needs only a non-blank id from the form.
                string paramID = postParam["id"];

                if (paramID.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_REMOVE_TRANSACTION_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("id", paramID));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_ALL_TRANSACTION_PATTERN) >= 0)
            {
                using (HelperZone.EduHTTPClient jalratraClient = new HelperZone.EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_ALL_TRANSACTION_PATTERN_ADAPTER, HelperZone.HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET))
                {

                    // The transaction list posts the token and language only. A non-OK status logs
                    // the body and throws with a GET TRAN DATA prefix.
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new System.Exception("Non secure protocol error : init system");
                        }
                    }

                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();


                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));

                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);

                    HelperGeneral.log("jalratra adapter  processor get transaction data");

                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);

                    if (cSTT != HttpStatusCode.OK)
                    {
                        HelperGeneral.log("jalratra adapter  processor get TRAN DATA error : " + (await jalratraClient.ReadAsStringAsync()));
                        jalratraClient.Dispose();

                        throw new Exception("jalratra GET TRAN DATA Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }

                        resSTR = await jalratraClient.ReadAsStringAsync();

                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        HelperGeneral.log("jalratra adapter  processor get TRAN data :" + resSTR);
                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_GET_TRANSACTION_HISTORY_PATTERN) >= 0)
            {
                //NO LONGER USED :  dratalin UI should refreshed manually instead of nagging data from server
                // using : reloadPageBootFromHTML()  or refreshHTMLBody()
                throw new Exception("Unwanted-revoked UI command model");
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_INPUT_VOUCHER_DIRECTLY_PATTERN) >= 0)
            {
                
                // The voucher code comes from the form's code field and must be non-blank. The
                // reply is logged, then vetted.
                string paramVoucher = postParam["code"];
                if(paramVoucher.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_INPUT_VOUCHER_DIRECTLY_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    pairPost.Add(new KeyValuePair<string, string>("code", paramVoucher));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);

                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        HelperGeneral.log("data input voucher : " + resSTR);

                        //should be JSON again
                        if (HelperZone.HelperEduStore.validateDratalinJSON(resSTR) == false)
                        {
                            resSTR = @"{""status"":""error"",""message"":""" + (mainActivity as MainActivity).translateLang("system.general_failed") + @"""}";
                        }
                    }
                    jalratraClient.Dispose();
                    jalratraClient = null;

                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if(originalURI.IndexOf(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_DEVICE_OS_GET_VOUCHER_LIST_PATTERN) >= 0)
            {
                // The device store voucher list makes no server call and uses no protocol layer;
                // EduMarketAndroidBillingHandlerV2.helperGetAllProductJSON builds the reply from
                // the in-app manager. The account gate above still applies to this route.
                HelperGeneral.log("device purchase get voucher");
                resSTR = EduMarketAndroidBillingHandlerV2.helperGetAllProductJSON(mainActivity, (mainActivity as MainActivity).getGoogleInAppManager());
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.RESTORATION_GET_LIST_PATTERN) >= 0)
            {

                //simple http post, with language appended
                EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.RESTORATION_GET_LIST_PATTERN_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                // The restoration list posts the token and language only. Its reply is not vetted
                // with validateDratalinJSON; it is returned trimmed.
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                    {
                        jalratraClient.Dispose();
                        throw new Exception("Non secure protocol error : init system");
                    }
                }

                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();

                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));

                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                }
                FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                HelperGeneral.log("jalratra adapter  processor get restoration list ");
                HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                
                if (cSTT != HttpStatusCode.OK)
                {
                    HelperGeneral.log("jalratra adapter  processor get restoration list error : " + (await jalratraClient.ReadAsStringAsync()));
                    jalratraClient.Dispose();

                    throw new Exception("jalratra restoration list Protocol error - " + cSTT.ToString());
                }
                else
                {
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error: init system");
                        }
                    }

                    resSTR = await jalratraClient.ReadAsStringAsync();

                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        resSTR = socketSecLogic.decryptReplyData(resSTR);
                        socketSecLogic = null;
                    }

                    jalratraClient.Dispose();
                    jalratraClient = null;
                    HelperGeneral.log("jalratra adapter  processor get restoration list data :" + resSTR);
                    // A blank reply throws instead of producing an error JSON.
                    if(resSTR.Trim() != "")
                    {
                        resSTR = resSTR.Trim();
                    }
                    else
                    {
                        throw new Exception("jalratra restoration list Protocol error - empty");
                    }
                }

            }
            else if (originalURI.IndexOf(HelperWebEduPattern.RESTORATION_EXECUTE_RESTORE) >= 0)
            {

                string paramDevice = postParam["device"];
                string paramPWD = postParam["password"];

                // device and password must be non-blank. device is sent as nmid, while mid is
                // HelperCrypto.hashSHA1 of this device's midEdu.
                if(paramDevice.Trim() != "" && paramPWD.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.RESTORATION_EXECUTE_RESTORE_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                    
                    pairPost.Add(new KeyValuePair<string, string>("mid", HelperAndroid.HelperCrypto.hashSHA1((mainActivity as MainActivity).getConfigData().midEdu)));

                    pairPost.Add(new KeyValuePair<string, string>("nmid", paramDevice));
                    pairPost.Add(new KeyValuePair<string, string>("password", paramPWD));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        jalratraClient.Dispose();
                        jalratraClient = null;
                        HelperGeneral.log("data exec system restore mechanism : " + resSTR);
                        HelperAndroid.logAndroid("data exec system restore mechanism : " + resSTR);
                        // Only a reply starting exactly with {"status":"ok" triggers local
                        // changes. Any other non-blank reply is returned trimmed for the page to
                        // show, and an empty one throws.
                        if(resSTR.IndexOf("{\"status\":\"ok\"") == 0)
                        {
                            resSTR = resSTR.Trim();

                            //search and destroy other content , revert back to no content in (fendaza_data/content)/<uniqid>
                            //1. get the content all in JSON format from retoration result
                            Dictionary<string, string> restoreContentData = HelperZone.HelperEduStore.getRestorationContentData(resSTR);
                            //2. apply changes in db (leave out unchanged content), and get the list of content should be removed
                            List<RestorationContentRemoval> contentToRemove = (mainActivity as MainActivity).getBossDB().adjustLocalContentFromRestorationData(restoreContentData);
                            //3. remove the free space for adaption changes
                            if (contentToRemove.Count > 0)
                            {
                                // For each package the database marks for removal, the loop
                                // deletes its runtime files, then its content files and folder. It
                                // then drops the package from the download list and the fetcher
                                // queue.
                                foreach(RestorationContentRemoval removal in contentToRemove)
                                {
                                    foreach(string resFile in removal.runtimeResFile)
                                    {
                                        // Runtime files are resolved under the app's external
                                        // files directory inside the
                                        // FENDAZA_RUNTIME_COMPONENT_DATA_FILES folder; for
                                        // example, a runtimeResFile of a.bin maps to that folder
                                        // plus /a.bin. Missing files are skipped.
                                        Java.IO.File existedRuntimeReplacement = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + resFile);
                                        if (existedRuntimeReplacement.Exists())
                                        {
                                            existedRuntimeReplacement.Delete();
                                        }
                                    }
                                    //the real content file (packagemodel first, sample last)
                                    HelperAndroid.removeMarketContentFileAndFolder(removal.packageID);
                                    //also remove from download queue
                                    (mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(removal.packageID);
                                    (mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(removal.packageID);
                                }
                            }
                            

                            //4. restore, just like login
                            (mainActivity as MainActivity).getBossDB().restoreAllContentFromArchive(restoreContentData);
                            //5. modify current device setting to target restore
                            string newDeviceName = HelperZone.HelperEduStore.getDeviceNameFromRestorationJSON(resSTR);
                            // An empty device name throws here, but by then the database has been
                            // adjusted, files removed and content restored. Those steps are not
                            // undone.
                            if(newDeviceName.Trim() == "")
                            {
                                throw new Exception("jalratra restoration exec restore error - invalid target device name");
                            }
                            (mainActivity as MainActivity).getConfigData().edumarketConfig.deviceAttrname = newDeviceName.Trim();
                            // The new device name is saved to the config file only after every
                            // step above has succeeded.
                            HelperAndroid.savePrivateConfigFile(mainActivity, (mainActivity as MainActivity).getConfigData().getXMLConfigByte(), (mainActivity as MainActivity).getConfigData().configFile);
                            
                        }else if (resSTR.Trim() != "")
                        {
                            resSTR = resSTR.Trim();
                        }
                        else
                        {
                            throw new Exception("jalratra restoration exec restore error - empty");
                        }
                        
                    }
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else if (originalURI.IndexOf(HelperWebEduPattern.RESTORATION_CHANGE_DEVICE_NAME)>=0)
            {


                // Renaming posts the new name with the token and language. After a non-OK status
                // the body is logged and the route throws with the status name.
                string paramDevice = postParam["name"];
                HelperGeneral.log("data change device name : " +paramDevice);
                if (paramDevice.Trim() != "")
                {
                    EduHTTPClient jalratraClient = new EduHTTPClient(HelperWebEduPattern.RESTORATION_CHANGE_DEVICE_NAME_ADAPTER, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (socketSecLogic.initError == true)
                        {
                            jalratraClient.Dispose();
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }
                    List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();

                    pairPost.Add(new KeyValuePair<string, string>("name", paramDevice));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, (mainActivity as MainActivity).getConfigData().tokenAccount));

                    pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity as MainActivity).getCurrentLanguage()));
                    if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    {
                        pairPost.AddRange(socketSecLogic.paramSectionPost);
                    }
                    FormUrlEncodedContent postData = new FormUrlEncodedContent(pairPost);
                    HttpStatusCode cSTT = await jalratraClient.postAsync(postData);
                    if (cSTT != HttpStatusCode.OK)
                    {
                        HelperGeneral.log("data change device name mechanism ERROR server: " + (await jalratraClient.ReadAsStringAsync()));
                        jalratraClient.Dispose();

                        throw new Exception("Protocol error - " + cSTT.ToString());
                    }
                    else
                    {
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            if (socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                            {
                                jalratraClient.Dispose();
                                throw new Exception("Non secure protocol error: init system");
                            }
                        }
                        resSTR = await jalratraClient.ReadAsStringAsync();
                        if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                        {
                            resSTR = socketSecLogic.decryptReplyData(resSTR);
                            socketSecLogic = null;
                        }

                        jalratraClient.Dispose();
                        jalratraClient = null;
                        HelperGeneral.log("data change device name mechanism : " + resSTR);

                        // The reply's status is not inspected. Any non-blank body stores
                        // paramDevice as the device name, saves the config file and returns the
                        // trimmed body. A blank body throws, and nothing is stored.
                        if (resSTR.Trim() != "")
                        {
                            (mainActivity as MainActivity).getConfigData().edumarketConfig.deviceAttrname = paramDevice;
                            HelperAndroid.savePrivateConfigFile(mainActivity, (mainActivity as MainActivity).getConfigData().getXMLConfigByte(), (mainActivity as MainActivity).getConfigData().configFile);
                            resSTR = resSTR.Trim();
                        }
                        else
                        {
                            throw new Exception("jalratra device name change error - empty");
                        }
                    }
                }
                else
                {
                    throw new Exception("malformed security model");
                }
            }
            else
            {
                // Reached when no pattern matched; the route chain has no default reply.
                throw new Exception("Unknown UI command model");
            }

            
           
            // Branches that finish without throwing leave their reply in resSTR. One that leaves
            // it empty, as a repeated login does, is turned into an error by performURIProcessing.
            return resSTR;
        }
    }
}
