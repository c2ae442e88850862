/*
 * Android launcher activity that starts the player and then acts as its hub. After the location
 * permissions, the OBB file and the SDK level are checked, startup runs in order on pool threads:
 * preStartSystem builds ConfigBase, prepareUIInit sets up the WebView on the UI thread, and
 * startSystem opens the database, loads the language pack, starts the local HTTP and optional
 * WebSocket servers, binds the download and resource-fetch services, and then loads the engine
 * page (or, outside SYSTEM_FOR_DRATALIN builds, a registration form or an external URL). While
 * running, message-bus and WebSocket input updates the shared config_base and forwards jobs to the
 * bound services. Status goes back to the page either as javascript: URLs loaded into refWebview
 * or as WebSocket messages, depending on HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER. An account
 * recheck can clear the current user's local state when the server reply is not ok.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.IO;
using Java.Lang;
using and_eduplayer.marketops;
using System.Net.Http;
using Newtonsoft.Json;
using HelperZone;
using System.Net;
using DSoft.MessageBus;
using Android;
using AndroidX.Core.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using System.Threading;
using and_eduplayer.managerdb;
using and_eduplayer.websocket;
using HttpMachine;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using ICSharpCode.SharpZipLib.Zip;
using and_eduplayer.paygate;
using Java.Text;
using Java.Nio;
using Newtonsoft.Json.Linq;

namespace and_eduplayer
{
    /// <summary>
    /// MainLauncher with SingleTop means a relaunch while this activity is on top arrives through
    /// OnNewIntent and does not create a second instance. Orientation and ScreenSize are in
    /// ConfigurationChanges, so rotation does not recreate the activity. OnConfigurationChanged
    /// handles rotation instead, which keeps the servers, bindings and WebView alive across it.
    /// </summary>
    [Activity(Label = "Dratalin", Icon = "@drawable/fendaza", RoundIcon = "@mipmap/ic_launcher_round", Banner = "@drawable/fendaza_tv_banner", MainLauncher = true, Theme = "@android:style/Theme.Black.NoTitleBar", HardwareAccelerated = true, Exported = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize | Android.Views.SoftInput.StateHidden)]
    public class MainActivity : Activity
    {
        /// <summary>
        /// Request code for the location-permission request made in OnCreate.
        /// OnRequestPermissionsResult handles only this code and passes every other code to the
        /// base class.
        /// </summary>
        private static readonly int REQUEST_PERMISSION_CODE = 99877;

        /// <summary>
        /// Starts true in SYSTEM_FOR_DRATALIN builds and false otherwise. In other builds it
        /// becomes true only in the last stage of startSystem, when the cached registration data
        /// passes validateRegistrationData.
        /// </summary>
        private bool isSystemRegistered;

        /// <summary>
        /// Pending page notification stored by setJSMidtransExternal. hideInitDialog sends it once,
        /// then empties both fields. The javascript: form is used with the WebView route and the
        /// WebSock form with the WebSocket route.
        /// </summary>
        private string jsMidtransExternal;
        private string jsMidtransExternalWebSock;

        /// <summary>
        /// Lock object handed out by getStorageAPILocker and created in OnCreate. This class never
        /// locks on it itself, so callers that share it are what serialise their storage work.
        /// </summary>
        private object storageLocker;

        //=== UI 
        ConfigBase config_base = null;
        /// <summary>
        /// Created in prepareDBConfig during the first stage of startSystem and null until then.
        /// Anything that reads it earlier, such as the message-bus handlers or gotoMarketView,
        /// depends on startup having passed that stage.
        /// </summary>
        DBManager bossDB = null;
        /// <summary>
        /// This field and the other view references below are filled by createLoadingDialog, which
        /// OnCreate calls after SetContentView. Dialog helpers such as hideInitDialogOnly therefore
        /// must not run before that point.
        /// </summary>
        WebView refWebview = null;
        ImageView splasher = null;
        LinearLayout refRegForm = null;
        ProgressBar refInitdlg = null;
        Button refActButton = null;
        EditText refEditVerification = null;
        EditText refEditName = null;
        EditText refEditVoucher = null;
        EditText refEditActivation = null;
        /// <summary>
        /// Read from shared preferences in OnCreate. After that it changes only through
        /// setLocalServerTargetIP, and only when the non-secure protocol is in use and the address
        /// is not blank.
        /// </summary>
        private string localServerTargetIP;
        //=== message receiver

        MessageBusEventHandler coreMsgHandler = null;

        //=== downloader

        private bool downloaderIsBound = false;
        /// <summary>
        /// Set by EduMarketDownloaderConnection.OnServiceConnected. downloaderIsBound guards most
        /// uses, but getDownloaderThread and the POST_DOWNLOAD_JOB handler dereference it directly,
        /// so those paths expect the service to be connected already.
        /// </summary>
        private EduMarketDownloaderBinder downloaderBinder;
        EduMarketDownloaderConnection downloaderServiceConnection=null;
        EduMarketDownloaderReceiver downloaderReceiver = null;
        Intent downloaderServiceIntent = null;

        //=== resource fetcher

        private bool resFetcherIsBound = false;
        /// <summary>
        /// Set by EduMarketResourceFetcherConnection.OnServiceConnected, together with
        /// resFetcherIsBound. getResourceFetcherThread uses it without checking that flag.
        /// </summary>
        private EduMarketResourceFetcherBinder resFetcherBinder;
        EduMarketResourceFetcherConnection resFetcherServiceConnection = null;
        EduMarketResourceFetcherReceiver resFetcherReceiver = null;
        Intent resFetcherServiceIntent = null;

        //=== lifecycle

        bool activityON;

        /// <summary>
        /// Created, or checked for existence, in the third stage of startSystem under FilesDir.
        /// getInternalCacheDir returns null before that stage.
        /// </summary>
        private Java.IO.File internalCacheFolder = null;

        /// <summary>
        /// Null until the second stage of startSystem loads the pack for config_base.langUsed. It
        /// is replaced by updateLanguagePack and read by getLangPhrase calls throughout the class.
        /// </summary>
        Dictionary<string, string> langPack = null;

        /// <summary>
        /// Language code from shared preferences. A blank value is replaced by LANGUAGE_DEFAULT, as
        /// is a code whose upper-case form is not in MAP_LANGUAGE. It is embedded in the engine URL
        /// and changed later by updateLanguagePack.
        /// </summary>
        private string initLang;

        //=== server website

        private string REF_WEBSERVER_RANDOM_ROOT;
        /// <summary>
        /// A new GUID each time OnCreate runs, so every creation gets a different engine URL path
        /// and PATTERN_COMBINED_ENGINE_SECURITY value. The sibling REF_WEBSERVER_RANDOM_ROOT starts
        /// empty and is set only by the SEND_RANDOM_ROOT_DATA bus message.
        /// </summary>
        private string ENGINE_WEBSERVER_RANDOM_ROOT;

        //==== web server data
        HTTPServer ws = null;
        /// <summary>
        /// Which server object is set depends on HelperHTTP.HTTP_SERVER_USE_PURE_SOCKET: ws for the
        /// socket model, wsc for the other. OnDestroy and restartApp stop whichever one that flag
        /// selects.
        /// </summary>
        HTTPServerB wsb = null;
        HTTPServerC wsc = null;
        /// <summary>
        /// Created and started in startSystem stage three, only when
        /// HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER is set. sendWebSocketMessage checks that same
        /// flag but not for null, so it expects the server to exist already.
        /// </summary>
        WSController wsock = null;

        //==== in-app billing
        bool finishSetting = false;
        /// <summary>
        /// finishSetting becomes true only at the end of startSystem stage four. OnResume,
        /// updateLanguagePack and reupdateBinderData do their service work only after that.
        /// resetPlayer is set by changeLanguage and consumed once by gotoPlayerView.
        /// </summary>
        bool resetPlayer = false;

        /// <summary>
        /// Created in stage four only for SYSTEM_FOR_DRATALIN builds, so it stays null in other
        /// builds. OnStop and OnDestroy check it for null before use.
        /// </summary>
        EduMarketAndroidBillingHandlerV2 googleInAppManager = null;

        //=== voucher handler =====

        VoucherPurchaseConnector voucherManager = null;

        //==== for player screensaver opened identifier

        int currentOpenedPageIndex;

        //====== image saving save storage

        private byte[] imageDataForSaving = null;
        /// <summary>
        /// Holds the image bytes until OnActivityResult gets REQUEST_SAVE_IMAGE_TO_STORAGE with Ok
        /// and writes them to the chosen location. OnStop clears it, so a result that arrives after
        /// a stop writes nothing.
        /// </summary>
        public void setImageDataForSaving(byte[] dataBytes)
        {
            imageDataForSaving = null;
            imageDataForSaving = dataBytes;
        }

        /// <summary>
        /// -1 from OnCreate until a player is opened. gotoPlayerView sets it to 0, and the
        /// PAGE_INDEX_OPENED_CONTENT bus message updates it later.
        /// </summary>
        public int getCurrentOpenedPageIndex()
        {
            return currentOpenedPageIndex;
        }

        /// <summary>
        /// Subscribed to wsock.OnIncomingMessage in startSystem stage three and runs on whatever
        /// thread the controller raises it on. Each message is handed to MessageProcessor together
        /// with the WebView, database and config.
        /// </summary>
        public void webSocketMessageEvent(string msg)
        {
            if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
            {
                and_eduplayer.msgcomm.MessageProcessor.handleWebMessage(this, refWebview, bossDB, config_base, msg);
            }
        }

        public bool had_success_retest_account = false;
        public bool is_retesting_account = false;
        /// <summary>
        /// Proceeds only when no recheck is running and none has succeeded yet. First call: both
        /// flags false, so a worker starts and is_retesting_account becomes true. Calls made while
        /// it runs return at once. A completed server reply sets had_success_retest_account to
        /// true, so every later call returns. A network or protocol failure resets both flags, so
        /// the next call tries again.
        /// </summary>
        public void performRecheckAccount()
        {
            // The double negation reduces to returning when either flag is true.
            if (!(!had_success_retest_account && !is_retesting_account))
            {
                return;
            }
            HelperGeneral.log("Main activity performRecheckAccount activated");
            is_retesting_account = true;
            ThreadPool.QueueUserWorkItem(o => {
                execAccountRecheck();
            });
        }

        /// <summary>
        /// Runs on the UI thread, posted by execAccountRecheck after the local account state has
        /// been wiped. It shows a fixed alert, then asks the page to reload, by bare function name
        /// over WebSocket or as a javascript: URL with "()".
        /// </summary>
        private void execNotifAccountInactive()
        {
            showAlert("Akun Dratalin anda teredeteksi sudah tidak aktif !");
            HelperGeneral.log("Main activity reload state trigerred due to inactive account");
            string item = "javascript:" + HelperCommProtocol.JS_SCRIPT_RELOAD_SYSTEM_SMOOTH + "()";
            if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
            {
                sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_RELOAD_SYSTEM_SMOOTH);
            } else
            {
                propagateJSCall(item);
            }
        }

        
        /// <summary>
        /// Runs on a pool thread as async void, so exceptions outside the try would not reach any
        /// caller. Every early exit disposes the client and resets both recheck flags to false.
        /// Both reply branches at the end set had_success_retest_account to true, whether the
        /// account is kept or cleared.
        /// </summary>
        private async void execAccountRecheck()
        {
            EduHTTPClient httpClient = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_RECHECK_PATTERN_ADAPTER(), HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
            // Used only when DRATALIN_SERVER_USES_SECURE_PROTOCOL is false. It adds extra POST
            // fields, checks the reply header and decrypts the body. If its own setup reports
            // initError, the recheck stops before any request is sent.
            HelperAndroid.NonSecureProtocolSystem nsec = null;
            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                nsec = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                if (nsec.initError)
                {
                    httpClient.Dispose();
                    this.is_retesting_account = false;
                    this.had_success_retest_account = false;
                    return;
                }
            }
            // The posted form carries the account, the MID under both "mid" and "nmid", the
            // account token and the current language code, all read from config_base.
            List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();
            data.Add(new KeyValuePair<string, string>("user", getConfigData().accountEdu));
            data.Add(new KeyValuePair<string, string>("mid", getConfigData().midEdu));
            data.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, getConfigData().tokenAccount));
            data.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, getCurrentLanguage()));
            data.Add(new KeyValuePair<string, string>("nmid", getConfigData().midEdu));

            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                // The non-secure fields are appended after the account fields, so the same list
                // feeds the FormUrlEncodedContent built next.
                data.AddRange(nsec.paramSectionPost);
            }
            FormUrlEncodedContent content = new FormUrlEncodedContent(data);

            // Captured before any reset, because the removal branch clears edumarketConfig.
            // operateCompatibilityLoginApp needs this old id to remove the right preference key.
            string currentAccountID = getConfigData().edumarketConfig.accountAttrId;
            if (alreadyLoggedInWithCompatibilityApp(currentAccountID))
            {
                content = new FormUrlEncodedContent(data);
                HelperGeneral.log("check account using NMID system ");
            }

            HelperGeneral.log("jalratra check account for :" + HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_REMOVAL_PATTERN_ADAPTER() + " with account edu : " + getConfigData().accountEdu + " , mid edu : " + getConfigData().midEdu + " , token:***");

            string outputstr = "";
            try
            {
                // Only HttpStatusCode.OK continues. Any other status, or an exception from the
                // transport, ends the recheck without touching local data.
                HttpStatusCode responsecode = await httpClient.postAsync(content);

                //=== check security
                if (responsecode != HttpStatusCode.OK)
                {
                    httpClient.Dispose();
                    HelperGeneral.log("Protocol error - " + responsecode.ToString());
                    this.is_retesting_account = false;
                    this.had_success_retest_account = false;
                    return;
                }

                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    // In non-secure mode the reply must carry a header that nsec accepts. A
                    // missing or rejected header is treated like a transport failure, so local
                    // data stays as it is.
                    string reply_header = httpClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY);
                    if (!nsec.validateReplyHeaderData(reply_header))
                    {
                        httpClient.Dispose();
                        HelperGeneral.log("Non secure protocol error: init system");
                        this.is_retesting_account = false;
                        this.had_success_retest_account = false;
                        return;
                    }
                }

                // The body is read only after the status and header checks pass. In non-secure
                // mode it is decrypted before the prefix test below.
                outputstr = await httpClient.ReadAsStringAsync();
                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    outputstr = nsec.decryptReplyData(outputstr);
                }
                HelperGeneral.log("check account dratalin result : " + outputstr);
                HelperAndroid.logAndroid("check account dratalin result : " + outputstr);
            } catch (System.Exception ee)
            {
                HelperGeneral.log(ee.Message);
                is_retesting_account = false;
                had_success_retest_account = false;
                return;//==== ignore it
            }

            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                // In non-secure mode, any reply not starting with the ok prefix means the account
                // is removed on the server side, and the removal branch below is taken.
                if (outputstr.IndexOf("{\"status\":\"ok\"") != 0)
                {
                    //=== convert to json failed account is removed on server side
                    outputstr = "{\"status\":\"error\",\"message\":\"Akun sudah terhapus\"}";
                }
            }

            // Disposed here on the success path. The earlier exits dispose the client themselves
            // before returning.
            httpClient.Dispose();

            // The reply counts as ok only when it begins exactly with {"status":"ok". For example,
            // {"status":"ok","x":1} gives 0 and keeps the account, while a leading space or
            // {"status":"error",...} gives a non-zero index and takes the removal branch.
            if (outputstr.IndexOf("{\"status\":\"ok\"") != 0)
            {
                HelperAndroid.logAndroid("check START");

                //=== current account is removed

                operateCompatibilityLoginApp(currentAccountID, false);

                // Removal order: drop the compatibility-login flag, archive the user's content,
                // reset the virtual MID while the account ids are still set, reset the market
                // config, deauthorize the token, clear recent views, persist the config, then stop
                // downloads and fetch queues.
                getBossDB().moveAllContentFromCurrentUserToArchive();

                

                HelperAndroid.logAndroid("check A");

                //=== NMID

                if(HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                {
                    // Must run before edumarketConfig.reset, because
                    // removeMIDDataForCurrentAccount acts only while accountAttrId and accountEdu
                    // are still non-blank.
                    removeMIDDataForCurrentAccount();
                }

                //=== ======

                HelperGeneral.log("check account dratalin save config A");
                HelperAndroid.logAndroid("check account dratalin save config A");

                //==== reset state as first app running
                getConfigData().edumarketConfig.reset(true);
                HelperGeneral.log("check account dratalin save config B");
                HelperAndroid.logAndroid("check account dratalin save config B");


                //==== deauth token
                getConfigData().deauthorizeData();
                HelperGeneral.log("check account dratalin save config C");
                HelperAndroid.logAndroid("recheck account dratalin save config C");

                //================= validate currently available content
                getBossDB().performRecentViewClear();
                // Saved after the reset and deauthorization, so the stored config file already
                // holds the logged-out state at the next launch.
                HelperAndroid.savePrivateConfigFile(this, getConfigData().getXMLConfigByte(), getConfigData().configFile);

                HelperGeneral.log("check account dratalin save config D");



                //========= cancel all running download
                getDownloaderThread().cancelAllDownload(true);

                //===== queue download
                HelperGeneral.log("check account dratalin save config E");
                // Both this call and the download cancel above go through the service getters,
                // which do not check the bound flags, so this branch expects both services to be
                // connected. The empty argument is passed straight to clearAllQueue.
                getResourceFetcherThread().clearAllQueue("");

                HelperGeneral.log("remove account dratalin save config F");
                // The flags are set before the UI notification is queued, so a
                // performRecheckAccount call that arrives during the alert returns at once.
                this.is_retesting_account = false;
                this.had_success_retest_account = true;

                RunOnUiThread(() => {
                    execNotifAccountInactive();
                });

            } else
            {
                //=== do nothing
                this.is_retesting_account = false;
                // Account still valid: nothing changes locally, and marking success stops any
                // further rechecks in this activity instance.
                this.had_success_retest_account = true;
            }
        }

        /// <summary>
        /// Does nothing unless the WebSocket server is enabled. When it is enabled, wsock must
        /// already have been created by startSystem stage three.
        /// </summary>
        public void sendWebSocketMessage(string data)
        {
            if(HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
            {
                wsock.sendMessage(data);
            }
        }

        //===== message bus ==========

        public MessageBusEventHandler MsgMessenger
        {
            // Built lazily once, so OnCreate's Subscribe and any later reference use the same
            // handler instance. EventId makes the bus deliver only MESSAGE_BUS_ID_TO_MAIN events,
            // which go to receiveMessageBus.
            get
            {
                if (coreMsgHandler == null)
                {
                    coreMsgHandler = new MessageBusEventHandler
                    {
                        EventId = HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN,
                        EventAction = new Action<object, MessageBusEvent>(receiveMessageBus)
                    };
                }
                return coreMsgHandler;
            }
        }

        /// <summary>
        /// evnt.Data is an object array: [0] is the message id string and later slots carry string
        /// arguments that differ per id. Any failure in a branch is logged and swallowed by the
        /// outer catch, including a bad cast, a missing slot, a failed int.Parse or an unbound
        /// service. Unknown ids fall through without effect.
        /// </summary>
        public void receiveMessageBus(object sender, MessageBusEvent evnt)
        {
            string dataID = ((object[])evnt.Data)[0] as string;
            HelperGeneral.log("Data bus received on main : " + dataID);
            try
            {
                if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_POST_DOWNLOAD_JOB)
                {
                    var itemData = ((object[])evnt.Data)[1] as string;
                    var urlDataInfo = ((object[])evnt.Data)[2] as string;
                    var urlDataSample = ((object[])evnt.Data)[3] as string;
                    // Slots: [1] item, [2] info URL, [3] sample URL. The post is marshalled to the
                    // UI thread, and downloaderBinder is used without checking downloaderIsBound.
                    RunOnUiThread(() => { downloaderBinder.GetDownloaderService().postNewJob(itemData, urlDataInfo, urlDataSample); } );
                }
                else if(dataID == HelperCommProtocol.MESSAGE_BUS_DATA_ADAPT_RESOURCE_THREAD)
                {
                    var contentId = ((object[])evnt.Data)[1] as string;
                    // Slot [2] holds the page number as text, so "3" becomes 3. A non-numeric
                    // value throws into the outer catch and the fetcher is not updated.
                    var pageID = int.Parse(((object[])evnt.Data)[2] as string);
                    if (resFetcherIsBound)
                    {
                        resFetcherBinder.GetResourceFetcherService().changeSystemParameter(contentId, pageID);
                    }
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_RESOURCE_DOWNLOAD_JOB)
                {
                    var item = ((object[])evnt.Data)[1] as string;
                    var demoPage = ((object[])evnt.Data)[2] as string;
                    var serverTarget = ((object[])evnt.Data)[3] as string;
                    var clientData = ((object[])evnt.Data)[4] as string;
                    // Six slots are expected: item, demo page, server target, client data, and the
                    // expected page id as text in [5]. The job is dropped silently if the fetcher
                    // is not bound.
                    var expectedPageID = int.Parse(((object[])evnt.Data)[5] as string);
                    if (resFetcherIsBound)
                    {
                        resFetcherBinder.GetResourceFetcherService().postNewJob(item, demoPage, serverTarget, clientData, expectedPageID, false);
                    }
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_EULA_AGREED)
                {
                    // These three branches only change config_base in memory. Nothing is saved
                    // here, and other screens see the values when config XML is next passed on,
                    // for example by gotoMarketView or reupdateBinderData.
                    config_base.eulaMarketAgree = true;
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_HAS_VISITED_MARKET)
                {
                    config_base.edumarketConfig.hasEnterMarket = true;
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_LAST_EDU_URL)
                {
                    config_base.edumarketConfig.lastEduURL = ((object[])evnt.Data)[1] as string;
                }
                else if(dataID == HelperCommProtocol.MESSAGE_BUS_DATA_RETRY_DOWNLOAD_FROM_MARKET)
                {
                   
                    var contentID = ((object[])evnt.Data)[1] as string;
                    var dbID = ((object[])evnt.Data)[2] as string;
                    // Slot [1] is the content id and slot [2] the database id. The third argument
                    // is always empty from this path.
                    getDownloaderThread().retryDownload(contentID, dbID, "");
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DYNAMIC_ID)
                {
                    var newDynID = ((object[])evnt.Data)[1] as string;
                    var newDYNScriptID = int.Parse(((object[])evnt.Data)[2] as string);
                    var tokenAccount = ((object[])evnt.Data)[3] as string;
                    // Convert.ToInt64 accepts a boxed number or a numeric string, so "1700" and
                    // 1700 both give 1700L. Any other text throws, and that happens before any of
                    // the four fields is assigned.
                    var tokenStartLive = Convert.ToInt64(((object[])evnt.Data)[4]);
                    config_base.edumarketConfig.dynamicServerID = newDynID;
                    config_base.edumarketConfig.marketTableID = newDYNScriptID;
                    config_base.tokenAccount = tokenAccount;
                    config_base.tokenStartLive = tokenStartLive;
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_EDU_ACCOUNT_ID)
                {
                    // Slot order differs from the names: [1] account, [2] display name, [3]
                    // account code.
                    var eduAccount = ((object[])evnt.Data)[1] as string;
                    var accountCode = ((object[])evnt.Data)[3] as string;
                    var accountName = ((object[])evnt.Data)[2] as string;
                    config_base.accountEdu = eduAccount;
                    config_base.edumarketConfig.accountAttrId = accountCode;
                    config_base.edumarketConfig.accountAttrName = accountName;
                } else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_RANDOM_ROOT_DATA)
                {
                    // The only place REF_WEBSERVER_RANDOM_ROOT is set.
                    // getREF_WEBSERVER_RANDOM_ROOT returns it.
                    REF_WEBSERVER_RANDOM_ROOT = ((object[])evnt.Data)[1] as string;
                } else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_RELOAD_STATE)
                {
                    // Same reload route as execNotifAccountInactive and OnResume: the bare
                    // function name over WebSocket, otherwise a javascript: URL with "()".
                    string item = "javascript:" + HelperCommProtocol.JS_SCRIPT_RELOAD_SYSTEM_SMOOTH + "()";
                    if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                    {
                        sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_RELOAD_SYSTEM_SMOOTH);
                    }
                    else
                    {
                        propagateJSCall(item);
                    }
                } 
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_AND_RES_DATA)
                {
                    var deletedContentID = ((object[])evnt.Data)[1] as string;
                    var resourceData = ((object[])evnt.Data)[2] as string;

                    // Resource names arrive in one string separated by
                    // BROWSER_CONSOLE_MESSAGE_CHAR, and empty pieces are dropped. With
                    // "a<sep><sep>b" only "a" and "b" are processed.
                    string[] resourceItem = resourceData.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_CHAR, StringSplitOptions.RemoveEmptyEntries);
                    foreach(string item in resourceItem)
                    {
                        // Each name is resolved under the runtime component folder of the external
                        // files directory. A missing file is skipped and is not an error.
                        Java.IO.File lockFile = new Java.IO.File(GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + item);
                        if (lockFile.Exists())
                        {
                            lockFile.Delete();
                        }
                    }
                   
                    // activityON is false between OnPause and OnResume. While another screen such
                    // as the player is in front, that screen is told about the deletion over the
                    // bus.
                    if (!this.activityON)
                    {
                        //==== if activity in background send deletion signal to player
                        HelperAndroid.sendMessageBus(this, HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER, new object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_AND_RES_DATA, deletedContentID});
                    }
                    // Both services drop the deleted content on the UI thread, and each service is
                    // skipped when it is not bound.
                    if (downloaderIsBound)
                    {
                        RunOnUiThread(() => {
                            this.downloaderBinder.GetDownloaderService().removeDownloadFromList(deletedContentID);
                        });
                    }
                    if (this.resFetcherIsBound)
                    {
                        RunOnUiThread(() => {
                            this.resFetcherBinder.GetResourceFetcherService().clearAllQueue(deletedContentID);
                        });
                    }
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_DATA)
                {
                    // Same service cleanup as the previous branch, without file deletion and
                    // without forwarding the message to the player.
                    var deletedContentID = ((object[])evnt.Data)[1] as string;
                    if (downloaderIsBound)
                    {
                        RunOnUiThread(() => {
                            this.downloaderBinder.GetDownloaderService().removeDownloadFromList(deletedContentID);
                        });
                    }
                    if (this.resFetcherIsBound)
                    {
                        RunOnUiThread(() => {
                            this.resFetcherBinder.GetResourceFetcherService().clearAllQueue(deletedContentID);
                        });
                    }
                }
                else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_OPENED_CONTENT_ID)
                {
                    var openedContentID = ((object[])evnt.Data)[1] as string;
                    var openedContentIsNotSample = ((object[])evnt.Data)[2] as string;
                    config_base.openedPlayerID = openedContentID;
                    // Only the exact text "true" counts, so "True", "1" or null all mark the
                    // opened content as a sample.
                    if(openedContentIsNotSample == "true")
                    {
                        config_base.openedPlayerContentIsNotSample = true;
                    } else
                    {
                        config_base.openedPlayerContentIsNotSample = false;
                    }
                } else if (dataID == HelperCommProtocol.MESSAGE_BUS_DATA_SEND_PAGE_INDEX_OPENED_CONTENT)
                {
                    // [0] is the message id, as in every message here; the index follows it
                    var openedContentIndexPage = ((object[])evnt.Data)[1] as string;
                    try
                    {
                        // A value that does not parse keeps the previous index instead of failing
                        // the whole handler.
                        currentOpenedPageIndex = Convert.ToInt32(openedContentIndexPage);
                    } catch (System.Exception)
                    {
                        //==== try to not distrub play
                    }
                }

            } catch (System.Exception ee)
            {
                HelperGeneral.log("main send message busERROR :" + ee.Message);
                //==== let silently die
            }
        }

        public string getREF_WEBSERVER_RANDOM_ROOT()
        {
            return REF_WEBSERVER_RANDOM_ROOT;
        }

        public string getENGINE_WEBSERVER_RANDOM_ROOT()
        {
            return ENGINE_WEBSERVER_RANDOM_ROOT;
        }

        /// <summary>
        /// base.OnStop runs first, synchronously. Because the method is async void, the code after
        /// the billing await runs in a continuation, and that includes telling the downloader the
        /// main screen is inactive.
        /// </summary>
        protected async override void OnStop()
        {
            base.OnStop();
            HelperGeneral.log("main activity stopped");
            HelperAndroid.logAndroid("main activity stopped");
            this.imageDataForSaving = null;

            if (this.googleInAppManager != null)
            {
                // recreateGoogleBiling is awaited with false before the downloader is notified.
                // When no billing handler exists, as in non-SYSTEM_FOR_DRATALIN builds, the
                // notification follows immediately.
                await this.googleInAppManager.recreateGoogleBiling(false);
            }
            if (downloaderIsBound)
            {
                downloaderBinder.GetDownloaderService().notifyMainActivityIsActive(false);
            }
        }

        protected async override void OnDestroy()
        {
            HelperGeneral.log("main activity destroyed");
            HelperAndroid.logAndroid("main activity destroyed");

            try
            {
                // Marks the main activity as dead in the same preference file where OnCreate and
                // OnResume write ALIVE. Any failure is ignored, so the rest of the teardown still
                // runs.
                var prefs = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
                var editor = prefs.Edit();
                editor.PutString(HelperAndroid.MAIN_ACTIVITY_LIVE_STATUS, HelperAndroid.MAIN_ACTIVITY_DEAD);
                editor.Commit();
            } catch (System.Exception)
            {

            }

            // Stops the server that startSystem stage three chose from the same flag. Stop errors
            // are swallowed and the field is cleared either way.
            if(HelperHTTP.HTTP_SERVER_USE_PURE_SOCKET)
            {
                if (ws != null)
                {
                    try
                    {
                        ws.stop();
                    }
                    catch (System.Exception) { }
                    ws = null;
                }
            } else
            {
                if (wsc != null)
                {
                    try
                    {
                        wsc.Stop();
                    }
                    catch (System.Exception) { }
                    wsc = null;
                }
            }

           
            if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER && wsock != null)
            {
                try { wsock.stopServer(); } catch (System.Exception) { }
                wsock = null;
            }

            // After this await, the rest of OnDestroy runs in a continuation, including
            // base.OnDestroy. With no billing handler it all runs synchronously.
            if(googleInAppManager != null)
            {
                await googleInAppManager.recreateGoogleBiling(false);
                googleInAppManager.Dispose();
                googleInAppManager = null;
            }

            

            // Each binding is undone only if it was connected. The receivers are unregistered
            // unconditionally, with any exception swallowed.
            if (downloaderIsBound)
            {
                UnbindService(downloaderServiceConnection);
                downloaderIsBound = false;
            }
            // Unregistering a receiver that was never registered (for example in non-Dratalin
            // builds) throws, so the exception is swallowed.
            try
            {
                UnregisterReceiver(downloaderReceiver);
            }
            catch (System.Exception) { }

            if (resFetcherIsBound)
            {
                UnbindService(resFetcherServiceConnection);
                resFetcherIsBound = false;
            }
            try
            {
                UnregisterReceiver(resFetcherReceiver);
            } catch (System.Exception) { }


            // IsFinishing is true when the activity is going away for good rather than being torn
            // down temporarily, and only then is the external cache folder deleted.
            if (this.IsFinishing)
            {
                //==== activity between onStop---->onPause-->onDestroy remove cache forcefuly
                try
                {
                    HelperAndroid.deleteFolderRecursive(this.ExternalCacheDir.AbsoluteFile, true);
                } catch (System.Exception) { }
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Queues to the pool so an optional delay never blocks the caller. The javascript: URL is
        /// then loaded on the UI thread, which runs the script in the current page.
        /// </summary>
        public void propagateJSCall(string item, int msDelay=0)
        {
            ThreadPool.QueueUserWorkItem(o => {
                propagateJSCallToUI(item, msDelay);
            });
        }

        /// <summary>
        /// msDelay is in milliseconds. hideInitDialog passes 2500, so the pending notification runs
        /// about 2.5 s after the page is shown. 0 skips the wait.
        /// </summary>
        async void propagateJSCallToUI(string item, int msDelay = 0)
        {
            if (msDelay > 0)
            {
                await System.Threading.Tasks.Task.Delay(msDelay);
            }
            
            RunOnUiThread(() => {
                refWebview.LoadUrl(item);
            });
        }
        
        /// <summary>
        /// Order matters here. Static helpers and security keys are set up first, then the language
        /// and local server address are read from preferences, the engine URL is built, the layout
        /// and views are bound, and the bus subscription is made. Only after that does the
        /// location-permission check start preStartSystem on a pool thread.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Xamarin.Essentials.Platform.Init(this,bundle);
            // The key generators that follow run before any server starts; the inline notes mark
            // the engine and designer keys as required even for the player.
            HelperAndroid.applyRebexLicense();
            HelperPlatform.PLATFORM_CURRENT = HelperPlatform.PLATFORM_ANDROID;
            HelperAndroid.appContext = this.ApplicationContext;

            //=== init all public variables ===
            this.jsMidtransExternal = "";
            this.jsMidtransExternalWebSock = "";
            this.had_success_retest_account = false;
            this.is_retesting_account = false;
            // Dratalin builds count as registered from the start. Other builds become registered
            // only after their saved or entered activation data is validated.
            if (HelperGeneral.SYSTEM_FOR_DRATALIN)
            {
                //=== on dratalin we bypass the system so user doesnt need to type name and verification code
                //=== on non-dratalin we still need it to be manualy typed
                this.isSystemRegistered = true;
            }
            else
            {
                this.isSystemRegistered = false;
            }
            this.resetPlayer = false;
            this.currentOpenedPageIndex = -1;
            this.storageLocker = new object();
            this.REF_WEBSERVER_RANDOM_ROOT = "";
            // The GUID becomes part of the engine URL built below and of
            // PATTERN_COMBINED_ENGINE_SECURITY, so each creation serves the engine under a new
            // path.
            this.ENGINE_WEBSERVER_RANDOM_ROOT = Guid.NewGuid().ToString();

            HelperAndroid.HTTPSecuritySystem.genPrivateKeyEngine(); //====must be initialized for engine
            HelperAndroid.HTTPSecuritySystem.genPrivateKeyBseDesigner();//====must be initialized even for player

            langPack = null;
            
            HelperAndroid.HTTPSecuritySystem.genPrivateKeyBsePlayer();

            ISharedPreferences prefs = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
            this.initLang = prefs.GetString(HelperLangpack.LANGUAGE_CODE_ID, "");
            

            this.localServerTargetIP = prefs.GetString(HelperGeneral.BASE_CONFIG_SECTION_LOCAL_SERVER_IP_ADDRESS, "");
            // With a saved address this repoints the endpoint strings before any request is made,
            // in non-secure mode only. It also writes the same address back to preferences.
            setLocalServerTargetIP(this.localServerTargetIP);

            
            ISharedPreferencesEditor editor = prefs.Edit();
            // First run: the default code is both stored and used. The later MAP_LANGUAGE check
            // replaces an unknown code only in memory and does not rewrite the preference.
            if (this.initLang == "")
            {
                editor.PutString(HelperLangpack.LANGUAGE_CODE_ID, HelperLangpack.LANGUAGE_DEFAULT);
                this.initLang = HelperLangpack.LANGUAGE_DEFAULT;
            }
            // ALIVE is written in the same commit as the language default. OnDestroy writes DEAD
            // under this key, and OnResume writes ALIVE again.
            editor.PutString(HelperAndroid.MAIN_ACTIVITY_LIVE_STATUS, HelperAndroid.MAIN_ACTIVITY_ALIVE);

            editor.Commit();

            
            // The lookup uses the upper-case form, but initLang keeps its original case when the
            // key is found.
            if (!HelperLangpack.MAP_LANGUAGE.ContainsKey(this.initLang.ToUpper()))
            {
                this.initLang = HelperLangpack.LANGUAGE_DEFAULT;
            }

            //======== setup engine locator ====
            if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                // Shape: <base>lang=<initLang><WEBSERVER_PLAYER_PARAM><guid>&device=android#/. The
                // secure flag picks the remote base or the local base, and updateLanguagePack
                // rebuilds the same string.
                HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS = HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS_BASE + "lang=" + this.initLang + HelperWebPattern.WEBSERVER_PLAYER_PARAM + ENGINE_WEBSERVER_RANDOM_ROOT + "&device=android#/";
            }
            else
            {
                HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS = HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS_BASE_LOCAL + "lang=" + this.initLang + HelperWebPattern.WEBSERVER_PLAYER_PARAM + ENGINE_WEBSERVER_RANDOM_ROOT + "&device=android#/";
            }
            
            HelperWebPattern.PATTERN_COMBINED_ENGINE_SECURITY = ENGINE_WEBSERVER_RANDOM_ROOT;

            finishSetting = false;
            // SharpZipLib setting that makes zip entry names use Unicode (UTF-8) encoding for the
            // archives handled by this process.
            ZipStrings.UseUnicode = true;
            // Must come before createLoadingDialog and the splash lookup, because both call
            // FindViewById on this layout.
            SetContentView(Resource.Layout.main);
            this.activityON = true;
            HelperAndroid.CurrentRefActivity = this;

            if (HelperAndroid.androidAssistant == null)
            {
                HelperGeneral.log("create Helperandroid system");
                HelperAndroid.androidAssistant = new HelperAndroid();
            }
            

            //==== detect sdk
            HelperGeneral.log("system sdk version : " + Android.OS.Build.VERSION.SdkInt.ToString());
            
            HelperAndroid.androidVersion = Convert.ToInt32(Android.OS.Build.VERSION.SdkInt);

            
            // From here on, bus events addressed to MESSAGE_BUS_ID_TO_MAIN reach
            // receiveMessageBus, even before startup finishes. Until then, handlers that touch
            // config_base or the services fall into its catch.
            DSoft.MessageBus.MessageBus.Subscribe(MsgMessenger);

            ImageView sp = FindViewById<ImageView>(Resource.Id.splash);
            // Rotation 0 or 180 shows banner_tv and other rotations show banner_mobile.
            // OnConfigurationChanged makes the same choice on later orientation changes while the
            // splash is still visible.
            SurfaceOrientation orient = WindowManager.DefaultDisplay.Rotation;
            if (orient == SurfaceOrientation.Rotation0 || orient == SurfaceOrientation.Rotation180)
            {
                sp.SetImageResource(Resource.Drawable.banner_tv);
            } else
            {
                sp.SetImageResource(Resource.Drawable.banner_mobile);
            }
            // Besides showing the splash, this binds every view field. The permission branches
            // below call hideInitDialogOnly, which would fail on null fields without this call.
            createLoadingDialog(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_INIT_APP));

            HelperAndroid.logAndroid("main activity created A");
            // Both location permissions already granted: startup continues on a pool thread.
            // Otherwise Android is asked for them, after an explanatory dialog if rationale is
            // due, and OnRequestPermissionsResult continues from there.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted
                )
            {

                ThreadPool.QueueUserWorkItem(o => {
                    preStartSystem();
                });

            }
            else
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.AccessCoarseLocation) ||
                    ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.AccessFineLocation))
                {
                    hideInitDialogOnly();
                    var builder = new Android.App.AlertDialog.Builder(this)
                        .SetTitle(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_INFO_PERMIT))
                        .SetMessage(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_PERMIT_NOTIFICATION))
                        .SetIcon(Resource.Drawable.alert)
                        .SetCancelable(false)
                        .SetPositiveButton("Ok", (object sender, DialogClickEventArgs e) =>
                        {
                            // The request is made from the dialog's Ok button. The dialog cannot
                            // be cancelled, so the user has to go through the request.
                            ActivityCompat.RequestPermissions(this, new string[]
                            {
                         Android.Manifest.Permission.AccessCoarseLocation,
                         Android.Manifest.Permission.AccessFineLocation
                            }, REQUEST_PERMISSION_CODE);
                        });
                    builder.Create().Show();
                }
                else
                {
                    ActivityCompat.RequestPermissions(this, new string[]
                    {
                         Android.Manifest.Permission.AccessCoarseLocation,
                         Android.Manifest.Permission.AccessFineLocation
                    }, REQUEST_PERMISSION_CODE);
                }

            }
           
            HelperAndroid.logAndroid("main activity created C");

        }

        /// <summary>
        /// For REQUEST_PERMISSION_CODE, startup either resumes on a pool thread or ends with a
        /// dialog whose Ok button kills the process. Any other request code is passed to the base
        /// implementation.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode,string[] permissions,Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == REQUEST_PERMISSION_CODE)
            {
                bool areAllGranted = false;
                foreach (Android.Content.PM.Permission gitem in grantResults)
                {
                    if (gitem == Android.Content.PM.Permission.Granted)
                    {
                        areAllGranted = true;
                    } else
                    {
                        areAllGranted = false;
                    }
                }
                // Startup continues only when the result array is non-empty and areAllGranted is
                // true. An empty array, which Android returns when the request is interrupted,
                // leads to the kill dialog.
                if (grantResults.Length > 0 & areAllGranted)
                {
                    ThreadPool.QueueUserWorkItem(o => {
                        preStartSystem();
                    });
                }
                else {
                    //location permission not granted.
                    RunOnUiThread(() => {
                        hideInitDialogOnly();
                        var builder = new Android.App.AlertDialog.Builder(this)
                            .SetTitle(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_INFO_PERMIT))
                            .SetMessage(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_PERMIT_WARNING_NOT_APPROVED))
                            .SetIcon(Resource.Drawable.alert)
                            .SetCancelable(false)
                            .SetPositiveButton("Ok", (object sender, DialogClickEventArgs e) =>
                            {
                                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            });
                        builder.Create().Show();
                    });
                }

            } else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        /// <summary>
        /// Can be called from any thread, because the dialog is built on the UI thread. The title
        /// comes from the special language table for initLang, and Ok only dismisses the dialog.
        /// </summary>
        public void showAlert(string message)
        {
            RunOnUiThread(() => {
                showAlertUniversal(message);
            });
        }

        void showAlertUniversal(string message)
        {
            var builder = new Android.App.AlertDialog.Builder(this)
                .SetTitle(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_ERROR_TITLE))
                .SetMessage(message)
                .SetIcon(Resource.Drawable.alert)
                .SetCancelable(false)
                .SetPositiveButton("Ok", (object sender, DialogClickEventArgs e) =>
                {
                    return;
                });
            builder.Create().Show();
        }

        /// <summary>
        /// Clearing activityON makes bus deletions get forwarded to the player and makes
        /// notifyGooglePurchaseAction ignore results until OnResume.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            HelperGeneral.log("Main activity paused");
            this.activityON = false;

            
            if (downloaderIsBound)
            {
                downloaderBinder.GetDownloaderService().notifyMainActivityIsActive(false);
            }

            
        }

        /// <summary>
        /// The alive flag and player scale are reset on every resume. Everything else waits for
        /// finishSetting, because config_base and the services exist only after startSystem stage
        /// four.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            this.activityON = true;
            HelperAndroid.CurrentRefActivity = this;

            HelperGeneral.log("Main activity resume");
            HelperAndroid.logAndroid("Main activity resume");

            //=== deactivate the multimedia system

            if(HelperAndroid.androidAssistant != null)
            {
                // deactivateBravoMex is called on each resume whenever androidAssistant exists.
                HelperAndroid.androidAssistant.deactivateBravoMex();
            }

            //==== try set status alive
            try
            {
                var prefs = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
                var editor = prefs.Edit();
                editor.PutString(HelperAndroid.MAIN_ACTIVITY_LIVE_STATUS, HelperAndroid.MAIN_ACTIVITY_ALIVE);
                editor.PutFloat(HelperAndroid.PLAYER_SCALE_STATUS, HelperAndroid.PLAYER_SCALE_DEFAULT);
                editor.Commit();
            } catch (System.Exception)
            {

            }

            if (finishSetting)
            {
                if (downloaderIsBound)
                {
                    downloaderBinder.GetDownloaderService().notifyMainActivityIsActive(true);
                }

                this.config_base.edumarketConfig.inMarketView = false;
                

                // OnNewIntent replaces Intent before OnResume runs, so these extras come from the
                // latest launch. Each extra is removed after reading, so a later resume with the
                // same intent does not handle it twice.
                string originFlag = Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_ORIGIN);
                if (originFlag != null)
                {
                    HelperGeneral.log("Main activity resume detect origin : " + originFlag);
                    Intent.RemoveExtra(HelperAndroid.ACTIVITY_PARAM_ORIGIN);
                    // Only returns from the market or the player are handled. Any special flag
                    // takes priority, and the config extras are examined only when no special flag
                    // is present.
                    if (originFlag == HelperAndroid.ACTIVITY_ORIGIN_MARKET || originFlag == HelperAndroid.ACTIVITY_ORIGIN_PLAYER)
                    {
                        HelperGeneral.log("Main activity resume detect origin from market");

                        if (resFetcherIsBound)
                        {
                            resFetcherBinder.GetResourceFetcherService().notifyMainActivityIsAlive(false);
                        }

                        //=== update param

                        string specialFlag = Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_SPECIAL);
                        
                        if(specialFlag != null)
                        {
                            HelperGeneral.log("Main activity resume detect special flag : " + specialFlag);
                            Intent.RemoveExtra(HelperAndroid.ACTIVITY_PARAM_SPECIAL);
                            //=== detect inject message dialog
                            if (specialFlag == HelperAndroid.ACTIVITY_SPECIAL_CONNECT_FAILED_SHOW_DIALOG)
                            {
                                HelperGeneral.log("Main activity resume detect special flag connect failed with dialog");
                                // Shown as an error (msgIsInfo false) with the market
                                // connect-failed phrase, after the web UI becomes visible.
                                hideInitDialog(true, false, HelperLangpack.getLangPhrase(langPack, "market.conenct_failed_b"));
                            } else if (specialFlag == HelperAndroid.ACTIVITY_SPECIAL_RELOAD_STATE)
                            {
                                HelperGeneral.log("Main activity reload state trigerred");
                                string item = "javascript:" + HelperCommProtocol.JS_SCRIPT_RELOAD_SYSTEM_SMOOTH + "()";
                                if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                                {
                                    sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_RELOAD_SYSTEM_SMOOTH);
                                }
                                else
                                {
                                    propagateJSCall(item);
                                }
                            }

                        } else
                        {
                            //==== update param
                            var extraBase = Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE);
                            var extraBaseMarket = Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET);
                            HelperGeneral.log("Main activity resume detect config");
                            // Both extras must be present. Only hasEnterMarket and eulaMarketAgree
                            // are copied from the other screen's config, and the rest of
                            // config_base stays as it is.
                            if (extraBase != null & extraBaseMarket != null)
                            {
                                Intent.RemoveExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE);
                                Intent.RemoveExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET);

                                ConfigBase cbx = new ConfigBase(extraBase, extraBaseMarket);
                                HelperGeneral.log("Main activity resume set has enter market flag : " + cbx.edumarketConfig.hasEnterMarket.ToString());
                                HelperGeneral.log("Main activity resume set eula agree : " + cbx.eulaMarketAgree.ToString());
                                config_base.edumarketConfig.hasEnterMarket = cbx.edumarketConfig.hasEnterMarket;
                                config_base.eulaMarketAgree = cbx.eulaMarketAgree;
                            }
                        }
                        
                    }
                }
                // Back on the main screen no player content is open, so the opened id is cleared
                // and the fetcher is reset with "-" and -1, the same values restartApp uses.
                config_base.openedPlayerID = "";
                
                if (resFetcherIsBound)
                {
                    resFetcherBinder.GetResourceFetcherService().changeSystemParameter("-",-1);
                }
                // The player key is blanked on each resume after setup.
                HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_APPS = "";
            }
            

        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Needed with SingleTop: without this assignment, OnResume would keep reading the
            // extras of the intent that first created the activity.
            Intent = intent;
            HelperGeneral.log("Main activity New intent arrived");
        }

        /// <summary>
        /// Runs on the UI thread after prepareConfig, because the WebView must be configured there.
        /// Both builds enable JavaScript and file access. SYSTEM_FOR_DRATALIN builds also set a
        /// random user agent and custom Chrome and view clients. Any exception shows a dialog that
        /// kills the process, and startSystem is never queued.
        /// </summary>
        private void prepareUIInit()
        {
            
            try
            {
                HelperGeneral.log("After prepare config");
                if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                {
                    WebView wv = FindViewById<WebView>(Resource.Id.engine_view);
                    wv.Settings.JavaScriptEnabled = true;
                    wv.Settings.AllowFileAccess = true;
                    wv.Settings.AllowFileAccessFromFileURLs = true;
                    wv.Settings.AllowUniversalAccessFromFileURLs = true;
                    wv.Settings.AllowContentAccess = true;
                    wv.Settings.SetSupportZoom(false);
                    wv.LongClickable = true;
                    try
                    {
                        wv.LongClick += Wv_LongClick;
                    }
                    catch (InvalidCastException e)
                    {
                        HelperGeneral.log("CAST click exception : " + e.StackTrace);
                        // The cast failure is rethrown as a plain exception, which the outer catch
                        // turns into the fatal init dialog.
                        throw new System.Exception(e.Message);
                    }



                    // Kept in a static so other code can compare incoming requests against the
                    // same agent string. config_base must exist already, which prepareConfig
                    // guarantees.
                    HelperWebPattern.JALRATRA_SECURITY_USER_AGENT = config_base.genRandomID();
                    wv.Settings.UserAgentString = HelperWebPattern.JALRATRA_SECURITY_USER_AGENT;
                    
                    wv.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
                    wv.SetWebChromeClient(new WebkitChromeClient(wv, this, config_base, bossDB));
                    wv.SetWebViewClient(new WebkitViewClient(this));
                }
                else
                {
                    WebView wv = FindViewById<WebView>(Resource.Id.engine_view);
                    wv.Settings.JavaScriptEnabled = true;
                    wv.Settings.AllowFileAccess = true;
                    wv.Settings.AllowFileAccessFromFileURLs = true;
                    wv.Settings.AllowUniversalAccessFromFileURLs = true;
                    wv.Settings.AllowContentAccess = true;
                    wv.Settings.SetSupportZoom(false);
                    wv.LongClickable = true;
                    try
                    {
                        wv.LongClick += Wv_LongClick;
                    }
                    catch (InvalidCastException e)
                    {
                        HelperGeneral.log("CAST click exception : " + e.StackTrace);
                        throw new System.Exception(e.Message);
                    }
                }
                
                ThreadPool.QueueUserWorkItem(o => {
                    startSystem();
                });

            }
            catch (System.Exception e)
            {
                HelperGeneral.log("error prepare start UI init : " + e.Message + " ::: " + e.StackTrace);
                hideInitDialogOnly();
                var builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_ERROR_TITLE));
                builder.SetMessage(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_INIT_APP_FAILED));
                builder.SetIcon(Resource.Drawable.alert);
                builder.SetCancelable(false);
                builder.SetPositiveButton("Ok", (object sender, DialogClickEventArgs ee) =>
                {
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                });
                builder.Create().Show();
            }
        }

        private void Wv_LongClick(object sender, View.LongClickEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs on a pool thread. A missing OBB file or an SDK below ANDROID_MINIMUM_SDK ends in a
        /// dialog whose Ok button kills the process. Otherwise prepareConfig runs on this thread
        /// and then prepareUIInit is posted to the UI thread.
        /// </summary>
        private void preStartSystem()
        {
            bool isPassed = true;
            Java.IO.File obbFile = HelperAndroid.getObbFileObject(this);
            HelperGeneral.log("OBB location : "+obbFile.AbsolutePath);
            if (!obbFile.Exists())
            {
                isPassed = false;
                RunOnUiThread(() => {
                    hideInitDialogOnly();
                    var builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetTitle(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_ERROR_TITLE));
                    builder.SetMessage(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_SYSTEM_REQ_NOT_COMPLETE));
                    builder.SetIcon(Resource.Drawable.alert);
                    builder.SetCancelable(false);
                    builder.SetPositiveButton("Ok", (object sender, DialogClickEventArgs e) =>
                    {
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    });
                    builder.Create().Show();
                });

            }
            HelperAndroid.logAndroid("main activity created B");
            if (isPassed)
            {
                if (HelperAndroid.androidVersion < HelperPlatform.ANDROID_MINIMUM_SDK)
                {
                    RunOnUiThread(() => {
                        hideInitDialogOnly();
                        var builder = new Android.App.AlertDialog.Builder(this);
                        builder.SetTitle(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_ERROR_TITLE));
                        builder.SetMessage(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_MIN_ANDROID_NOT_SATISFIED));
                        builder.SetIcon(Resource.Drawable.alert);
                        builder.SetCancelable(false);
                        builder.SetPositiveButton("Ok", (object sender, DialogClickEventArgs e) =>
                        {
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        });
                        builder.Create().Show();
                    });

                    return;
                }

                // prepareConfig must finish before prepareUIInit, because the WebView setup reads
                // config_base for the user agent and passes it to WebkitChromeClient. Exceptions
                // from here are not caught in this method.
                prepareConfig();
                RunOnUiThread(() => {
                    prepareUIInit();
                });
            }

        }

        /// <summary>
        /// Runs in five stages: DB, folders and langpack, servers, services and migration, then
        /// loading the page. Each stage runs only if the previous one did not fail. In Dratalin
        /// builds the failing stage shows as A to E in the error text.
        /// </summary>
        private void startSystem()
        {
            bool failed = false;
            try
            {
                HelperGeneral.log("preparing DB config system from non main thread");
                // Creates bossDB. Every later stage assumes it exists, which is why a failure here
                // skips them all.
                prepareDBConfig();
                HelperGeneral.log("After prepare DB config");
                failed = false;
            }
            catch (System.Exception e)
            {
                
                HelperGeneral.log("error prepare start system S11 : " + e.Message + " ::: " + e.StackTrace);
                failed = true;
                if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                {
                    RunOnUiThread(() => {
                        showErrorStartSystem(" - A");
                    });
                }
            }

            if (failed == false)
            {
                try
                {
                    // Mkdir creates only the last path segment, so the external files directory
                    // must already exist.
                    Java.IO.File my_edu_content = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null), HelperAndroid.DEPLOY_ADDITIONAL_CONTENT_PATH);
                    if (!my_edu_content.Exists())
                    {
                        my_edu_content.Mkdir();
                    }

                    //======== MID file

                    prepareMidNonMacAdaptation();

                    //======== OGG clean up
                    removeOldCache();

                    //======== load langpack data

                    string data_lang_pack = "";
                    // The pack file is chosen by config_base.langUsed from the loaded config, not
                    // by initLang. changeLanguage keeps the two in line.
                    using (Stream fileread = Android.App.Application.Context.Assets.Open("langpack/"+ HelperLangpack.getLangFilename(config_base.langUsed)))
                    {
                        byte[] langBytes = HelperStreamByte.convertStreamToByte(fileread);
                        data_lang_pack = Encoding.UTF8.GetString(langBytes);
                    }

                    // langPack must be loaded before stage four, because the downloader connection
                    // and VoucherPurchaseConnector read it.
                    langPack = HelperLangpack.getLangPack(HelperLangpack.GetLanguageDataStructure(data_lang_pack), true, true, false, false, true, true);

                    failed = false;
                }
                catch (System.Exception e)
                {
                    
                    HelperGeneral.log("error prepare start system S2 : " + e.Message + " ::: " + e.StackTrace);
                    failed = true;
                    if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                    {
                        RunOnUiThread(() => {
                            showErrorStartSystem(" - B");
                        });
                    }
                }
            }

            if (failed == false)
            {
                try
                {
                    // A failure in this stage, including the Mkdirs check below, is reported as "
                    // - C" in SYSTEM_FOR_DRATALIN builds.
                    HelperAndroid.createDirInAppData(HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES, this);
                    

                    internalCacheFolder = new Java.IO.File(this.FilesDir, HelperAndroid.ACTIVITY_INTERNAL_CACHE_FOLDER);
                    if (!internalCacheFolder.Exists())
                    {
                        if (!internalCacheFolder.Mkdirs())
                        {
                            throw new System.Exception("Internal Structure system can not be created !");
                        }
                    }

                    /*********************************/
                    /** Web Application Start Config */
                    /*******************************/

                    //=== start websock interface

                    if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                    {
                        // The WebSocket server starts before the HTTP server, so the page never
                        // loads before a socket route exists.
                        wsock = new WSController(HelperWebSocket.WEBSOCK_SERVER_PORT);
                        wsock.OnIncomingMessage += webSocketMessageEvent;
                        wsock.startServer();
                    }

                    //=== start server module
                    if (HelperHTTP.HTTP_SERVER_USE_PURE_SOCKET)
                    {
                        // ThreadPool limits are process-wide. They also cap the pool used by this
                        // class's own QueueUserWorkItem calls, not only the socket server's
                        // clients.
                        ThreadPool.SetMaxThreads(HelperHTTP.MAX_THREAD_CLIENT, HelperHTTP.MAX_THREAD_CLIENT);
                        ThreadPool.SetMinThreads(HelperHTTP.MIN_THREAD_CLIENT, HelperHTTP.MIN_THREAD_CLIENT);
                        // The static mainActivity is assigned before construction so the server
                        // can reach this activity as soon as it runs.
                        HTTPServer.mainActivity = this;
                        ws = new HTTPServer(HelperHTTP.HTTP_SERVER_PORT);
                        ws.Run();
                    }
                    else
                    {
                        wsc = new HTTPServerC(HelperHTTP.MIN_THREAD_CLIENT, HelperHTTP.HTTP_SERVER_PORT, this);
                    }
                    
                    HelperGeneral.log("web server ready listening at port : " + HelperHTTP.HTTP_SERVER_PORT.ToString() + " -- > using model "+ (HelperHTTP.HTTP_SERVER_USE_PURE_SOCKET ? "Socket" : "HTTPListener"));
                    HelperAndroid.logAndroid("web server ready listening at port : " + HelperHTTP.HTTP_SERVER_PORT.ToString() + " -- > using model " + (HelperHTTP.HTTP_SERVER_USE_PURE_SOCKET ? "Socket" : "HTTPListener"));


                    failed = false;
                }
                catch (System.Exception e)
                {
                    
                    HelperGeneral.log("error prepare start system S3 : " + e.Message + " ::: " + e.StackTrace);
                    failed = true;
                    if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                    {
                        RunOnUiThread(() => {
                            showErrorStartSystem(" - C");
                        });
                    }

                }
            }


            if (failed == false)
            {
                try
                {
                    if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                    {
                        // Created first because VoucherPurchaseConnector below receives it, and
                        // the version-3 migration calls into it.
                        googleInAppManager = new EduMarketAndroidBillingHandlerV2(this);

                        /****************************/
                        /** Download Control Service */
                        /**************************/

                        downloaderServiceIntent = new Intent(this, typeof(EduMarketDownloader));
                        // The receiver is registered before binding so progress broadcasts sent
                        // right after the service connects are not lost.
                        downloaderReceiver = new EduMarketDownloaderReceiver();
                        var thefilter = new IntentFilter(EduMarketDownloader.DOWNLOAD_SERVICE_SEND_DATA);
                        thefilter.Priority = (int)IntentFilterPriority.HighPriority;
                        //===hooking up intent filter
                        RegisterReceiver(downloaderReceiver, thefilter);

                        //===binding service and activity
                        downloaderServiceConnection = new EduMarketDownloaderConnection(this);

                        // AutoCreate creates the service if needed, and OnServiceConnected later
                        // fills downloaderBinder. StartService also keeps it started beyond this
                        // binding, so unbinding in OnDestroy alone does not stop it.
                        BindService(downloaderServiceIntent, downloaderServiceConnection, Bind.AutoCreate);

                        // The resource-fetch service below follows the same register, bind, start
                        // order.
                        StartService(downloaderServiceIntent);
                        
                        /***********************************/
                        /** Resource File Fetching Service */
                        /*********************************/
                        resFetcherServiceIntent = new Intent(this, typeof(EduMarketResourceFetcher));
                        resFetcherReceiver = new EduMarketResourceFetcherReceiver();
                        var resFetchFilter = new IntentFilter(EduMarketResourceFetcher.RESOURCE_FETCHER_SERVICE_SEND_DATA);
                        resFetchFilter.Priority = (int)IntentFilterPriority.HighPriority;
                        //===hooking up intent filter
                        RegisterReceiver(resFetcherReceiver, resFetchFilter);
                       
                        //===binding service and activity
                        resFetcherServiceConnection = new EduMarketResourceFetcherConnection(this);

                        BindService(resFetcherServiceIntent, resFetcherServiceConnection, Bind.AutoCreate);

                        StartService(resFetcherServiceIntent);

                        // Receives config, database, langPack, language and billing handler as
                        // they are at this moment. A later langPack replaced by updateLanguagePack
                        // is not passed to it here.
                        voucherManager = new VoucherPurchaseConnector(this.config_base, this.bossDB, this.langPack,this.initLang,this.googleInAppManager,this);

                        //====== TRANSITION FOR VERSION 3
                        if (HelperDB.DB_CURRENT_VERSION >= 3)
                        {
                            // The migration runs only when DB_CURRENT_VERSION is at least 3, the
                            // preference marker is not 1, and the initial DB version is 3 or
                            // lower. The marker is written only after every pending purchase is
                            // saved, so a failed run is retried at the next start.
                            ISharedPreferences pref = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
                            if (pref.GetInt(HelperDB.DB_MARKER_MIGRATED_TO_VERSION_3, 0) != 1)
                            {
                                //============ IS NOT MARKED AS MIGRATED
                                if (this.bossDB.getInitialDBVersion() <= 3)
                                {
                                    //===== INITIAL DB IS 3 OR LOWER SO MIGRATION WAS NEEDED
                                    try
                                    {
                                        //======= GOOGLE
                                        JArray googleFiles = JArray.Parse(HelperAndroid.getGooglePendingPurchaseJSONForCurrentUser(this, this.config_base.accountEdu));
                                        // Each array entry is one stored pending Google purchase
                                        // for the current account. An empty array still writes the
                                        // marker and removes the old files.
                                        if (googleFiles.Count > 0)
                                        {
                                            
                                            // androidInAppVoucherMap gets the points of each Google product from the store's voucher list
                                            EduMarketAndroidBillingHandlerV2.helperGetAllProductJSON(this, googleInAppManager);
                                            // Indonesian locale formatting groups thousands with
                                            // dots, so a currencyNominal of 50000 becomes the
                                            // label "Voucher 50.000".
                                            var thousandSeparator = NumberFormat.GetNumberInstance(new Java.Util.Locale("id", "ID"));
                                            for (int i = 0; i < googleFiles.Count; i++)
                                            {
                                                JObject baseData = JObject.Parse(googleFiles[i].ToString());
                                                JObject purchaseContentData = JObject.Parse(HelperHTTP.decodeHTTPRequest(baseData["purchaseDataJSON"].Value<string>()));

                                                // Fallback id when the purchase JSON has no usable
                                                // orderId: "TEST-ORDER-ID-" followed by a new GUID.
                                                string randomizedOrderIDForTransitionIO = System.Guid.NewGuid().ToString();
                                                string customOrderID = "TEST-ORDER-ID-" + randomizedOrderIDForTransitionIO;
                                                try
                                                {
                                                    customOrderID = purchaseContentData["orderId"].Value<string>();
                                                } catch (System.Exception)
                                                {
                                                    customOrderID = "TEST-ORDER-ID-" + randomizedOrderIDForTransitionIO;
                                                }
                                                

                                                //TRANSITION OLD PENDING GOOGLE FILE BASED PURCHASE TO NEW PENDING DB BASED PURCHASE

                                                string oldStatus = HelperHTTP.decodeHTTPRequest(baseData["status"].Value<string>());//=== using deobfuscation for backward compatilbity to new version server
                                                string purchaseStateCode = "";
                                                // Old status BUY_ONLY maps to needing a consume
                                                // before sync, and BUY_AND_CONSUMED maps to needing
                                                // only a sync. Any other status leaves the state
                                                // code empty.
                                                if (oldStatus == EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY.ToString())
                                                {
                                                    purchaseStateCode = VoucherPurchaseConnector.STATUS_UNCONFIRMED_NEED_CONSUME_BEFORE_SYNC;
                                                }
                                                else if (oldStatus == EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_AND_CONSUMED.ToString())
                                                {
                                                    purchaseStateCode = VoucherPurchaseConnector.STATUS_UNCONFIRMED_NEED_SYNC;
                                                }

                                                // A false return, a productId not found in
                                                // androidInAppVoucherMap, or a missing field all end
                                                // in the catch below. Then the marker is not written
                                                // and the old files are not removed.
                                                if (!bossDB.voucherSavePendingTransaction(this.voucherManager.getAccountBoundVoucherPendingData(),
                                                    customOrderID,
                                                    "Voucher "+ thousandSeparator.Format(long.Parse(baseData["currencyNominal"].Value<string>())),
                                                    HelperAndroid.androidInAppVoucherMap[purchaseContentData["productId"].Value<string>()],
                                                    HelperGeneral.getFormattedDateTimeForFileSave(baseData["orderTime"].Value<DateTime>()),
                                                    baseData["realPrice"].Value<string>(),
                                                    VoucherPurchaseConnector.PAYMENT_GOOGLE_PLAY, 
                                                    HelperHTTP.decodeHTTPRequest(baseData["purchaseDataJSON"].Value<string>()),
                                                    purchaseStateCode, 
                                                    HelperHTTP.decodeHTTPRequest(baseData["purchaseToken"].Value<string>()),
                                                    HelperHTTP.decodeHTTPRequest(baseData["purchaseSignature"].Value<string>())))
                                                {
                                                    throw new System.Exception("Save existing google file based pending failed for : " + baseData.ToString());
                                                }


                                            }
                                        }
                                       
                                        
                                        ISharedPreferencesEditor pref_setter = pref.Edit();
                                        pref_setter.PutInt(HelperDB.DB_MARKER_MIGRATED_TO_VERSION_3, 1);
                                        // The marker is committed before the old files are
                                        // removed, so the migration is not repeated even if file
                                        // removal fails.
                                        pref_setter.Commit();

                                        //=================
                                        //==== MIGRATIONS SUCCESSFULLY COMPLETED REMOVE ALL NEEDED PENDING FILES WILL BE CLEANED BY THIS METHOD
                                        //=============

                                        HelperAndroid.removeGooglePurchaseUnconfirmedFile(this);
                                    }
                                    catch (System.Exception e)
                                    {

                                        HelperGeneral.log("google pending transition error : " + e.Message);
                                        // Rethrown so the outer catch reports stage " - D" and
                                        // finishSetting stays false.
                                        throw new System.Exception("Internal Structure system can not be created !");
                                    }
                                }
                                
                            }
                        }
                    }

                    HelperAndroid.logAndroid("main activity startSystem after DB 3 adaptation");
                    
                    // The only place finishSetting becomes true, after the services are bound and
                    // any migration has completed.
                    finishSetting = true;
                    failed = false;
                }
                catch (System.Exception e)
                {
                    
                    HelperGeneral.log("error prepare start system S4 : " + e.Message + " ::: " + e.StackTrace);
                    failed = true;
                    if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                    {
                        RunOnUiThread(() => {
                            showErrorStartSystem(" - D");
                        });
                    }
                }
            }


            if (failed == false)
            {
                //==== if all setup complete continue to prepare
                try
                {

                    // Uses the engine URL built in OnCreate or by updateLanguagePack.
                    string targetURL = HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS;
                    HelperGeneral.log("debug webkit prepared");
                    HelperAndroid.logAndroid("debug webkit prepared");

                    if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                    {
                        HelperGeneral.log("dratalin system load : " + targetURL);
                        RunOnUiThread(() => {
                            refWebview.LoadUrl(targetURL);
                        });
                       
                    }
                    else
                    {
                        //=== READ CACHE REGISTRATION DATA ============

                        HelperGeneral.log("Non dratalin check mid : " + this.config_base.midEdu);
                        string regUser = "";
                        string regVoucher = "";
                        string regActivation = "";
                        // In non-SYSTEM_FOR_DRATALIN builds that use virtual MIDs, accountAttrId
                        // was set to FAKE_ACCOUNT_DEPLOYMENT during stage two, so the cache is
                        // looked up under that fixed account.
                        HelperAndroid.getRegistrationDataNonDratalinForAccount(this, this.config_base.edumarketConfig.accountAttrId, out regUser, out regVoucher, out regActivation);
                        HelperGeneral.log("Non dratalin check reg data  : un=" + regUser + " ,voucher=" + (string.IsNullOrEmpty(regVoucher) ? "" : "***") + ",activation=" + (string.IsNullOrEmpty(regActivation) ? "" : "***"));

                        //===== end of cache reg data reading

                        if (regUser != "" && regVoucher != "" && regActivation != "" && HelperAndroid.validateRegistrationData(HelperAndroid.HelperCrypto.getMIDForRegistrationSystem(false, HelperAndroid.HelperCrypto.hashSHA1(this.config_base.midEdu), HelperGeneral.SYSTEM_DEVICE_ANDROID_PLAYER_REGISTRATION), regUser, regVoucher, regActivation))
                        {
                            // Validation runs only when all three cached values are non-empty,
                            // thanks to short-circuit &&. The check uses a MID derived from the
                            // SHA-1 of midEdu with flag false, the same derivation
                            // verifyActivationData uses.
                            isSystemRegistered = true;
                        }
                        //===== auto allow if user cache was setup
                        if (isSystemRegistered)
                        {
                            RunOnUiThread(() => {
                                showExternalContent();
                            });
                        }
                        else
                        {
                            RunOnUiThread(() => {
                                showRegForm();
                            });
                        }

                    }

                    failed = false;
                }
                catch (System.Exception e)
                {
                    HelperGeneral.log("error prepare start system S5 : " + e.Message + " ::: " + e.StackTrace);
                    failed = true;
                    if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                    {
                        RunOnUiThread(() => {
                            showErrorStartSystem(" - E");
                        });
                    }
                }
            }
        }

        /// <summary>
        /// tag is appended to the failure text, so stage C shows the localized message followed by
        /// " - C". Ok kills the process, because a half-started system is not kept.
        /// </summary>
        private void showErrorStartSystem(string tag="")
        {
            hideInitDialogOnly();
            var builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_ERROR_TITLE));
            builder.SetMessage(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_INIT_APP_FAILED) + tag);
            builder.SetIcon(Resource.Drawable.alert);
            builder.SetCancelable(false);
            builder.SetPositiveButton("Ok", (object sender, DialogClickEventArgs ee) =>
            {
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            });
            builder.Create().Show();
        }

        

        public void killMeDeliberately()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        

        

        /// <summary>
        /// prepareBaseConfig may load values from the saved file, but the token and its start time
        /// are cleared afterwards. A fresh token comes only from the SEND_DYNAMIC_ID bus message.
        /// </summary>
        private void prepareConfig()
        {
            config_base = new ConfigBase();
            config_base.devEdu = HelperAndroid.getDeviceUID(this);
            prepareBaseConfig();
            HelperGeneral.log("After prepare BASE config");

            config_base.tokenAccount = "";
            config_base.tokenStartLive = 0;
        }

        /// <summary>
        /// Only with virtual MIDs. In Dratalin builds this needs a logged-in account. Other builds
        /// always use the fixed deployment account. A stored MID is reused. Otherwise a new one is
        /// made, saved and flagged as a compatibility login.
        /// </summary>
        private void prepareMidNonMacAdaptation()
        {
            if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
            {
                if (HelperGeneral.SYSTEM_FOR_DRATALIN)
                {
                    //=== NMID handling
                    if (this.config_base.edumarketConfig.accountAttrId.Trim() != "" && this.config_base.accountEdu.Trim() != "")
                    {
                        //=== try to load MID from CREDENTIAL
                        string midAccountCredential = HelperAndroid.getMIDForAccount(this, this.config_base.edumarketConfig.accountAttrId);
                        HelperGeneral.log("MID virtual for init : "+ midAccountCredential);
                        // Empty means no MID is stored for this account yet. A new one is made
                        // from the account id, saved, and the account is flagged so
                        // execAccountRecheck's compatibility check returns true for it.
                        if (midAccountCredential == "")
                        {
                            //=== GENERATE NEW MID for user
                            this.config_base.midEduFromAccount(this.config_base.edumarketConfig.accountAttrId,HelperGeneral.SYSTEM_DEVICE2_ANDROID_PLAYER);
                            HelperAndroid.saveMIDToCredential(this, this.config_base.edumarketConfig.accountAttrId, this.config_base.midEdu);
                            HelperGeneral.log("Create compatiblity mid for user : " + this.config_base.edumarketConfig.accountAttrId);
                            // The same flag is removed again by execAccountRecheck when the server
                            // no longer reports the account as ok.
                            operateCompatibilityLoginApp(this.config_base.edumarketConfig.accountAttrId, true);
                        }
                        else
                        {
                            //=== Change MID with Generated
                            this.config_base.midEduFromGeneratedAccount(midAccountCredential);
                        }
                    }
                    else
                    {
                        //=== server not attached still uses real mid
                    }
                } else
                {
                    //=== FOR NON DRATALIN A EDUPLAYER
                    //=== brute force USER because currently nonattached
                    this.config_base.edumarketConfig.accountAttrId = HelperGeneral.FAKE_ACCOUNT_DEPLOYMENT;
                    //=== try to load MID from CREDENTIAL
                    string midAccountCredential = HelperAndroid.getMIDForAccount(this, this.config_base.edumarketConfig.accountAttrId);
                    HelperGeneral.log("non dratalin MID virtual for init : " + midAccountCredential);
                    if (midAccountCredential == "")
                    {
                        //=== GENERATE NEW MID for user
                        this.config_base.midEduFromAccountForNonDratalin(this.config_base.edumarketConfig.accountAttrId);
                        HelperAndroid.saveMIDToCredential(this, this.config_base.edumarketConfig.accountAttrId, this.config_base.midEdu);
                        HelperGeneral.log("non dratalin Create compatiblity mid for user : " + this.config_base.edumarketConfig.accountAttrId);
                        operateCompatibilityLoginApp(this.config_base.edumarketConfig.accountAttrId, true);
                    }
                    else
                    {
                        //=== Change MID with Generated
                        this.config_base.midEduFromGeneratedAccount(midAccountCredential);
                    }
                }
                
            }
        }

        /// <summary>
        /// Same lookup-or-create logic as the SYSTEM_FOR_DRATALIN branch of
        /// prepareMidNonMacAdaptation, for any non-empty account. Unlike that branch, it does not
        /// set the compatibility-login flag.
        /// </summary>
        public void createNewMIDForUser(string account)
        {
            if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
            {
                if (account != "")
                {
                HelperAndroid.logAndroid("Create new mid process - 1");
                //=== NMID handling
                
                    //=== try to load MID from CREDENTIAL
                    string midAccountCredential = HelperAndroid.getMIDForAccount(this, account);
                    HelperAndroid.logAndroid("Create new mid process - 2 :" + midAccountCredential);
                    if (midAccountCredential == "")
                    {
                        //=== GENERATE NEW MID for user
                        this.config_base.midEduFromAccount(account, HelperGeneral.SYSTEM_DEVICE2_ANDROID_PLAYER);
                        HelperAndroid.logAndroid("Create new mid process - 3");
                        HelperAndroid.saveMIDToCredential(this, account, this.config_base.midEdu);
                        HelperAndroid.logAndroid("Create new mid process - 4");
                    }
                    else
                    {
                        //=== Change MID with Generated
                        HelperAndroid.logAndroid("Create new mid process - 5");
                        this.config_base.midEduFromGeneratedAccount(midAccountCredential);
                        HelperAndroid.logAndroid("Create new mid process - 6");
                    }
                
            }
            }
        }

        /// <summary>
        /// Effective only with virtual MIDs and while both account ids are non-blank.
        /// execAccountRecheck therefore calls it before resetting the market config.
        /// </summary>
        public void removeMIDDataForCurrentAccount()
        {
            if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
            {
                
                //=== NMID handling
                if (this.config_base.edumarketConfig.accountAttrId.Trim() != "" && this.config_base.accountEdu.Trim() != "")
                {
                    this.config_base.midEduFromGeneratedAccount("");//== remove current MID with blank, so it fallback to original MID
                    
                }
                
            }
        }

        /// <summary>
        /// Deletes the top-level files in the temp action folder whose names do not start with
        /// CACHE_PREFIX_VERSION_CURRENT. Subfolders are left alone. Files are collected first and
        /// deleted in a second pass, and a file that cannot be deleted is skipped.
        /// </summary>
        private void removeOldCache()
        {
            /*
             OGG CACHE DETAILS
             */

            Java.IO.File[] filePack = HelperAndroid.getActionDirInTemp(this).ListFiles();
            List<Java.IO.File> fileData = new List<Java.IO.File>();
            if (filePack != null)
            {
                foreach (Java.IO.File fileItem in filePack)
                {
                    if (fileItem.IsFile && !fileItem.Name.StartsWith(HelperGeneral.CACHE_PREFIX_VERSION_CURRENT))
                    {
                        fileData.Add(fileItem);
                    }
                }

                foreach (Java.IO.File fileItem in fileData)
                {
                    if (fileItem.IsFile)
                    {
                        try
                        {
                            if (fileItem.Exists())
                            {
                                fileItem.Delete();
                            }
                        }
                        catch (System.Exception)
                        {
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Finished downloads sit in folders named &lt;id&gt; plus EM_DOWNLOAD_POSTFIX_NEW_CONTENT
        /// next to the content folders. For each one not belonging to the running job, an existing
        /// &lt;id&gt; folder is deleted and the staged folder is renamed onto it. If &lt;id&gt;
        /// does not exist, the staged folder stays as it is.
        /// </summary>
        private void adjustEduMarketContent(string currentJobProcessed)
        {
            Java.IO.File[] contentDirs = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null), HelperAndroid.DEPLOY_ADDITIONAL_CONTENT_PATH).ListFiles();
            List<Java.IO.File> finishedDownloadDirs = new List<Java.IO.File>();
            if (contentDirs != null)
            {
                foreach (Java.IO.File contentDir in contentDirs)
                {
                    if (contentDir.IsDirectory && contentDir.AbsolutePath.EndsWith(HelperEduStore.EM_DOWNLOAD_POSTFIX_NEW_CONTENT))
                    {
                        //=== prevent current job process to be completed
                        if (!(currentJobProcessed.Trim() != "" && contentDir.AbsolutePath.IndexOf(currentJobProcessed) >= 0))
                        {
                            HelperAndroid.logAndroid("Adjust edu content : " + currentJobProcessed+ " ==> " +contentDir.AbsolutePath);
                            finishedDownloadDirs.Add(contentDir);
                        }
                    }
                }

                foreach (Java.IO.File contentDir in finishedDownloadDirs)
                {
                    if (contentDir.IsDirectory && contentDir.AbsolutePath.EndsWith(HelperEduStore.EM_DOWNLOAD_POSTFIX_NEW_CONTENT))
                    {
                        string fullvisited = contentDir.Name;
                        // Strips the postfix from the folder name, so "<id><postfix>" gives target
                        // "<id>".
                        string subvisited = fullvisited.Substring(0, fullvisited.Length - HelperEduStore.EM_DOWNLOAD_POSTFIX_NEW_CONTENT.Length);
                        Java.IO.File itemtarget = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null), HelperAndroid.DEPLOY_ADDITIONAL_CONTENT_PATH + "/" + subvisited);
                        try
                        {
                            if (itemtarget.Exists())
                            {
                               // The rename happens only when the old folder was fully deleted, so
                               // partly deleted content is never overwritten.
                               if( HelperAndroid.deleteFolderRecursive(itemtarget, false))
                                {
                                    contentDir.RenameTo(itemtarget);
                                }              
                            }
                        }
                        catch (System.Exception)
                        {
                            
                        }



                    }
                }
            }
        }

        

        /// <summary>
        /// The MID is derived from the MAC first. The config file name is the SHA-512 of
        /// APPLICATION_CONFIG_FILENAME_BASE inside MyDocuments. A missing file leads to a new
        /// system id and a saved default config. An existing file is decrypted, parsed as XML and
        /// validated, and any failure there propagates out of preStartSystem.
        /// </summary>
        private void prepareBaseConfig()
        {
            string mac = HelperAndroid.getMacAddrees(this);
            config_base.midEduFromMac(mac, HelperGeneral.SYSTEM_DEVICE_ANDROID_PLAYER);
            HelperGeneral.log("data mac fetch : " + config_base.midEdu);

            string rootStructure = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            config_base.configFile = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CONFIG_FILENAME_BASE);
            Stream fread = null;
            bool no_failed = true;
            try
            {
                Java.IO.File filez = new Java.IO.File(rootStructure, config_base.configFile);
                if (!filez.Exists())
                {
                    throw new Java.IO.FileNotFoundException("File config not exists");
                }
                // Opened here and closed in the finally block below, even if decryption or
                // validation throws.
                fread = new System.IO.FileStream(filez.AbsolutePath, FileMode.Open);

            }
            catch (Java.IO.FileNotFoundException)
            {
                no_failed = false;

                //generate default XML

                config_base.genNewSystemID();

                //==== WHEN OPENING EXTERNAL FOLDER STABILITY IS ABSOLUTE NEED THIS FALLBACK BASED OPERATION
                HelperAndroid.savePrivateConfigFile(this, config_base.getXMLConfigByte(), config_base.configFile);
            }
            if (no_failed)
            {
                HelperGeneral.log("Opening config file : " + config_base.configFile);
                try
                {
                    // The decryption key is the SHA-1 of CRYPT_INTERNAL_SYSTEM_PWD_BASE, passed
                    // with false as the first argument.
                    MemoryStream decryptedConfig = HelperAndroid.HelperCrypto.cryptSystemData(false, fread, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    XElement xdoc = XElement.Load(decryptedConfig);
                    decryptedConfig.Close();
                    if (!config_base.validateConfigFile(xdoc))
                    {
                        throw new System.Exception("config file validation failed");
                    }

                }
                finally
                {
                    fread.Close();
                }
                HelperGeneral.log("Opening config file SUCCESS");
            }
        }

        private void prepareDBConfig()
        {
            // The database file name is the reversed SHA-512 of getDBFilenamebase. It is stored in
            // config_base.dbName and placed in MyDocuments beside the config file.
            string dbNameRev = HelperGeneral.Reverse(HelperAndroid.HelperCrypto.hashSHA512(config_base.getDBFilenamebase()));

            config_base.dbName = dbNameRev;
            string dbPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), dbNameRev);
            bossDB = new DBManager(this, dbPath, config_base,false);
        }

        public Java.IO.File getInternalCacheDir()
        {
            return internalCacheFolder;
        }

        public VoucherPurchaseConnector getVoucherPurchaseHandler()
        {
            return voucherManager;
        }

        public DBManager getBossDB()
        {
            return bossDB;
        }

        /// <summary>
        /// The web UI is shown through the pool and the UI thread, while the downloader state is
        /// replayed on the calling thread. Each list entry must split into five parts (id, db id,
        /// title, status, info) and other part counts are skipped. A non-numeric status throws to
        /// the caller.
        /// </summary>
        public void hideInitDialog(bool needShowMessage = false, bool msgIsInfo=true, string msgCaption = "", bool reloadEngine=false)
        {
            ThreadPool.QueueUserWorkItem(o => {
                showSystemUI(needShowMessage, msgIsInfo,msgCaption, reloadEngine);
            });
            if (downloaderIsBound)
            {
                this.downloaderBinder.GetDownloaderService().notifyMainActivityIsAlive();
                foreach( string itemList in this.downloaderBinder.GetDownloaderService().getAllDownloadList())
                {
                   
                    HelperAndroid.logAndroid("main activity connected get download list item : " + itemList);
                    string[] divItem = itemList.Split(EduMarketDownloader.DOWNLOAD_MSG_BROADCAST_SEPARATOR_ARRAY, StringSplitOptions.RemoveEmptyEntries);
                    if (divItem.Length == 5)
                    {
                        setDownloadProgress(divItem[0], divItem[1], divItem[2], Convert.ToInt32(divItem[3]), divItem[4]);
                    }
                }
            }
            if (resFetcherIsBound)
            {
                resFetcherBinder.GetResourceFetcherService().notifyMainActivityIsAlive(false);
            }
            

            // The pending notification is delivered once and then both forms are cleared. The
            // javascript: form is delayed 2500 ms while the WebSocket form is sent at once.
            if(jsMidtransExternal.Trim() != "")
            {
                HelperGeneral.log("calling midtrans JS notification : "+jsMidtransExternal);
                if(HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                {                    
                    sendWebSocketMessage(jsMidtransExternalWebSock);
                } else
                {
                    propagateJSCall(jsMidtransExternal,2500);
                }
                
                jsMidtransExternal = "";
                jsMidtransExternalWebSock = "";
            }
        }

        /// <summary>
        /// Binds every view field from the layout, hides the WebView and the registration form, and
        /// shows the splash. The button's Click handler is attached here, so the method runs each
        /// time the loading screen is rebuilt.
        /// </summary>
        public void createLoadingDialog(string caption, bool addCancelButton=false, string cancelButtonText="", IDialogInterfaceOnClickListener refClickListener = null)
        {
            refWebview = FindViewById<WebView>(Resource.Id.engine_view);
            refWebview.Visibility = ViewStates.Invisible;
            splasher = FindViewById<ImageView>(Resource.Id.splash);
            splasher.Visibility = ViewStates.Visible;

            refRegForm = FindViewById<LinearLayout>(Resource.Id.registration_form);
            refRegForm.Visibility = ViewStates.Invisible;
            refInitdlg = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            refInitdlg.Visibility = ViewStates.Invisible;
            refActButton = FindViewById<Button>(Resource.Id.regsubmitbutton);
            refActButton.Click += actClicked;
            refEditName = FindViewById<EditText>(Resource.Id.reginput_name);
            refEditActivation = FindViewById<EditText>(Resource.Id.reginput_activation_code);
            refEditVoucher = FindViewById<EditText>(Resource.Id.reginput_voucher_code);
            refEditVerification = FindViewById<EditText>(Resource.Id.reginput_verification_code);
            HelperGeneral.log("create loading dialog OK");
        }

        /// <summary>
        /// Used only in non-SYSTEM_FOR_DRATALIN builds. All four fields must be non-blank and the
        /// trimmed name must have at least 8 characters, so "ABCDEFG" (7) gets the warning. Inputs
        /// are then disabled and the values are upper-cased and verified on a pool thread.
        /// </summary>
        void actClicked(object sender, EventArgs e)
        {
            HelperGeneral.log("activation clicked mode");

            if (!HelperGeneral.SYSTEM_FOR_DRATALIN)
            {
                //======= dratalin not need activation
                if (refEditVoucher.Text.Trim() != "" && refEditActivation.Text.Trim() != "" && refEditName.Text.Trim() != "" && refEditVerification.Text.Trim() != "")
                {
                    if (refEditName.Text.Trim().Length < 8)
                    {
                        var builder2 = new Android.App.AlertDialog.Builder(this)
                            .SetTitle("Peringatan")
                            .SetMessage("Jumlah karakter nama pengguna minimal 8 karakter !")
                            .SetIcon(Resource.Drawable.info)
                            .SetCancelable(false)
                            .SetPositiveButton("Ok", (object btnsender, DialogClickEventArgs be) =>
                            {
                                return;
                            });
                        builder2.Create().Show();
                        return;
                    }

                    refInitdlg.Visibility = ViewStates.Visible;
                    refActButton.Visibility = ViewStates.Invisible;
                    refEditName.Enabled = false;
                    refEditActivation.Enabled = false;
                    refEditVoucher.Enabled = false;
                    refEditVerification.Enabled = false;
                    ThreadPool.QueueUserWorkItem(o => {
                        verifyActivationData(refEditName.Text.Trim().ToUpper(), refEditVoucher.Text.Trim().ToUpper(), refEditActivation.Text.Trim().ToUpper());
                    });
                }
                else
                {
                    var builder = new Android.App.AlertDialog.Builder(this)
                        .SetTitle("Peringatan")
                        .SetMessage("Semua data untuk proses aktivasi harus diisi !")
                        .SetIcon(Resource.Drawable.info)
                        .SetCancelable(false)
                        .SetPositiveButton("Ok", (object btnsender, DialogClickEventArgs be) =>
                        {
                            return;
                        });
                    builder.Create().Show();
                }
            }
        }

        /// <summary>
        /// Touches views, so it must run on the UI thread. Every caller here either is on that
        /// thread or posts it there.
        /// </summary>
        void hideInitDialogOnly()
        {
            refInitdlg.Visibility = ViewStates.Invisible;
            refActButton.Visibility = ViewStates.Visible;
            refEditName.Enabled = true;
            refEditActivation.Enabled = true;
            refEditVoucher.Enabled = true;
            refEditVerification.Enabled = true;
        }

        void showFailedRegDialog()
        {
            var builder2 = new Android.App.AlertDialog.Builder(this)
                .SetTitle("Peringatan")
                .SetMessage("Data aktivasi tidak valid. Cek kembali data anda !")
                .SetIcon(Resource.Drawable.info)
                .SetCancelable(false)
                .SetPositiveButton("Ok", (object btnsender, DialogClickEventArgs be) =>
                {
                    return;
                });
            builder2.Create().Show();
        }

        /// <summary>
        /// The three-second sleep runs on the pool thread, so the progress bar stays visible
        /// meanwhile. On success the data is cached under accountAttrId, which is what startSystem
        /// reads at the next launch to skip this form.
        /// </summary>
        void verifyActivationData(string username, string voucher, string activation)
        {
            System.Threading.Thread.Sleep(3000);
            if (HelperAndroid.validateRegistrationData(HelperAndroid.HelperCrypto.getMIDForRegistrationSystem(false, HelperAndroid.HelperCrypto.hashSHA1(this.config_base.midEdu), HelperGeneral.SYSTEM_DEVICE_ANDROID_PLAYER_REGISTRATION),username,voucher,activation))
            {
                //=== CACHE REGISTRATION FOR NON DRATALIN
                HelperAndroid.saveRegistrationDataNonDratalinForAccount(this, this.config_base.edumarketConfig.accountAttrId, username, voucher, activation);
                //=== OPEN CONTENT
                RunOnUiThread(() => {
                    hideInitDialogOnly();
                });

                RunOnUiThread(() => {
                    showExternalContent();
                });
            } else
            {
                RunOnUiThread(() => {
                    hideInitDialogOnly();
                });
                
                RunOnUiThread(() => {
                    showFailedRegDialog();
                });
            }
        }


        void showRegForm()
        {
            if (!HelperGeneral.SYSTEM_FOR_DRATALIN)
            {
                //========== not dratalin just show form
                HelperGeneral.log("Showing the reg form");
                RunOnUiThread(() => {
                    hideInitDialogOnly();
                });

                RunOnUiThread(() => {
                    // Flag true gives the MID form shown to the user as the verification code.
                    // Validation uses the same SHA-1 input with flag false.
                    string mid_local = HelperAndroid.HelperCrypto.getMIDForRegistrationSystem(true, HelperAndroid.HelperCrypto.hashSHA1(this.config_base.midEdu), HelperGeneral.SYSTEM_DEVICE_ANDROID_PLAYER_REGISTRATION);
                    HelperGeneral.log("Showing the reg form with mid : "+mid_local);
                    refEditVerification.Text = mid_local;
                    refWebview.Visibility = ViewStates.Gone;
                    splasher.Visibility = ViewStates.Gone;
                    refRegForm.Visibility = ViewStates.Visible;
                    refRegForm.BringToFront();
                });
            }
        }

        /// <summary>
        /// Only in non-SYSTEM_FOR_DRATALIN builds. It swaps the splash and form for the WebView and
        /// loads NON_DRATALIN_URL instead of the engine URL.
        /// </summary>
        void showExternalContent()
        {
            if (!HelperGeneral.SYSTEM_FOR_DRATALIN)
            {
                HelperGeneral.log("Showing the external content");
                //=== not dratalin show core content
                RunOnUiThread(() => {
                    hideInitDialogOnly();
                });

                RunOnUiThread(() => {
                    splasher.Visibility = ViewStates.Gone;
                    refRegForm.Visibility = ViewStates.Gone;
                    refWebview.Visibility = ViewStates.Visible;
                    refWebview.LoadUrl(HelperGeneral.NON_DRATALIN_URL);
                    HelperGeneral.log("Showing the external URL : "+HelperGeneral.NON_DRATALIN_URL);
                    refWebview.BringToFront();
                });
            }
        }

        /// <summary>
        /// Reached through hideInitDialog on a pool thread, so every view change is posted to the
        /// UI thread. With needShowMessage, msgIsInfo picks the title and icon, and reloadEngine
        /// makes Ok reload the engine URL.
        /// </summary>
        void showSystemUI(bool needShowMessage = false, bool msgIsInfo=true, string msgCaption = "", bool reloadEngine = false)
        {
            //== dratalin sysem show main web content
            HelperGeneral.log("init dialog hide executed");

            RunOnUiThread(() => {
                hideInitDialogOnly();
            });

            RunOnUiThread(() => {
                refWebview.Visibility = ViewStates.Visible;
                splasher.Visibility = ViewStates.Gone;
                refRegForm.Visibility = ViewStates.Gone;
                refWebview.BringToFront();
            });

            if (needShowMessage)
            {
                RunOnUiThread(() => {
                    var builder2 = new Android.App.AlertDialog.Builder(this);
                    if (msgIsInfo)
                    {
                        builder2.SetTitle("Sistem Info");
                    }
                    else
                    {
                        builder2.SetTitle("Sistem Error");
                    }
                    builder2.SetMessage(msgCaption);
                    if (msgIsInfo)
                    {
                        builder2.SetIcon(Resource.Drawable.info);
                    }
                    else
                    {
                        builder2.SetIcon(Resource.Drawable.alert);
                    }
                    builder2.SetCancelable(false);
                    builder2.SetPositiveButton("Ok", (object sender, DialogClickEventArgs e) =>
                    {
                        if (reloadEngine)
                        {
                            refWebview.LoadUrl(HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS);
                        }
                        return;
                    });
                    builder2.Create().Show();
                });
            }
        }

        /// <summary>
        /// Neither getter checks the bound flags, so callers must run after the matching
        /// OnServiceConnected, or they get a null reference.
        /// </summary>
        public EduMarketDownloader getDownloaderThread()
        {
            return downloaderBinder.GetDownloaderService();
        }

        public and_eduplayer.marketops.EduMarketResourceFetcher getResourceFetcherThread()
        {
            return resFetcherBinder.GetResourceFetcherService();
        }

      

        public ConfigBase getConfigData()
        {
            return this.config_base;
        }

        /// <summary>
        /// Opens the store screen; as for the player, config and DB state go as XML extras, and
        /// the special order (EULA, connect) is read by MarketActivity.OnResume.
        /// </summary>
        public void gotoMarketView(string specialCmd = "")
        {
            Intent marketIntent = new Intent(this, typeof(MarketActivity));
            // ReorderToFront brings an existing market activity forward instead of stacking a new
            // one. The XML extras give that instance the current config.
            marketIntent.SetFlags(ActivityFlags.ReorderToFront);
            marketIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE, config_base.getXMLDevInterop());
            marketIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET, config_base.edumarketConfig.getXMLDevInterop());
            marketIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_DB, bossDB.getXMLDevInterop());
            marketIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_ORIGIN, HelperAndroid.ACTIVITY_ORIGIN_MAIN);
            if (specialCmd != "")
            {
                marketIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_SPECIAL, specialCmd);
            }
            StartActivity(marketIntent);
        }

        public void gotoPlayerView(string specialCmd = "", Dictionary<string,string> dataExtra=null)
        {
            HelperGeneral.log("goto player started");
            // Reset to 0 before launch. The player later reports the real page through
            // PAGE_INDEX_OPENED_CONTENT.
            this.currentOpenedPageIndex = 0;//==== when start from beginning
            Intent playerIntent = new Intent(this, typeof(PlayerActivity));
            // After a language change the player is started fresh instead of being brought to the
            // front, so it rebuilds with the new language. resetPlayer is consumed here.
            if (this.resetPlayer)
            {
                playerIntent.SetFlags(ActivityFlags.ClearTop);
                playerIntent.SetFlags(ActivityFlags.NewTask);
                this.resetPlayer = false;
            } else
            {
                playerIntent.SetFlags(ActivityFlags.ReorderToFront);
            }

            //*****preparing config****
            playerIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE, config_base.getXMLDevInterop());
            playerIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET, config_base.edumarketConfig.getXMLDevInterop());
            playerIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_DB, bossDB.getXMLDevInterop());
            playerIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_ORIGIN, HelperAndroid.ACTIVITY_ORIGIN_MAIN);

            //***** preparing action request ****
            if (specialCmd != "")
            {
                playerIntent.PutExtra(HelperAndroid.ACTIVITY_PARAM_SPECIAL, specialCmd);
            }

            if (dataExtra != null)
            {
                // Extra pairs are added after the standard ones, so a key that matches a standard
                // extra replaces its value.
                foreach (var kvp in dataExtra)
                {
                    playerIntent.PutExtra(kvp.Key, kvp.Value);
                }
            }


            StartActivity(playerIntent);

            // The fetcher is told, with true, that the main screen has handed over to the player.
            // OnResume reverses this with false when returning.
            if (resFetcherIsBound)
            {
                resFetcherBinder.GetResourceFetcherService().notifyMainActivityIsAlive(true);
            }
            HelperGeneral.log("goto player completed");

        }

        /// <summary>
        /// Each known status is turned into a javascript: call and a WebSocket message. For
        /// example, status PROCESS with id "abc", title "Book" and info "42" gives
        /// javascript:FN('abc','Book',42,'') and FN=&gt;abc,Book,42, where FN is
        /// JS_SCRIPT_SET_MARKET_PROGRESS_DATA. Progress values are 0 in queue, -1 canceled or
        /// failed, 100 completed and -2 for an app update.
        /// </summary>
        public void setDownloadProgress(string contentID, string dbID, string contentTitle, int status, string info)
        {
            string response= "";
            string responseWebsocket = "";
            string responsePlayer = "";
            string responsePlayerWebsocket = "";
            // Id and title are quoted for the javascript: form only. info is inserted unquoted as
            // a number, and the WebSocket form uses the raw values.
            string jsContentID = toJSStringLiteral(contentID);
            string jsContentTitle = toJSStringLiteral(contentTitle);
            if (status == EduMarketDownloader.DOWNLOAD_JOB_PROCESS)
            {
                response = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "(" + jsContentID + "," + jsContentTitle + "," + info + ",'')";
                responseWebsocket = HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "=>" + contentID + "," + contentTitle + "," + info;
            }
            else if (status == EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE)
            {
                response = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "(" + jsContentID + "," + jsContentTitle + ",0,'"+HelperLangpack.getLangPhrase(langPack, "market.download_mgr.entry_queue")+"')";
                responseWebsocket = HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "=>" + contentID + "," + contentTitle + ",0," + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.entry_queue");
            }
            else if (status == EduMarketDownloader.DOWNLOAD_JOB_CANCELED)
            {
                response = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "(" + jsContentID + "," + jsContentTitle + ",-1,'" + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_canceled") + "')";
                responseWebsocket = HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "=>" + contentID + "," + contentTitle + ",-1," + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_canceled");
            }
            else if (status == EduMarketDownloader.DOWNLOAD_JOB_FAILED)
            {
                response = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "(" + jsContentID + "," + jsContentTitle + ",-1,'" + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_failed") + "')";
                responseWebsocket = HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "=>" + contentID + "," + contentTitle + ",-1," + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_failed");
            }
            else if (status == EduMarketDownloader.DOWNLOAD_JOB_COMPLETED)
            {
                response = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "(" + jsContentID + "," + jsContentTitle + ",100,'" + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_completed") + "')";
                responseWebsocket = HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "=>" + contentID + "," + contentTitle + ",100," + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_completed");
            }
            else if (status == EduMarketDownloader.DOWNLOAD_JOB_FAILED_APPS_NEED_UPDATE)
            {
                response = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "(" + jsContentID + "," + jsContentTitle + ",-2,'" + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_need_update_apps") + "')";
                responseWebsocket = HelperCommProtocol.JS_SCRIPT_SET_MARKET_PROGRESS_DATA + "=>" + contentID + "," + contentTitle + ",-2," + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_need_update_apps");
            }


            HelperGeneral.log("Set download progress on sistem download : " + response);
            if(HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
            {
                sendWebSocketMessage(responseWebsocket);
            } else
            {
                propagateJSCall(response);
            }
            

            //===== prepare player update

            string transformCID = contentID;//== because sample converted to contentID + additional postfix
            // A sample's id is the content id plus DEPLOY_SAMPLE_PAGE_ID_POSTFIX, so
            // "abc<postfix>" becomes "abc" and matches the content detail page for "abc".
            if (transformCID.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
            {
                transformCID = transformCID.Substring(0, transformCID.Length - HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length);
            }

            // The detail page is updated only for the package currently shown. App-update failures
            // have no detail mapping here, so they leave responsePlayer empty and send nothing.
            if (transformCID == this.config_base.edumarketConfig.currentCDetailPackage)
            {
                if (status == EduMarketDownloader.DOWNLOAD_JOB_PROCESS)
                {
                    responsePlayer = "javascript:" + HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS + "(" + info + ",'')";
                    responsePlayerWebsocket = HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS + "=>" + info+",-";
                }
                else if (status == EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE)
                {
                    responsePlayer = "javascript:" + HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS + "(0,'')";
                    responsePlayerWebsocket = HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS + "=>0,-";
                }
                else if (status == EduMarketDownloader.DOWNLOAD_JOB_CANCELED)
                {
                    responsePlayer = "javascript:" + HelperCommProtocol.JS_SCRIPT_CDETAIL_ERROR + "(-1,'" + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_canceled") + "')";
                    responsePlayerWebsocket = HelperCommProtocol.JS_SCRIPT_CDETAIL_ERROR + "=>-1," + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_canceled");
                    //====== NO NEED SPECIAL CONTENT_DETAIL_LOCATION BECAUSE THE SCREEN WILL REFRESH LOADING FROM SCRATCH BECAUSE THE STATE DISAPPEARED
                }
                else if (status == EduMarketDownloader.DOWNLOAD_JOB_FAILED)
                {
                    responsePlayer = "javascript:" + HelperCommProtocol.JS_SCRIPT_CDETAIL_ERROR + "(-1,'" + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_failed") + "')";
                    responsePlayerWebsocket = HelperCommProtocol.JS_SCRIPT_CDETAIL_ERROR + "=>-1," + HelperLangpack.getLangPhrase(langPack, "market.download_mgr.queue_failed");
                }
                else if (status == EduMarketDownloader.DOWNLOAD_JOB_COMPLETED)
                {
                    responsePlayer = "javascript:" + HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS + "(100,'')";
                    responsePlayerWebsocket = HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS + "=>100,-";
                }

                if (responsePlayer != "")
                {
                    if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                    {
                        sendWebSocketMessage(responsePlayerWebsocket);
                    } else
                    {
                        propagateJSCall(responsePlayer);
                    }
                    
                    // Completion also fires the CCOMPLETE call after the final 100 progress
                    // update.
                    if (status == EduMarketDownloader.DOWNLOAD_JOB_COMPLETED)
                    {
                        string response2 = "javascript:" + HelperCommProtocol.JS_SCRIPT_CCOMPLETE + "(100,'')";
                        if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
                        {
                            sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_CCOMPLETE + "=>100,-");
                        } else
                        {
                            propagateJSCall(response2);
                        }
                    }
                }
            }
        }

        internal static string toJSStringLiteral(string value)
        {
            //=== quoted JS string; '%' written as escape because javascript: URLs are percent-decoded
            return JsonConvert.ToString(value ?? "", '\'').Replace("%", "\\u0025");
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ImageView sp = FindViewById<ImageView>(Resource.Id.splash);
            // Only the splash image is swapped, and only while the splash is still visible. Once
            // the WebView is shown, rotation changes nothing here.
            if (sp.Visibility == ViewStates.Visible)
            {
                if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                    sp.SetImageResource(Resource.Drawable.banner_tv);
                }
                else if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
                {
                    sp.SetImageResource(Resource.Drawable.banner_mobile);
                }
            }
        }

        public Dictionary<string, string> getPureLangPack()
        {
            return langPack;
        }

        /// <summary>
        /// Looks the key up in the current langPack, so the result follows the last
        /// updateLanguagePack.
        /// </summary>
        public string translateLang(string keyData)
        {
            return HelperLangpack.getLangPhrase(this.langPack, keyData);
        }

        /// <summary>
        /// Rebuilds the loading screen, then reloads the engine URL. reloadEngineSystem calls it on
        /// the UI thread.
        /// </summary>
        private void fullReloadEngineWithLoading()
        {
            createLoadingDialog(HelperLangpack.getSpecialLang(this.initLang, HelperLangpack.LANGSPEC_INIT_APP));
            refWebview.LoadUrl(HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS);
        }

        public void setJSMidtransExternal(string dataJS, string webSockVersion)
        {
            jsMidtransExternal = dataJS;
            jsMidtransExternalWebSock = webSockVersion;
        }

        public void reloadEngineSystem()
        {
            RunOnUiThread(() => {
                fullReloadEngineWithLoading();
            });
        }

        /// <summary>
        /// Unlike propagateJSCall, the delay sleeps the calling thread itself, so it should not be
        /// called from the UI thread with a non-zero delay.
        /// </summary>
        public void callJSOnThisWebView(string js, int delayms=0)
        {
            if (delayms > 0)
            {
                System.Threading.Thread.Sleep(delayms);
            }
            HelperGeneral.log("TRUE calling midtrans JS notification : " + js);
            RunOnUiThread(() => {
                refWebview.LoadUrl(js);
            });
        }

        public void changeLanguage(string targetLanguage)
        {
            // Unknown codes are ignored. The preference keeps the code as given, while langUsed
            // and the reload use its upper-case form.
            if (HelperLangpack.MAP_LANGUAGE.ContainsKey(targetLanguage.ToUpper()))
            {
                //=== save to SharedPreferences
                
                ISharedPreferences prefs = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
                ISharedPreferencesEditor editor = prefs.Edit();

                editor.PutString(HelperLangpack.LANGUAGE_CODE_ID, targetLanguage);
                editor.Commit();

                //=== update all required lang 

                // the pack is read by config_base.langUsed (here and at the next start), so it follows the choice
                config_base.langUsed = targetLanguage.ToUpper();
                // Saved so the next start loads the same pack from config_base.langUsed.
                HelperAndroid.savePrivateConfigFile(this, config_base.getXMLConfigByte(), config_base.configFile);

                // Makes the next gotoPlayerView start a fresh player task.
                this.resetPlayer = true;

                updateLanguagePack(targetLanguage.ToUpper());
            }
        }
        
        /// <summary>
        /// Rebuilds the engine URL with the same GUID and the new code, then reloads the pack from
        /// config_base.langUsed. The page itself is not reloaded here.
        /// </summary>
        private void updateLanguagePack(string targetLanguage)
        {
            this.initLang = targetLanguage;
            
            //======== setup engine locator ====
            if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS = HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS_BASE + "lang=" + this.initLang + HelperWebPattern.WEBSERVER_PLAYER_PARAM + ENGINE_WEBSERVER_RANDOM_ROOT + "&device=android#/";
            }
            else
            {
                HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS = HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS_BASE_LOCAL + "lang=" + this.initLang + HelperWebPattern.WEBSERVER_PLAYER_PARAM + ENGINE_WEBSERVER_RANDOM_ROOT + "&device=android#/";
            }

            HelperWebPattern.PATTERN_COMBINED_ENGINE_SECURITY = ENGINE_WEBSERVER_RANDOM_ROOT;

            //======== reload language pack

            string data_system_lang_pack = "";
            using (Stream fileread = Android.App.Application.Context.Assets.Open("langpack/" + HelperLangpack.getLangFilename(config_base.langUsed)))
            {
                byte[] langBytes = HelperStreamByte.convertStreamToByte(fileread);
                data_system_lang_pack = Encoding.UTF8.GetString(langBytes);
            }

            langPack = HelperLangpack.getLangPack(HelperLangpack.GetLanguageDataStructure(data_system_lang_pack), true, true,false,false,true,true);

            //======= reset notification status bar
            if (this.finishSetting && downloaderIsBound)
            {
                // Only after setup and while bound. The downloader's notification texts are
                // replaced with the new language's phrases.
                this.downloaderBinder.GetDownloaderService().setNotificationLanguage(HelperLangpack.getLangPhrase(langPack, "system.notification.dl_success_title"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_success_info"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_success_desc"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_title"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_info"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_tdesc"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_tdesc_need_update"));
            }
        }

        /// <summary>
        /// Schedules this app's launch intent 100 ms ahead with the RTC alarm, stops the HTTP
        /// server, cancels downloads, resets the fetcher, then finishes. Service errors are ignored
        /// so the relaunch is still scheduled.
        /// </summary>
        private void restartApp()
        {
            Intent mStartActivity = PackageManager.GetLaunchIntentForPackage(PackageName);
            mStartActivity.AddFlags(ActivityFlags.ClearTop);
            PendingIntent mPendingIntent = PendingIntent.GetActivity(this, 0, mStartActivity, PendingIntentFlags.UpdateCurrent);

            if(HelperHTTP.HTTP_SERVER_USE_PURE_SOCKET)
            {
                ws.stop();
                ws = null;
            } else
            {
                wsc.Stop();
                wsc = null;
            }

            try
            {
                downloaderBinder.GetDownloaderService().cancelAllDownload(false);
            } catch (System.Exception)
            {

            }
            try
            {
                resFetcherBinder.GetResourceFetcherService().changeSystemParameter("-", -1);
            } catch (System.Exception)
            {

            }
            AlarmManager mgr = (AlarmManager)GetSystemService(Context.AlarmService);
            mgr.Set(AlarmType.Rtc, JavaSystem.CurrentTimeMillis() + 100, mPendingIntent);
            this.Finish();
        }

        public object getStorageAPILocker()
        {
            return storageLocker;
        }

        public float getWebviewScale()
        {
            var saveData = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private).GetFloat(HelperAndroid.PLAYER_SCALE_STATUS, HelperAndroid.PLAYER_SCALE_DEFAULT);
            // The stored scale is rounded to two decimals through text, so a stored 1.256 is
            // logged as 1.26.
            float real = Convert.ToSingle((saveData).ToString("0.00"));
            HelperGeneral.log("data get scale current : " + real.ToString());
            return HelperAndroid.PLAYER_SCALE_DEFAULT;
        }

        /// <summary>
        /// Re-sends the language texts, config XML and DB XML to the bound services, so they see
        /// changes made after they connected. It does nothing before finishSetting.
        /// </summary>
        public void reupdateBinderData()
        {
            if (this.finishSetting)
            {
                if (this.downloaderIsBound)
                {
                    this.downloaderBinder.GetDownloaderService().setNotificationLanguage(HelperLangpack.getLangPhrase(langPack, "system.notification.dl_success_title"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_success_info"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_success_desc"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_title"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_info"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_tdesc"), HelperLangpack.getLangPhrase(langPack, "system.notification.dl_error_tdesc_need_update"));
                    this.downloaderBinder.GetDownloaderService().setConfigDataInterop(this.config_base.getXMLDevInterop(), this.config_base.edumarketConfig.getXMLDevInterop());
                    this.downloaderBinder.GetDownloaderService().setBossDBInterop(this.bossDB.getXMLDevInterop());
                }
                if (this.resFetcherIsBound)
                {
                    this.resFetcherBinder.GetResourceFetcherService().setConfigDataInterop(this.config_base.getXMLDevInterop(), this.config_base.edumarketConfig.getXMLDevInterop());
                }
            }
        }

        protected async override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            HelperGeneral.log("MAIN Activity result event");
            // The Bluetooth and GPS enable requests both lead to the same
            // bleHardwareActivationEvent, whatever the result code.
            if (requestCode == HelperBlue.REQUEST_ENABLE_BT_ANDROID)
            {
                HelperAndroid.androidAssistant.bleHardwareActivationEvent();
            }
            else if (requestCode == HelperBlue.REQUEST_ENABLE_GPS_ANDROID)
            {
                HelperAndroid.androidAssistant.bleHardwareActivationEvent();
            }
            else if (requestCode == HelperAndroid.REQUEST_SAVE_IMAGE_TO_STORAGE)
            {
                //=== IMPORTNAT IMAGE SAVING WHICH OBBEY ANDROID 11 SAVING RULES
                if (resultCode == Android.App.Result.Ok)
                {
                    // The pending bytes are written only for an Ok result with a returned URI.
                    // They are cleared only after a successful write, so a failed write leaves
                    // them pending.
                    if (this.imageDataForSaving != null)
                    {
                        Android.Net.Uri fileUriTarget = null;
                        if (data != null)
                        {
                            fileUriTarget = data.Data;
                            try
                            {
                                // The content URI is opened in "w" mode and written through its
                                // file descriptor, which is how a document chosen by the user gets
                                // written.
                                Android.OS.ParcelFileDescriptor pfd = this.ContentResolver.OpenFileDescriptor(fileUriTarget, "w");
                                FileOutputStream fileOutputStream = new FileOutputStream(pfd.FileDescriptor);

                                await fileOutputStream.WriteAsync(this.imageDataForSaving);

                                fileOutputStream.Close();

                                pfd.Close();
                                this.imageDataForSaving = null;
                            } catch (System.Exception e)
                            {
                                HelperGeneral.log("test activity result save image error : " + e.Message);
                            }
                        }
                    }

                }
            } 
        }

        public string getLocalServerTargetIP()
        {
            return this.localServerTargetIP;
        }

        public string getCurrentLanguage()
        {
            return this.initLang;
        }

        public EduMarketAndroidBillingHandlerV2 getGoogleInAppManager()
        {
            return this.googleInAppManager;
        }

        /// <summary>
        /// Calls LoadUrl directly, so it must be called on the UI thread. The message text comes
        /// from the current langPack.
        /// </summary>
        public void notifyGooglePurchaseStartDratalinValidation()
        {
            string response = "javascript:" + HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_VALIDATE_DRATALIN_START + "('" + HelperLangpack.getLangPhrase(langPack, "market.topup.validate_dratalin_start") + "')";
            this.refWebview.LoadUrl(response);
        }

        /// <summary>
        /// Ignored while activityON is false. BUY_ONLY and BUY_AND_CONSUMED both show the pending
        /// state, and any unknown status shows failure.
        /// </summary>
        public void notifyGooglePurchaseAction(int statusPurchase)
        {
            if (activityON)
            {
                string response = "";
                if (statusPurchase == EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_FAILED)
                {
                    response = "javascript:" + HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_FAILED + "()";
                }
                else if (statusPurchase == EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_CANCELED)
                {
                    response = "javascript:" + HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_CANCEL + "()";
                }
                else if (statusPurchase == EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_COMPLETED_ALL)
                {
                    response = "javascript:" + HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_SUCCESS + "()";
                }
                else if (statusPurchase == EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY)
                {
                    response = "javascript:" + HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_PENDING + "()";
                }
                else if (statusPurchase == EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_AND_CONSUMED)
                {
                    response = "javascript:" + HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_PENDING + "()";
                }
                else
                {
                    response = "javascript:" + HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_FAILED + "()";
                }

                this.refWebview.LoadUrl(response);
            }
        }

        public bool alreadyUnderstoodRestoreProcess(string account)
        {
            // Key is the SHA-1 of the section name joined with the account. Only the stored value
            // "1" means true, and missing or other values mean false.
            string data = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private).GetString(HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.BASE_CONFIG_SECTION_UNDERSTAND_RESTORATION + account), "");
            if (data.Trim() == "")
            {
                return false;
            }
            else if (data == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool alreadyLoggedInWithCompatibilityApp(string account)
        {
            // The default "0" makes an unknown account count as not logged in. Only "1", written
            // by operateCompatibilityLoginApp, counts.
            string data = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private).GetString(HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.BASE_CONFIG_SECTION_COMPATIBILITY_LOGIN + account), "0");
            if (data.Trim() == "")
            {
                return false;
            }
            else if (data == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void operateCompatibilityLoginApp(string account, bool add)
        {
            try
            {
                var prefs = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
                var editor = prefs.Edit();
                // add writes "1" under the hashed key, and removal deletes the key so the check
                // returns false. Preference errors are swallowed.
                if (add)
                {
                    editor.PutString(HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.BASE_CONFIG_SECTION_COMPATIBILITY_LOGIN + account), "1");
                } else
                {
                    editor.Remove(HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.BASE_CONFIG_SECTION_COMPATIBILITY_LOGIN + account));
                }
                editor.Commit();
            } catch(System.Exception)
            {

            }
        }

        public void notifyUnderstandRestoreProcess(string account)
        {
            try
            {
                var prefs = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
                var editor = prefs.Edit();
                // Writes "1" under the hashed key that alreadyUnderstoodRestoreProcess reads.
                editor.PutString(HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.BASE_CONFIG_SECTION_UNDERSTAND_RESTORATION + account), "1");                
                editor.Commit();
            } catch(System.Exception)
            {

            }
        }

        private void patchLocalServerVariable(string localTargetIP)
        {
            //=============== local server non dratalin

            HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME = "http://" + localTargetIP;
            HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_ = "http://" + localTargetIP;
            HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API = "http://" + localTargetIP + "/api";
            HelperGeneral.log("set local server IP :" + localTargetIP);
            ///----- non https structure
            HelperWebEduPattern.FENDAZA_MARKET_DOWNLOAD_ITEM = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/webstore_http_download/";
            HelperWebEduPattern.FENDAZA_MARKET_DOWNLOAD_WIDGET_RESOURCE = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/comp_http_download/";
            HelperWebEduPattern.FENDAZA_MARKET_PROTOCOL_V1_LOGIN = HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME + "/auth/login/";
            HelperWebEduPattern.FENDAZA_MARKET_UPLOAD_CONFIRMATION_PREFIX = HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME + "/cloader/webstore_upload/";
            HelperWebEduPattern.FENDAZA_MARKET_UPLOAD_MANAGE_AREA = HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME + "/etalase/upload";
            HelperWebEduPattern.FENDAZA_MARKET_ETALASE_LOGGED_IN = HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME + "/etalase";
            HelperWebEduPattern.FENDAZA_MARKET_CONTENT_DETAIL = HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME + "/main/content_detail/";
            HelperWebEduPattern.FENDAZA_MARKET_CONTENT_DETAIL_REDIRECTED = HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME + "/main/c_detail/";


            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_PRIMARY_CATEGORY_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/primary_category";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SECONDARY_CATEGORY_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/second_category";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_HOME_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/home";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_TYPE_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/getbytype";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SEARCH_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/search";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_BY_CATEGORY_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/getbycategory";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CONTENT_DETAIL_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/getbyid";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_PURCHASE_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/buy";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_COMMENT_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/comment";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_SUBMIT_COMMENT_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/comment/submit";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_OWNED_CONTENT = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/content";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_REGISTER_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/register";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_FORGOT_PWD_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/forgot";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_ACTIVATION_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/activate";
            ///---- channel listing on the new platform is using fixed channel naming
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CHANNEL_GET_DATA_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/chanel/";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CHANNEL_GET_BOOK_ON_CHANNEL_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/chanel/book";
            //============ voucher system API
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_VOUCHER_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_voucher";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_BANK_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_bank";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_BUY_VOUCHER_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/buy_voucher";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_CONFIRM_PAYMENT_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/confirm";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_REMOVE_TRANSACTION_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/del_transaction";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_ALL_TRANSACTION_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_transaction";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_GET_TRANSACTION_HISTORY_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_history";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_INPUT_VOUCHER_DIRECTLY_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/isi";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_GOOGLE_CHECK_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/check_topup/google";
            HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_APPLE_CHECK_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/check_topup/apple";
            HelperWebEduPattern.DRATALIN_VOUCHER_INIT_PAYMENT_GATEWAY_MIDTRANS = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/init";
            HelperWebEduPattern.DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/confirm";
            HelperWebEduPattern.DRATALIN_VOUCHER_SYNC_BULK = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/sync";
            HelperWebEduPattern.DRATALIN_VOUCHER_GET_LOCAL_PRODUCT = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/voucher";
            //============ restoration system API
            HelperWebEduPattern.RESTORATION_GET_LIST_PATTERN_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/getbyuserinactive";
            HelperWebEduPattern.RESTORATION_EXECUTE_RESTORE_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/restore";
            HelperWebEduPattern.RESTORATION_CHANGE_DEVICE_NAME_ADAPTER = HelperWebEduPattern.FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/changedevicename";
        }

        public void setLocalServerTargetIP(string localTargetIP)
        {
            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                // Only in non-secure mode and for a non-blank address. The endpoints are patched
                // first, and the field changes only if saving to preferences succeeds.
                if (localTargetIP.Trim() != "")
                {
                    
                    //========= update current target IP and save it to local config file

                    patchLocalServerVariable(localTargetIP);

                    try
                    {
                        ISharedPreferences prefs = GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private);
                        ISharedPreferencesEditor editor = prefs.Edit();
                        editor.PutString(HelperGeneral.BASE_CONFIG_SECTION_LOCAL_SERVER_IP_ADDRESS, localTargetIP);
                        editor.Commit();
                        this.localServerTargetIP = localTargetIP;
                    } catch (System.Exception)
                    {

                    }
                }
            }
        }

        public void notifyPlayeraboutEditingNotes(bool inEditing)
        {

            // The bool is sent as the text "true" or "false", matching the string comparisons used
            // elsewhere for bus data.
            HelperAndroid.sendMessageBus(this, HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER, new object[] { HelperCommProtocol.MESSAGE_BUS_DATA_NOTIFY_EDITING_USER_NOTES, (inEditing?"true":"false") });
        }

        protected class EduMarketDownloaderReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                HelperGeneral.log("download service order recv");
                // Only progress broadcasts are handled. The payload must split into exactly five
                // parts. The receiver is registered from this activity in stage four, so context
                // is expected to be it.
                string order = intent.GetStringExtra(EduMarketDownloader.DOWNLOAD_MSG_BROADCAST_TYPE);
                HelperGeneral.log("download service order recv type : " + order);
                if (order == EduMarketDownloader.DOWNLOAD_MSG_BROADCAST_TYPE_SEND_PROGRESS)
                {
                    string data = intent.GetStringExtra(EduMarketDownloader.DOWNLOAD_MSG_BROADCAST_DATA);
                    HelperGeneral.log("download service order recv data : " + data);
                    HelperAndroid.logAndroid("download service order recv data : " + data);
                    string[] div = data.Split(EduMarketDownloader.DOWNLOAD_MSG_BROADCAST_SEPARATOR_ARRAY, StringSplitOptions.RemoveEmptyEntries);
                    if (div.Length == 5)
                    {
                        (context as MainActivity).setDownloadProgress(div[0], div[1],div[2], Convert.ToInt32(div[3]),div[4]);
                    }
                }
            }
        }

        protected class EduMarketDownloaderConnection : Java.Lang.Object, IServiceConnection
        {
            MainActivity activity;

            public EduMarketDownloaderConnection(MainActivity activity)
            {
                this.activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                HelperAndroid.logAndroid("downloader service connected A" );
                // Any binder of another type is ignored and the bound flag stays false.
                if (service is EduMarketDownloaderBinder)
                {
                    HelperAndroid.logAndroid("downloader service connected B");
                    var binder = (EduMarketDownloaderBinder)service;
                    activity.downloaderBinder = binder;
                    activity.downloaderIsBound = true;
                    HelperAndroid.logAndroid("downloader service connected C");
                    // Runs after stage two, so langPack, config_base and bossDB are all set. The
                    // service first gets language texts, config XML and DB XML.
                    activity.downloaderBinder.GetDownloaderService().setNotificationLanguage(HelperLangpack.getLangPhrase(activity.langPack, "system.notification.dl_success_title"), HelperLangpack.getLangPhrase(activity.langPack, "system.notification.dl_success_info"), HelperLangpack.getLangPhrase(activity.langPack, "system.notification.dl_success_desc"), HelperLangpack.getLangPhrase(activity.langPack, "system.notification.dl_error_title"), HelperLangpack.getLangPhrase(activity.langPack, "system.notification.dl_error_info"), HelperLangpack.getLangPhrase(activity.langPack, "system.notification.dl_error_tdesc"), HelperLangpack.getLangPhrase(activity.langPack, "system.notification.dl_error_tdesc_need_update"));
                    activity.downloaderBinder.GetDownloaderService().setConfigDataInterop(activity.config_base.getXMLDevInterop(), activity.config_base.edumarketConfig.getXMLDevInterop());
                    activity.downloaderBinder.GetDownloaderService().setBossDBInterop(activity.bossDB.getXMLDevInterop());
                    string currentJobContentID = activity.downloaderBinder.GetDownloaderService().getCurrentJobContentID();
                    // Staged downloads are moved into place, excluding the job the service is
                    // running now.
                    activity.adjustEduMarketContent(currentJobContentID);
                    HelperAndroid.logAndroid("downloader service connected D : "+currentJobContentID);
                    // Marks the main screen active last, after the service has its data.
                    binder.GetDownloaderService().notifyMainActivityIsActive(true);
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                HelperAndroid.logAndroid("downloader service Disconnected");
                // Only the flag is cleared. The old binder stays in the field, so
                // getDownloaderThread would still return the stale service.
                activity.downloaderIsBound = false;
            }
        }

        protected class webviewLongTapProtector : Java.Lang.Object, View.IOnLongClickListener
        {
            public bool OnLongClick(View v)
            {
                // Returning true marks the long press as handled, so the view does no default
                // long-press action.
                return true;
            }
        }

        protected class EduMarketResourceFetcherReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                HelperGeneral.log("res fetcher service order recv");
                string order = intent.GetStringExtra(EduMarketResourceFetcher.RESOURCE_FETCHER_MSG_BROADCAST_TYPE);
                HelperGeneral.log("res fetcher service order recv type : " + order);
                if (order == EduMarketResourceFetcher.RESOURCE_FETCHER_MSG_BROADCAST_TYPE_SEND_BUS_DATA_FOR_PLAYER)
                {
                    string data = intent.GetStringExtra(EduMarketResourceFetcher.RESOURCE_FETCHER_MSG_BROADCAST_DATA);
                    HelperGeneral.log("res fetcher service order recv data : " + data);
                    HelperAndroid.logAndroid("res fetcher service order recv data : " + data);
                    // The payload must split into exactly three parts: message id, then two
                    // values.
                    string[] div = data.Split(EduMarketResourceFetcher.RESOURCE_FETCHER_MSG_BROADCAST_SEPARATOR_ARRAY, StringSplitOptions.RemoveEmptyEntries);
                    if (div.Length == 3)
                    {
                        // Only resource-ready and progress messages are forwarded to the player
                        // bus. Anything else is dropped.
                        if(div[0] == HelperCommProtocol.MESSAGE_BUS_DATA_RESOURCE_READY || div[0] == HelperCommProtocol.MESSAGE_BUS_DATA_RESOURCE_PROGRESS)
                        {
                            HelperAndroid.sendMessageBus(this, HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER, new object[] { div[0], div[1],div[2] });
                        }
                    }
                }
            }
        }

        protected class EduMarketResourceFetcherConnection : Java.Lang.Object, IServiceConnection
        {
            MainActivity activity;

            public EduMarketResourceFetcherConnection(MainActivity activity)
            {
                this.activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                HelperAndroid.logAndroid("res fetcher service connected A");
                if (service is EduMarketResourceFetcherBinder)
                {
                    HelperAndroid.logAndroid("res fetcher service connected B");
                    var binder = (EduMarketResourceFetcherBinder)service;
                    activity.resFetcherBinder = binder;
                    activity.resFetcherIsBound = true;
                    HelperAndroid.logAndroid("res fetcher service connected C");
                    // Only config XML is pushed here. Unlike the downloader, there are no language
                    // texts, DB data or content adjustment.
                    activity.resFetcherBinder.GetResourceFetcherService().setConfigDataInterop(activity.config_base.getXMLDevInterop(), activity.config_base.edumarketConfig.getXMLDevInterop());
                    HelperAndroid.logAndroid("res fetcher service connected D ");
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                HelperAndroid.logAndroid("res fetcher service Disconnected");
                // As with the downloader, only the flag is cleared on disconnect.
                activity.resFetcherIsBound = false;
            }
        }
    }
}
