/*
 * Connects the player to the edu market server over HTTP and fetches the content the signed-in
 * account already owns. fetchExistingContentFromMarket posts a token and a UI language and turns a
 * reply that starts with `{"status":"ok"` into a dictionary; it returns an empty one on failure.
 * performConnect_V1 runs the execConnectEduMarket handshake, then saves the config and notifies
 * the hosting activity, or on any exception clears the token and saves the error. The handshake
 * has three stages: an encrypted GET, an optional login POST, and a second encrypted GET whose key
 * depends on the first reply. All stages share coreConfig.edumarketConfig, where marketPhase and
 * login_connect_error_message record progress and connectionCanceled is checked between steps.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using HelperZone;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace and_eduplayer.marketops
{
    using static and_eduplayer.HelperAndroid;

    /// <summary>
    /// Holds only static methods; all state lives in the ConfigBase and Activity passed in, not in
    /// this class.
    /// </summary>
    public sealed class EduMarketConnector
    {

        /// <summary>
        /// The result maps whatever HelperEduStore.getMyContentFromDratalinJSON extracts. It is
        /// empty when the non-secure init fails, the status is not OK, the reply header check
        /// fails, the reply is not an ok status, or anything throws.
        /// </summary>
        public static async Task<Dictionary<string,string>> fetchExistingContentFromMarket(string tokenData, string langUI)
        {
            Dictionary<string, string> outDictData = new Dictionary<string, string>();
            // A single client per call, disposed at the end of the method once the try/catch has
            // finished.
            EduHTTPClient mySocket = new EduHTTPClient(HelperWebEduPattern.ONLINE_JALRATRA_SERVER_GET_OWNED_CONTENT, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);

            // Stays null when the secure protocol flag is on; each later use of nsec sits behind
            // the same flag check.
            NonSecureProtocolSystem nsec = null;

            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                // POST mode: its extra form fields are added to the body below, and its initError
                // means the request cannot be prepared, so the empty dictionary is returned.
                nsec = new NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                if (nsec.initError)
                {
                    return outDictData;
                }
            }

            List<KeyValuePair<string, string>> paramSection = new List<KeyValuePair<string, string>>();
            paramSection.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, tokenData));
            paramSection.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, langUI));
            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                // Non-secure form fields go after the token and language pairs.
                paramSection.AddRange(nsec.paramSectionPost);
            }
            var content = new FormUrlEncodedContent(paramSection);

            HelperGeneral.log("processor dratalin get my content ");
            logAndroid("processor dratalin get my content ");

            try
            {
                System.Net.HttpStatusCode result;
                // Any non-OK status is thrown into the catch below, which clears the dictionary.
                result = await mySocket.postAsync(content);
                if (result != System.Net.HttpStatusCode.OK)
                    throw new Exception("jalratra my content Protocol error - " + result.ToString());

                // The reply header is checked against nsec before the body is read, so an
                // unmatched reply is rejected without being parsed.
                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    // validate reply
                    if (!nsec.validateReplyHeaderData(mySocket.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)))
                    {
                        throw new Exception("Non secure protocol error: init system");

                    }
                }

                // In non-secure mode the body arrives encrypted and must be decrypted before the
                // status prefix test, which needs plain text.
                string outData = await mySocket.ReadAsStringAsync();

                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    // DECRYPT MESSAGE OUT
                    outData = nsec.decryptReplyData(outData);
                }

                HelperGeneral.log("dratalin my content result : " + outData);
                logAndroid("dratalin my content result : " + outData);

                // The untrimmed text must begin exactly with `{"status":"ok"`, case included; for
                // example a reply with one leading space gives IndexOf 1 and is treated as a
                // failure.
                if (outData.Trim() != "" && outData.IndexOf("{\"status\":\"ok\"") == 0)
                {
                    // The parser gets the trimmed text, and its dictionary replaces the empty one
                    // created above.
                    outDictData = HelperEduStore.getMyContentFromDratalinJSON(outData.Trim());
                }
                else
                {
                    outDictData.Clear();
                }

            }
            catch (Exception ex)
            {
                // Errors here go only to HelperGeneral.log; the caller sees just an empty
                // dictionary.
                HelperGeneral.log("dratalin my content result error : " + ex.Message);
                outDictData.Clear();
            }

            mySocket.Dispose();
            return outDictData;
        }

        /// <summary>
        /// Never lets an exception escape: the outcome is recorded in coreConfig (hasEnterMarket,
        /// marketError, token fields) and written to the private config file on both paths. Empty
        /// username means execConnectEduMarket falls back to the stored accountAttrId;
        /// jalratra_mode_refresh_token skips the login POST stage.
        /// </summary>
        public static async Task performConnect_V1(ConfigBase coreConfig, Activity mainActivity, EduMarketCancelDialog refCancelController, string jalratraUsername = "", string jalratraPassword = "",bool jalratra_mode_refresh_token = false)
        {

            try
            {
                await execConnectEduMarket(coreConfig, mainActivity, jalratraUsername, jalratraPassword, jalratra_mode_refresh_token);
                // Clears the cancel flag after success so a later connect is not aborted by a
                // cancel left over from this one.
                coreConfig.edumarketConfig.connectionCanceled = false;
                
                
                if (refCancelController != null)
                {
                    refCancelController = null;
                }
                HelperGeneral.log("thread edu market finish OK");
                logAndroid("thread edu market finish OK");

                coreConfig.edumarketConfig.marketPhase = "after success connect";

                // Saves the serialized config to configFile after the handshake has filled the
                // token, account and URL fields.
                savePrivateConfigFile(mainActivity, coreConfig.getXMLConfigByte(), coreConfig.configFile);

                coreConfig.edumarketConfig.hasEnterMarket = true;

                // the download and resource services sign their store requests with this session
                if (mainActivity is MainActivity)
                {
                    (mainActivity as MainActivity).reupdateBinderData();
                }
                // the store screen shows the store page the connect gave
                else if (mainActivity is MarketActivity)
                {
                    // Loading the page is posted to the UI thread, since this code runs after
                    // awaits and loadSpecificURL works on the activity's view.
                    mainActivity.RunOnUiThread(() => (mainActivity as MarketActivity).loadSpecificURL(coreConfig.edumarketConfig.lastEduURL));
                }
            }
            catch (Exception ex)
            {
                HelperGeneral.log("thread edu market finish ERROR  :" + ex.Message);
                logAndroid("thread edu market finish ERROR  :" + ex.Message);

                // marketError is set after reset() so the reset cannot wipe the message that is
                // stored next.
                coreConfig.edumarketConfig.reset();
                coreConfig.edumarketConfig.marketError = ex.Message;
                // Token and its start time are cleared so no partially negotiated session is kept
                // or saved.
                coreConfig.tokenAccount = "";
                coreConfig.tokenStartLive = 0;

                savePrivateConfigFile(mainActivity, coreConfig.getXMLConfigByte(), coreConfig.configFile);

                if (refCancelController != null)
                {
                    refCancelController = null;
                }

                coreConfig.edumarketConfig.hasEnterMarket = false;

                // Only MarketActivity gets an error dialog; a MainActivity host learns of the
                // failure only through the saved config.
                if (mainActivity is MarketActivity)
                {
                    (mainActivity as MarketActivity).hideInitDialog(true, false, coreConfig.edumarketConfig.marketError);
                }

            }


        }

        
           

        /// <summary>
        /// Three stages run in order and each wraps its errors as a new Exception with the same
        /// message. Stage one gets the server id, table id and token. Stage two is the login POST
        /// and is skipped when refreshing the token. Stage three needs stage one's dynamicServerID
        /// and marketTableID and returns the store URL and account fields.
        /// </summary>
        private static async Task execConnectEduMarket(ConfigBase coreConfig, Activity mainActivity,
            string jalratraUsernameParam = "", string jalratraPassword = "", bool jalratra_mode_refresh_token = false)
        {
                 
            // Scratch strings reused across the stages for plaintext, ciphertext, keys and
            // replies; their meaning changes from stage to stage.
            string dataPlugin2 = "", outFirstDataDec = "", key1 = "", clientSecBuilder = "", dataPlugin = "";
            EduHTTPClient mySocket = null;
            // Starts as NotFound so it never reads as OK before a request has run.
            System.Net.HttpStatusCode result = System.Net.HttpStatusCode.NotFound;

            NonSecureProtocolSystem nsec = null;

            // Each stage writes its step constant here first, so after a failure this names the
            // last stage reached.
            coreConfig.edumarketConfig.login_connect_error_message = HelperEduStore.EM_CONNECT_STEP_0;
            coreConfig.edumarketConfig.login_connect_error_api = "";

            // Local copy so an empty argument can be replaced by the stored account id without
            // touching the parameter.
            string jalratraUsername = jalratraUsernameParam;


            try
            {
                clientSecBuilder = "";
                HelperGeneral.log("Connect edu market 0a");
                logAndroid("Connect edu market 0a");

                coreConfig.edumarketConfig.marketPhase = "Connect edu market 0a";

                string macAdr;

                // The MAC address is used only when virtual mids are off.
                macAdr = getMacAddrees(mainActivity);

                // generate mid
                if (jalratraUsername == "")
                {
                    // With no username given, as in a token refresh called with defaults, the
                    // account id saved by an earlier stage three is used.
                    jalratraUsername = coreConfig.edumarketConfig.accountAttrId;
                }

                // get mid first waktu jalratra account normal ting
                HelperGeneral.log("pre connect market get mid data for user : " + jalratraUsername);
                logAndroid("pre connect market get mid data for user : " + jalratraUsername);

                // With virtual mids, each account gets its own mid: a stored one is reused,
                // otherwise one is generated from the account and saved so the next connect sends
                // the same mid.
                if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                {
                    string midFetch = getMIDForAccount(mainActivity, jalratraUsername);
                    HelperGeneral.log("pre connect market get mid data : " + midFetch);
                    logAndroid("pre connect market get mid data : " + midFetch);
                    if (midFetch == "")
                    {
                        coreConfig.midEduFromAccount(jalratraUsername, HelperGeneral.SYSTEM_DEVICE2_ANDROID_PLAYER);
                        saveMIDToCredential(mainActivity, jalratraUsername, coreConfig.midEdu);

                        HelperGeneral.log("pre connect market get mid data after blank fetch : " + coreConfig.midEdu + " ==> " + jalratraUsername);
                        logAndroid("pre connect market get mid data after blank fetch : " + coreConfig.midEdu + " ==> " + jalratraUsername);
                    }
                    else
                    {
                        coreConfig.midEduFromGeneratedAccount(midFetch);
                    }

                }
                else
                {
                    // Without virtual mids, the mid comes from the device MAC address.
                    coreConfig.midEduFromMac(macAdr, HelperGeneral.SYSTEM_DEVICE_ANDROID_PLAYER);
                }

                // Plaintext of the first request, for example "mid=" followed by
                // coreConfig.midEdu.
                clientSecBuilder = "mid=" + coreConfig.midEdu;

                HelperGeneral.log("Connect edu market 0b : " + clientSecBuilder);
                logAndroid("Connect edu market 0b : " + clientSecBuilder);
                coreConfig.edumarketConfig.marketPhase = "Connect edu market 0b";

                
                    // The first request is encrypted with the server static key; its reply is
                    // decrypted further down with the client static key.
                    key1 = HelperEduStore.SERVER_STATIC_KEY;

                CryptoPHP cryptPhp = new CryptoPHP(key1, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                outFirstDataDec = cryptPhp.EncryptRJ256(clientSecBuilder);

                // The URL path carries the URL-encoded ciphertext, then "/" and the mobile app
                // type.
                dataPlugin2 = HelperHTTP.encodeHTTPRequest(outFirstDataDec)
                    + "/" + HelperEduStore.MARKET_APP_TYPE_MOBILE.ToString();


                HelperGeneral.log("Connect edu market 1 with crypt data:" + outFirstDataDec);
                logAndroid("Connect edu market 1 with crypt data:" + outFirstDataDec);
                coreConfig.edumarketConfig.marketPhase = "Connect edu market 1";

                coreConfig.edumarketConfig.login_connect_error_message = HelperEduStore.EM_CONNECT_STEP_1;

                var requestUrl = HelperWebEduPattern.FENDAZA_MARKET_PROTOCOL_V1_STEP1() + dataPlugin2;
                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    nsec = new NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_GET, false);
                    if (nsec.initError)
                    {
                        throw new Exception("Non secure protocol error : init system");
                    }
                    // GET mode puts the non-secure parameters on the URL instead of in a body.
                    requestUrl += nsec.paramSectionGetFresh;
                    HelperGeneral.log("Connect edu market modif : " + requestUrl);
                }

                mySocket = new EduHTTPClient(requestUrl
                    , HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);

                HelperGeneral.log("Connect edu market 2");
                logAndroid("Connect edu market 2");
                coreConfig.edumarketConfig.marketPhase = "Connect edu market 2";

                // ResponseHeadersRead returns once headers arrive, so status and header checks run
                // before the body is read by ReadAsStringAsync.
                result = await mySocket.getAsync(HttpCompletionOption.ResponseHeadersRead);

                HelperGeneral.log("Connect edu market 3");
                logAndroid("Connect edu market 3");
                coreConfig.edumarketConfig.marketPhase = "Connect edu market 3";

                if (result != System.Net.HttpStatusCode.OK)
                    throw new Exception("Protocol error - " + result.ToString());

                // Cancel is only polled at these points; a request already in flight is not
                // aborted, and the cancel takes effect at the next check.
                if (coreConfig.edumarketConfig.connectionCanceled)
                {
                    throw new Exception("Connection canceled by user");
                }

                HelperGeneral.log("system protocol receive : " + result.ToString());
                logAndroid("system protocol receive : " + result.ToString());
                coreConfig.edumarketConfig.marketPhase = "Connect edu market 4";


                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    // validate reply
                    if (!nsec.validateReplyHeaderData(mySocket.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)))
                    {
                        throw new Exception("Non secure protocol error: init system");

                    }
                }


                coreConfig.edumarketConfig.login_connect_error_message = HelperEduStore.EM_CONNECT_STEP_2;

                dataPlugin2 = await mySocket.ReadAsStringAsync();

                

                if (coreConfig.edumarketConfig.connectionCanceled)
                {
                    throw new Exception("Connection canceled by user");
                }

                coreConfig.edumarketConfig.marketPhase = "Connect edu market 5";
                // The reply is URL-decoded first, then decrypted.
                dataPlugin2 = HelperHTTP.decodeHTTPRequest(dataPlugin2);
                HelperGeneral.log("system protocol crypt data : " + dataPlugin2);
                logAndroid("system protocol crypt data : " + dataPlugin2);

                key1 = HelperEduStore.CLIENT_STATIC_KEY;
                HelperGeneral.log("system protocol key decrypt data");
                logAndroid("system protocol key decrypt data");

                CryptoPHP cryptPhp2 = new CryptoPHP(key1, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                outFirstDataDec = cryptPhp2.DecryptRJ256(dataPlugin2);
                if (coreConfig.edumarketConfig.connectionCanceled)
                {
                    throw new Exception("Connection canceled by user");
                }

                coreConfig.edumarketConfig.marketPhase = "Connect edu market 6";

                HelperGeneral.log("system protocol data decrypted");
                logAndroid("system protocol data decrypted");


                // TrimEnd drops every trailing '|', so "a|b|3|t|" splits into four parts, while
                // "a|b|3||" becomes "a|b|3" and fails the count check.
                if (outFirstDataDec.EndsWith("|"))
                {
                    outFirstDataDec = outFirstDataDec.TrimEnd(new Char[] { '|' });
                }

                string[] partDataStore = outFirstDataDec.Split(new Char[] { '|' });

                // Order of the four fields is fixed: echoed mid, dynamic server id, table id,
                // token.
                if (partDataStore.Length != 4) // mid, dynamic serverid, tableid, token
                    throw new Exception("Invalid counter mechanic : " + outFirstDataDec);

                coreConfig.edumarketConfig.marketPhase = "Connect edu market 7";

                dataPlugin = partDataStore[0];

                // The server must echo the same mid that was sent, or the reply is rejected.
                if (coreConfig.midEdu != dataPlugin)
                {
                    throw new Exception("Missmatch ID data");
                }
                coreConfig.edumarketConfig.dynamicServerID = partDataStore[1];
                // A non-numeric table id makes Convert.ToInt32 throw, which ends stage one through
                // the catch below.
                coreConfig.edumarketConfig.marketTableID = Convert.ToInt32(partDataStore[2]);
                coreConfig.tokenAccount = partDataStore[3];
                // Start of the token's life in local DateTime ticks; performConnect_V1 resets it
                // to 0 on failure.
                coreConfig.tokenStartLive = DateTime.Now.Ticks;

                // Another activity hosting the connect forwards the new session values to the main
                // activity over the message bus; MainActivity already holds them in its config.
                if (!(mainActivity is MainActivity))
                {
                    sendMessageBus(mainActivity, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new object[] {
                        HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DYNAMIC_ID,
                        coreConfig.edumarketConfig.dynamicServerID,
                        coreConfig.edumarketConfig.marketTableID.ToString(),
                        coreConfig.tokenAccount,
                        coreConfig.tokenStartLive
                    });
                }

                coreConfig.edumarketConfig.marketPhase = "Connect edu market 8";
            }
            catch (Exception ex)
            {
                HelperGeneral.log("thread edu market connect phase 1 ERROR :" + ex.Message);
                logAndroid("thread edu market connect phase 1 ERROR :" + ex.Message);
                // The catch rethrows with only the message, and the finally disposes the stage-one
                // client on success and failure alike.
                throw new Exception(ex.Message);
            }
            finally
            {
                if (mySocket != null)
                {
                    mySocket.Dispose();
                }
            }

            // insert step 2 : if premium content priv present
            if (!jalratra_mode_refresh_token)
            {
                // Login stage: posts email, password, mid and language to the login adapter and
                // needs a reply whose lowercased text starts with an ok status.
                try
                {
                    coreConfig.edumarketConfig.login_connect_error_message = HelperEduStore.EM_CONNECT_STEP_LOGIN_API;

                    coreConfig.edumarketConfig.marketPhase = "Connect api 1";



                    // check dratalin user
                    if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                    {
                        nsec = new NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                        if (nsec.initError)
                        {
                            throw new Exception("Non secure protocol error : init system");
                        }
                    }

                    // A new client for this stage; the previous one was disposed by stage one's
                    // finally.
                    mySocket = new EduHTTPClient(
                        HelperWebEduPattern.ONLINE_JALRATRA_SERVER_LOGIN_PATTERN_ADAPTER()
                        , HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);



                    // The mid comes from the hosting activity's own config, not from coreConfig,
                    // and stays empty for any other activity type.
                    string midDataAccess = "";

                    if (mainActivity is MainActivity)
                    {
                        midDataAccess = (mainActivity as MainActivity).getConfigData().midEdu;
                    }
                    else if (mainActivity is MarketActivity)
                    {
                        midDataAccess = (mainActivity as MarketActivity).getConfigData().midEdu;
                    }

                    // The password is logged only as *** while the username and mid are logged in
                    // full.
                    HelperGeneral.log("system protocol Connect API jalratraUsername=" + jalratraUsername + ", jalratraPassword=***" + ", mid_edu=" + midDataAccess);
                    logAndroid("system protocol Connect API jalratraUsername=" + jalratraUsername + ", jalratraPassword=***" + ", mid_edu=" + midDataAccess);
                    List<KeyValuePair<string, string>> paramSection = new List<KeyValuePair<string, string>>();

                    paramSection.Add(new KeyValuePair<string, string>("email", jalratraUsername));
                    paramSection.Add(new KeyValuePair<string, string>("password", jalratraPassword));
                    paramSection.Add(new KeyValuePair<string, string>("mid", midDataAccess));


                    // Language is the MainActivity's current language, otherwise
                    // coreConfig.langUsed.
                    paramSection.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, (mainActivity is MainActivity) ? (mainActivity as MainActivity).getCurrentLanguage() : coreConfig.langUsed));
                    if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                    {
                        paramSection.AddRange(nsec.paramSectionPost);
                    }

                    var content = new FormUrlEncodedContent(paramSection);


                    coreConfig.edumarketConfig.marketPhase = "Connect api 2";


                    result = await mySocket.postAsync(content);

                    if (result != System.Net.HttpStatusCode.OK)
                        throw new Exception("Protocol error - " + result.ToString());

                    if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                    {
                        // validate reply
                        if (!nsec.validateReplyHeaderData(mySocket.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)))
                        {
                            throw new Exception("Non secure protocol error: init system");

                        }
                    }

                    string outData = await mySocket.ReadAsStringAsync();

                    if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                    {
                        // DECRYPT MESSAGE OUT
                        outData = nsec.decryptReplyData(outData);
                        // Dropped after use; stage three creates its own GET-mode instance.
                        nsec = null;
                    }

                    outData = outData.Trim();

                    HelperGeneral.log("data intermediate API result : " + outData);
                    logAndroid("data intermediate API result : " + outData);

                    coreConfig.edumarketConfig.marketPhase = "Connect api 3 : " + outData;

                    // Lowercased before the test, so `{"STATUS":"OK"` also passes here, unlike the
                    // case-sensitive test in fetchExistingContentFromMarket.
                    if (outData.ToLower().IndexOf("{\"status\":\"ok\"") == 0)
                    {
                        // proceed
                        coreConfig.edumarketConfig.marketPhase = "Connect api 4";
                    }
                    else
                    {
                        // The raw server reply is kept in login_connect_error_api so callers can
                        // show why the login was refused.
                        coreConfig.edumarketConfig.login_connect_error_api = outData;
                        // error stop
                        throw new Exception("init connection JALRATRA LOGIN API error: error status system");
                    }


                    

                }
                catch (Exception ex)
                {
                    HelperGeneral.log("thread edu market connect phase 2 intermediate jalratra ERROR :" + ex.Message);
                    logAndroid("thread edu market connect phase 2 intermediate jalratra ERROR :" + ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Disposes the login client whether the stage succeeded or threw.
                    if (mySocket != null)
                    {
                        mySocket.Dispose();
                    }
                }

            }



            // phase 2 initialization first frame
            try
            {

                // Stage three runs in both normal and refresh-token modes and depends on values
                // stored by stage one.
                coreConfig.edumarketConfig.login_connect_error_message = HelperEduStore.EM_CONNECT_STEP_3;

                clientSecBuilder = "";

                // The key is SERVER_STATIC_KEY with dynamicServerID appended and the whole string
                // reversed; for instance, a key "ab" and id "12" give "ab12", reversed to "21ba".
                // A different server id from stage one therefore changes the key.
                string revObse = HelperGeneral.Reverse(
                       HelperEduStore.SERVER_STATIC_KEY
                       + coreConfig.edumarketConfig.dynamicServerID
                       );
                key1 = revObse;


                // Fields are concatenated with no separator; a mid "M1" and app type 2 give
                // "mid=M1appid=2".
                clientSecBuilder = "mid=" + coreConfig.midEdu
                        + "appid="
                        + HelperEduStore.MARKET_APP_TYPE_MOBILE.ToString();

                HelperGeneral.log("phase 2 a : " + clientSecBuilder
                    + " --- market table id :" + coreConfig.edumarketConfig.marketTableID.ToString());
                logAndroid("phase 2 a : " + clientSecBuilder
                    + " --- market table id :" + coreConfig.edumarketConfig.marketTableID.ToString());
                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-1";

                CryptoPHP cryptPhp = new CryptoPHP(key1, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                dataPlugin = HelperHTTP.encodeHTTPRequest(cryptPhp.EncryptRJ256(clientSecBuilder));
                // The table id is doubled by a left shift and appended as a separately URL-encoded
                // "|" field; 21 becomes "|42". Ids of 2^30 or more wrap around in int arithmetic.
                dataPlugin += HelperHTTP.encodeHTTPRequest("|" + (coreConfig.edumarketConfig.marketTableID << 1).ToString());

                // The handshake version segment is added only from version 2, so the path ends in
                // "/version/apptype" or just "/apptype".
                if (HelperEduStore.APPLICATION_FENDAZA_HANDSHAKE_VERSION >= 2)
                {
                    dataPlugin += "/" + HelperEduStore.APPLICATION_FENDAZA_HANDSHAKE_VERSION.ToString();
                }

                dataPlugin += "/" + HelperEduStore.MARKET_APP_TYPE_MOBILE.ToString();

                coreConfig.edumarketConfig.login_connect_error_message = HelperEduStore.EM_CONNECT_STEP_4;

                HelperGeneral.log("phase 2 b : " + HelperWebEduPattern.FENDAZA_MARKET_PROTOCOL_V1_STEP2() + dataPlugin);
                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-2";


                var requestUrl = HelperWebEduPattern.FENDAZA_MARKET_PROTOCOL_V1_STEP2() + dataPlugin;
                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    nsec = new NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_GET, false);
                    if (nsec.initError)
                    {
                        throw new Exception("Non secure protocol error : init system");
                    }
                    requestUrl += nsec.paramSectionGetFresh;
                }

                mySocket = new EduHTTPClient(requestUrl
                    , HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);

                // Cancel is checked before this request is sent, as well as after it.
                if (coreConfig.edumarketConfig.connectionCanceled)
                {
                    throw new Exception("Connection canceled by user");
                }

                result = await mySocket.getAsync(HttpCompletionOption.ResponseHeadersRead);
                if (result != System.Net.HttpStatusCode.OK)
                    throw new Exception("Protocol error - " + result.ToString());

                HelperGeneral.log("system protocol pahse 2 receive : " + result.ToString());
                logAndroid("system protocol pahse 2 receive : " + result.ToString());
                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-3";

                if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
                {
                    // validate reply
                    if (!nsec.validateReplyHeaderData(mySocket.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)))
                    {
                        throw new Exception("Non secure protocol error: init system");

                    }
                }

                coreConfig.edumarketConfig.login_connect_error_message = HelperEduStore.EM_CONNECT_STEP_5;

                // Body read only after the status and header checks have passed.
                dataPlugin = await mySocket.ReadAsStringAsync();

                

                if (coreConfig.edumarketConfig.connectionCanceled)
                {
                    throw new Exception("Connection canceled by user");
                }

                dataPlugin = HelperHTTP.decodeHTTPRequest(dataPlugin);
                HelperGeneral.log("system protocol crypt data : " + dataPlugin);
                logAndroid("system protocol crypt data : " + dataPlugin);

                key1 = HelperEduStore.CLIENT_STATIC_KEY;

                CryptoPHP cryptPhp2 = new CryptoPHP(key1, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                HelperGeneral.log("system protocol crypt data key");
                logAndroid("system protocol crypt data key");
                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-4";
                // As in stage one, the reply is decrypted with the client static key, not the
                // derived key used for the request.
                clientSecBuilder = cryptPhp2.DecryptRJ256(dataPlugin);
                if (coreConfig.edumarketConfig.connectionCanceled)
                {
                    throw new Exception("Connection canceled by user");
                }


                // Trailing ';' characters are removed so a terminated reply still splits into the
                // expected count.
                if (clientSecBuilder.EndsWith(";"))
                {
                    clientSecBuilder = clientSecBuilder.TrimEnd(new Char[] { ';' });
                }
                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-5";
                string[] outDec = clientSecBuilder.Split(new Char[] { ';' });

                // Field count depends on the mid mode: six fields (URL, account, attribute name,
                // attribute id, device name, new-device flag) with virtual mids, four without.
                if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                {
                    HelperGeneral.log("system identified2 raw data : " + clientSecBuilder);
                    logAndroid("system identified2 raw data : " + clientSecBuilder);
                    if (outDec.Length != 6)
                        throw new Exception("Invalid 2nd protocol counter mechanic pahse 2 : " + clientSecBuilder);

                }
                else // no vm mid
                {
                    if (outDec.Length != 4)
                        throw new Exception("Invalid counter mechanic pahse 2 : " + clientSecBuilder);
                }


                coreConfig.edumarketConfig.lastEduURL = outDec[0];
                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-6";
                if (outDec.Length >= 4)
                {
                    coreConfig.edumarketConfig.oldCoreUser = outDec[1];

                    // An already stored account must match the one the server returns; an empty
                    // accountEdu accepts any account. oldCoreUser keeps the server's value even
                    // when this throws.
                    if (coreConfig.accountEdu != "" && coreConfig.accountEdu != coreConfig.edumarketConfig.oldCoreUser)
                    {
                        throw new Exception("Error Account different");
                    }


                    coreConfig.accountEdu = outDec[1];

                    coreConfig.edumarketConfig.accountAttrName = outDec[2];
                    coreConfig.edumarketConfig.accountAttrId = outDec[3];
                    coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-7";

                    if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                    {
                        coreConfig.edumarketConfig.deviceAttrname = outDec[4];
                        // Only the exact string "1" marks the device as new; any other value gives
                        // false.
                        if (outDec[5] == "1")
                        {
                            coreConfig.edumarketConfig.deviceAttrStatusNew = true;
                        }
                        else
                        {
                            coreConfig.edumarketConfig.deviceAttrStatusNew = false;
                        }
                    }




                    // Account fields go to the main activity over the message bus only when
                    // another activity hosts the connect.
                    if (!(mainActivity is MainActivity))
                    {
                        sendMessageBus(mainActivity, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new object[] {
                            HelperCommProtocol.MESSAGE_BUS_DATA_SEND_EDU_ACCOUNT_ID,
                            coreConfig.accountEdu,
                            coreConfig.edumarketConfig.accountAttrName,
                            coreConfig.edumarketConfig.accountAttrId
                        });
                    }
                }

                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-8";



                // The store URL is sent to the main activity on every success, whichever activity
                // hosts the connect.
                sendMessageBus(mainActivity, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new object[] {
                            HelperCommProtocol.MESSAGE_BUS_DATA_SEND_LAST_EDU_URL,
                            coreConfig.edumarketConfig.lastEduURL
                        });

                HelperGeneral.log("Connect market success");

                logAndroid("Connect market success");

                coreConfig.edumarketConfig.marketPhase = "Connect market phase 2-9";
            }
            catch (Exception ex)
            {
                HelperGeneral.log("thread edu market connect phase 2 ERROR :" + ex.Message);
                logAndroid("thread edu market connect phase 2 ERROR :" + ex.Message);
                // Rethrown with the message only, and performConnect_V1 turns it into marketError.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Disposes the client held in mySocket whether stage three finished or failed.
                if (mySocket != null)
                {
                    mySocket.Dispose();
                }
            }
        }
    }
}
