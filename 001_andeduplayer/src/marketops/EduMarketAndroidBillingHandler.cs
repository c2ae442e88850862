/*
 * Sells voucher products through Google Play in-app billing and reports each purchase to the store
 * server. The store server counts the points. The flow runs in this order: load the store's
 * voucher list, which fills the shared androidInAppVoucherMap; buy the product; save it locally as
 * a pending order; consume it; post it to the server. The saved order is then updated or removed.
 * The static helpers block on the async billing calls and share one billing connection held by a
 * handler instance. Outcomes reach MainActivity on the UI thread. Two plain classes carry Google
 * purchase data and a purchase result, and both map PurchaseState to small integer codes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using HelperZone;
using and_eduplayer.managerdb;
using and_eduplayer.paygate;
namespace and_eduplayer.marketops
{
    /// <summary>
    /// Owns the billing connection, which is opened on demand by connectIfNeeded and reused across
    /// calls. The static helpers receive an instance of this class so they can use that connection.
    /// </summary>
    public class EduMarketAndroidBillingHandlerV2 : IDisposable
    {
        /// <summary>
        /// Outcome codes, ordered by progress: -1 failed, 0 cancelled by the user, 1 bought but not
        /// consumed, 2 consumed but not confirmed, 3 confirmed by the store. A pending item's
        /// "status" holds one of these codes.
        /// </summary>
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_FAILED = -1;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_CANCELED = 0;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY = 1;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_AND_CONSUMED = 2;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_COMPLETED_ALL = 3;

        private MainActivity refMainActivity;
        private IInAppBilling billing;
        /// <summary>
        /// Tracks whether ConnectAsync succeeded. It decides whether recreateGoogleBiling
        /// disconnects first and whether connectIfNeeded reconnects.
        /// </summary>
        private bool billingConnected;

        public EduMarketAndroidBillingHandlerV2(MainActivity mainActivity)
        {
            refMainActivity = mainActivity;
            billing = CrossInAppBilling.Current;
            billingConnected = false;
        }

        /// <summary>
        /// Closes the connection to Google Play billing, and opens a new one when reconnect is true.
        /// </summary>
        public async Task recreateGoogleBiling(bool reconnect)
        {
            // Disconnecting only when marked connected avoids calling DisconnectAsync on a
            // connection that was never opened.
            if (billingConnected)
            {
                await billing.DisconnectAsync();
                billingConnected = false;
            }
            if (reconnect)
                billingConnected = await billing.ConnectAsync();
        }

        /// <summary>
        /// Returns whether a connection is open after at most one connection attempt. The callers
        /// ignore the result, so a later billing call is where a failed connection surfaces.
        /// </summary>
        private async Task<bool> connectIfNeeded()
        {
            if (!billingConnected)
                await recreateGoogleBiling(true);
            return billingConnected;
        }

        /// <summary>
        /// Signed POST to the store (the plain HTTP protocol when the store is a LAN server) with the account's token and
        /// language; the reply text.
        /// </summary>
        private static string postToDratalin(MainActivity main, string url, List<KeyValuePair<string, string>> pairPost)
        {
            // Every failure throws: setup errors in the non-secure protocol, a non-OK status, or
            // an invalid reply header. Callers turn these exceptions into their error results.
            using (EduHTTPClient jalratraClient = new EduHTTPClient(url, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET))
            {
                HelperAndroid.NonSecureProtocolSystem socketSecLogic = null;
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                {
                    socketSecLogic = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
                    if (socketSecLogic.initError == true)
                        throw new Exception("Non secure protocol error : init system");
                }
                // The token, the language and any protocol fields are appended to the caller's own
                // list, so that list grows with each call.
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, main.getConfigData().tokenAccount));
                pairPost.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, main.getCurrentLanguage()));
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    pairPost.AddRange(socketSecLogic.paramSectionPost);
                HttpStatusCode cSTT = jalratraClient.post(new FormUrlEncodedContent(pairPost));
                if (cSTT != HttpStatusCode.OK)
                    throw new Exception("Protocol error - " + cSTT.ToString());
                // In non-secure mode, the reply header is validated before the body is read. The
                // body is then decrypted with the same protocol object that produced the posted
                // fields.
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false && socketSecLogic.validateReplyHeaderData(jalratraClient.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false)
                    throw new Exception("Non secure protocol error: init system");
                string resSTR = jalratraClient.ReadAsString();
                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    resSTR = socketSecLogic.decryptReplyData(resSTR);
                return resSTR;
            }
        }

        /// <summary>
        /// Buys a voucher product at Google Play (console line edu_voucher_buy||productId). A purchase is kept as a pending
        /// order, consumed and confirmed to the store; the page hears the outcome through notifyGooglePurchaseAction.
        /// </summary>
        public static void helperBuyVoucher(Activity activity, EduMarketAndroidBillingHandlerV2 handler, string productId)
        {
            MainActivity main = activity as MainActivity;
            int result = DRATALIN_GOOGLE_PURCHASE_VOUCHER_FAILED;
            try
            {
                // If the product is not yet in the voucher map, the store list is loaded first.
                // The map's points value is read again when the pending order is saved.
                if (!HelperAndroid.androidInAppVoucherMap.ContainsKey(productId))
                    helperGetAllProductJSON(activity, handler);
                handler.connectIfNeeded().GetAwaiter().GetResult();
                // First() throws when Google returns no product for the id. That exception ends in
                // the generic catch with the failed code.
                InAppBillingProduct product = handler.billing.GetProductInfoAsync(ItemType.InAppPurchase, productId).GetAwaiter().GetResult().First();
                InAppBillingPurchase purchase = handler.billing.PurchaseAsync(productId, ItemType.InAppPurchase).GetAwaiter().GetResult();
                // If the purchase is null or has any state other than Purchased, result stays at
                // the failed code and no pending order is written.
                if (purchase != null && purchase.State == PurchaseState.Purchased)
                {
                    VoucherPurchaseConnector voucherManager = main.getVoucherPurchaseHandler();
                    // The order is saved before it is consumed or confirmed, so a crash leaves a
                    // record whose special_token is the purchase token. MicrosPrice is divided by
                    // 1,000,000 as a whole number, so 15,000,000,000 micros is saved as "15000".
                    main.getBossDB().voucherSavePendingTransaction(voucherManager.getAccountBoundVoucherPendingData(), purchase.Id, product.Name,
                        HelperAndroid.androidInAppVoucherMap[productId], HelperGeneral.getFormattedDateTimeForFileSave(purchase.TransactionDateUtc.ToLocalTime()),
                        (product.MicrosPrice / 1000000).ToString(), VoucherPurchaseConnector.PAYMENT_GOOGLE_PLAY, purchase.OriginalJson,
                        VoucherPurchaseConnector.STATUS_UNCONFIRMED_NEED_CONSUME_BEFORE_SYNC, purchase.PurchaseToken, purchase.Signature);
                    main.RunOnUiThread(() => main.notifyGooglePurchaseStartDratalinValidation());
                    // Builds the same item shape that helperConfirmPendingPurchaseToDratalin
                    // receives. A fresh purchase and a retried one therefore go through the same
                    // confirmPurchase steps.
                    JObject pending = new JObject();
                    pending["status"] = DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY;
                    pending["purchaseToken"] = purchase.PurchaseToken;
                    pending["purchaseSignature"] = purchase.Signature;
                    pending["purchaseDataJSON"] = purchase.OriginalJson;
                    result = confirmPurchase(main, handler, pending);
                }
            }
            catch (InAppBillingPurchaseException e)
            {
                HelperGeneral.log("google purchase ended : " + e.PurchaseError.ToString());
                // Only a user cancellation maps to the cancelled code. Every other billing error
                // counts as failed.
                result = e.PurchaseError == PurchaseError.UserCancelled ? DRATALIN_GOOGLE_PURCHASE_VOUCHER_CANCELED : DRATALIN_GOOGLE_PURCHASE_VOUCHER_FAILED;
            }
            catch (Exception e)
            {
                HelperGeneral.log("google purchase error : " + e.Message);
                result = DRATALIN_GOOGLE_PURCHASE_VOUCHER_FAILED;
            }
            // Runs on every path, so the page always hears the outcome code, including after
            // exceptions.
            main.RunOnUiThread(() => main.notifyGooglePurchaseAction(result));
        }

        /// <summary>
        /// The voucher products on sale at Google Play, as JSON for the page (get_local_voucher.php). The store's voucher
        /// list names each voucher's Google product and its points; androidInAppVoucherMap keeps those points.
        /// </summary>
        public static string helperGetAllProductJSON(Activity activity, EduMarketAndroidBillingHandlerV2 handler)
        {
            MainActivity main = activity as MainActivity;
            try
            {
                JObject storeList = JObject.Parse(postToDratalin(main, HelperWebEduPattern.ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_VOUCHER_PATTERN_ADAPTER, new List<KeyValuePair<string, string>>()));
                // Any reply whose status is not "ok", or which is missing status or data, throws
                // and becomes the error JSON below.
                if (storeList["status"].Value<string>() != "ok")
                    throw new Exception("store voucher list : " + storeList.ToString());
                List<string> productIds = new List<string>();
                foreach (JToken item in storeList["data"])
                {
                    // Vouchers with no or empty google_product are skipped. Such vouchers are not
                    // offered at Google Play.
                    string productId = item["google_product"] == null ? "" : item["google_product"].Value<string>();
                    if (productId != "")
                    {
                        // Overwrites earlier entries for the same product id, so the map holds the
                        // points from the latest list.
                        HelperAndroid.androidInAppVoucherMap[productId] = item["nominal"].Value<long>();
                        productIds.Add(productId);
                    }
                }
                handler.connectIfNeeded().GetAwaiter().GetResult();
                JArray data = new JArray();
                // All product ids are asked for in one call. Products that Google does not return
                // are left out of data, but their points still stay in the map.
                foreach (InAppBillingProduct product in handler.billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds.ToArray()).GetAwaiter().GetResult())
                {
                    data.Add(new JObject(new JProperty("productId", product.ProductId), new JProperty("name", product.Name), new JProperty("description", product.Description),
                        new JProperty("price", product.LocalizedPrice), new JProperty("poin", HelperAndroid.androidInAppVoucherMap[product.ProductId])));
                }
                return new JObject(new JProperty("status", "ok"), new JProperty("data", data)).ToString(Formatting.None);
            }
            catch (Exception e)
            {
                HelperGeneral.log("google voucher list error : " + e.Message);
                // The error reply keeps the same shape as the success reply, with an empty data
                // array, plus a translated message.
                return new JObject(new JProperty("status", "error"), new JProperty("message", main.translateLang("system.general_failed")), new JProperty("data", new JArray())).ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Carries on the pending Google purchases (items {status, purchaseToken, purchaseSignature, purchaseDataJSON, ...}):
        /// consumes the ones bought only, then confirms each to the store, which counts the points.
        /// </summary>
        public static void helperConfirmPendingPurchaseToDratalin(Activity activity, EduMarketAndroidBillingHandlerV2 handler, JArray purchases)
        {
            // Each item is handled on its own. A failed item is logged with its reached status,
            // and the loop moves on to the next item.
            foreach (JToken item in purchases)
            {
                int result = confirmPurchase(activity as MainActivity, handler, (JObject)item);
                HelperGeneral.log("google pending purchase " + item["purchaseToken"] + " : " + result.ToString());
            }
        }

        /* one pending purchase : consume (when bought only), confirm to the store, update or remove the pending order;
         * the state reached */
        private static int confirmPurchase(MainActivity main, EduMarketAndroidBillingHandlerV2 handler, JObject item)
        {
            // These reads and the order lookup happen outside the try. A missing key or bad
            // purchase JSON throws to the caller instead of returning a status.
            int status = item["status"].Value<int>();
            string purchaseToken = item["purchaseToken"].Value<string>();
            JObject purchaseData = JObject.Parse(item["purchaseDataJSON"].Value<string>());
            string accountBound = main.getVoucherPurchaseHandler().getAccountBoundVoucherPendingData();
            // Matches the saved order by purchase token within the current account. order can be
            // null, and then the database steps are skipped, but the purchase is still consumed
            // and confirmed.
            VoucherUnconfirmed order = main.getBossDB().voucherGetAllData(accountBound).Values.FirstOrDefault(v => v.special_token == purchaseToken);
            try
            {
                // Only status 1 (bought only) is consumed. Status 2 skips straight to
                // confirmation, so a consumed purchase is never consumed twice.
                if (status == DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY)
                {
                    handler.connectIfNeeded().GetAwaiter().GetResult();
                    handler.billing.ConsumePurchaseAsync(purchaseData["productId"].Value<string>(), purchaseToken).GetAwaiter().GetResult();
                    // Once the purchase is consumed, both the returned status and the saved order
                    // move to the need-sync step. A later failure then returns 2, and a retry only
                    // confirms.
                    status = DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_AND_CONSUMED;
                    if (order != null)
                        main.getBossDB().voucherUpdatePendingTransactionStatus(accountBound, order.id, VoucherPurchaseConnector.STATUS_UNCONFIRMED_NEED_SYNC);
                }
                // The store checks the original purchase JSON and its signature. postToDratalin
                // then adds the token and language to this list.
                List<KeyValuePair<string, string>> pairPost = new List<KeyValuePair<string, string>>();
                pairPost.Add(new KeyValuePair<string, string>("purchase", item["purchaseDataJSON"].Value<string>()));
                pairPost.Add(new KeyValuePair<string, string>("signature", item["purchaseSignature"].Value<string>()));
                string reply = postToDratalin(main, HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_GOOGLE_CHECK_PATTERN_ADAPTER, pairPost);
                HelperGeneral.log("google purchase check : " + reply);
                // A non-ok reply keeps the pending order and returns the current status, either 1
                // or 2, so it can be retried.
                if (JObject.Parse(reply)["status"].Value<string>() != "ok")
                    return status;
                if (order != null)
                    main.getBossDB().voucherDelPendingPurchase(order.id, accountBound);
                // The pending order is removed only after the store says "ok".
                return DRATALIN_GOOGLE_PURCHASE_VOUCHER_COMPLETED_ALL;
            }
            catch (Exception e)
            {
                HelperGeneral.log("google pending purchase error : " + e.Message);
                // Returns the status reached before the error. For example, a failure after
                // consuming returns 2, not 1.
                return status;
            }
        }

        /// <summary>
        /// Only drops the references. It does not disconnect billing.
        /// </summary>
        public void Dispose()
        {
            refMainActivity = null;
            billing = null;
        }
    }

    /// <summary>
    /// Holds one Google purchase record and its signature. The purchase state is stored as an
    /// integer code: 0–6 for known states and 10 for any other state.
    /// </summary>
    public class JalratraGooglePurchase
    {
        private string _purchaseData;
        private string _purchaseSignature;
        private string _PackageName;
        private string _OrderId;
        private string _ProductId;
        private string _DeveloperPayload;
        private long _PurchaseTime;
        private int _PurchaseState;
        private string _PurchaseToken;

        public JalratraGooglePurchase()
        {
            _purchaseData = "";
            _purchaseSignature = "";
            _PackageName = "";
            _OrderId = "";
            _ProductId = "";
            _DeveloperPayload = "";
            _PurchaseTime = 0;
            // Unknown is not among the mapped states, so this stores code 10, and the getter reads
            // it back as Unknown.
            PurchaseStatus = PurchaseState.Unknown;
            _PurchaseToken = "";
        }
        public JalratraGooglePurchase(string packageName, string orderID, string productID, string devPayload,
            long purchaseTime, PurchaseState purchaseState, string purchaseToken, string purchaseSignature)
        {
            _PackageName = packageName;
            _OrderId = orderID;
            _ProductId = productID;
            _DeveloperPayload = devPayload;
            _PurchaseTime = purchaseTime;
            PurchaseStatus = purchaseState;
            _PurchaseToken = purchaseToken;
            _purchaseSignature = purchaseSignature;

            // Rebuilds the purchase JSON from the fields. purchaseTime is written as text, and the
            // state is written as its integer code.
            Newtonsoft.Json.Linq.JObject x = new Newtonsoft.Json.Linq.JObject();
            x.Add("packageName", _PackageName);
            x.Add("orderId", _OrderId);
            x.Add("productId", _ProductId);
            x.Add("developerPayload", _DeveloperPayload);
            x.Add("purchaseTime", _PurchaseTime.ToString());
            x.Add("purchaseState", _PurchaseState);
            x.Add("purchaseToken", _PurchaseToken);
            _purchaseData = x.ToString();
            x = null;

        }
        /// <summary>
        /// Parses a purchase JSON. orderId and developerPayload fall back to "" when absent. The
        /// other fields throw if missing, and so does the whole constructor when the text is not
        /// JSON.
        /// </summary>
        public JalratraGooglePurchase(string purchaseData, string purchaseSignature)
        {
            _purchaseData = purchaseData;
            _purchaseSignature = purchaseSignature;
            Newtonsoft.Json.Linq.JObject jOb = Newtonsoft.Json.Linq.JObject.Parse(purchaseData);
            try
            {
                OrderId = jOb["orderId"].Value<string>();
            }
            catch (Exception Ex)
            {
                OrderId = "";
            }
            PackageName = jOb["packageName"].Value<string>();
            ProductId = jOb["productId"].Value<string>();
            // The value is read as text and converted, so the time can arrive either as a JSON
            // number or as a numeric string.
            PurchaseTime = Convert.ToInt64(jOb["purchaseTime"].Value<string>());
            PurchaseToken = jOb["purchaseToken"].Value<string>();
            // The raw integer is stored as it is, so a code outside 0–6 reads back as Unknown.
            _PurchaseState = Convert.ToInt32(jOb["purchaseState"].Value<string>());
            try
            {
                DeveloperPayload = jOb["developerPayload"].Value<string>();
            }
            catch (Exception Ex)
            {
                DeveloperPayload = "";
            }
        }

        public string purchaseData
        {
            get { return _purchaseData; }
            set { _purchaseData = value; }
        }
        public string purchaseSignature
        {
            get { return _purchaseSignature; }
            set { _purchaseSignature = value; }
        }
        public string PackageName
        {
            get { return _PackageName; }
            set { _PackageName = value; }
        }
        public string OrderId
        {
            get { return _OrderId; }
            set { _OrderId = value; }
        }
        public string ProductId
        {
            get { return _ProductId; }
            set { _ProductId = value; }
        }
        public string DeveloperPayload
        {
            get { return _DeveloperPayload; }
            set { _DeveloperPayload = value; }
        }
        public long PurchaseTime
        {
            get { return _PurchaseTime; }
            set { _PurchaseTime = value; }
        }
        /// <summary>
        /// The getter and setter must keep the same code table. Changing one side alone makes a
        /// stored state read back as a different PurchaseState.
        /// </summary>
        public PurchaseState PurchaseStatus
        {
            get
            {
                if (_PurchaseState == 0)
                    return PurchaseState.Purchased;
                if (_PurchaseState == 1)
                    return PurchaseState.Canceled;
                if (_PurchaseState == 2)
                    return PurchaseState.Purchasing;
                if (_PurchaseState == 3)
                    return PurchaseState.Failed;
                if (_PurchaseState == 4)
                    return PurchaseState.Restored;
                if (_PurchaseState == 5)
                    return PurchaseState.Deferred;
                if (_PurchaseState == 6)
                    return PurchaseState.PaymentPending;
                return PurchaseState.Unknown;
            }
            set
            {
                if (value == PurchaseState.Purchased)
                {
                    _PurchaseState = 0;
                }
                else if (value == PurchaseState.Canceled)
                {
                    _PurchaseState = 1;

                }
                else if (value == PurchaseState.Purchasing)
                {
                    _PurchaseState = 2;

                }
                else if (value == PurchaseState.Failed)
                {
                    _PurchaseState = 3;

                }
                else if (value == PurchaseState.Restored)
                {
                    _PurchaseState = 4;
                }
                else if (value == PurchaseState.Deferred)
                {
                    _PurchaseState = 5;
                }
                else if (value == PurchaseState.PaymentPending)
                {
                    _PurchaseState = 6;
                }else
                {
                    // Every state outside the list shares code 10, so they cannot be told apart
                    // after storing.
                    _PurchaseState = 10;
                }
              
            }
        }
        public string PurchaseToken
        {
            get { return _PurchaseToken; }
            set { _PurchaseToken = value; }
        }
    }

    /// <summary>
    /// Bundles a purchase outcome with the purchase data and signature. Dispose only clears the
    /// purchase reference.
    /// </summary>
    public class GooglePurchaseResult : IDisposable
    {
        private int _response;

        public JalratraGooglePurchase purchase;
        public string purchaseData;
        public string purchaseSignature;
        public bool canceledByUser;

        public void Dispose()
        {
            if (purchase != null)
            {
                purchase = null;
            }
        }

        /// <summary>
        /// Sets only the cancellation flag. The other fields keep their defaults.
        /// </summary>
        public GooglePurchaseResult(bool canceled)
        {
            canceledByUser = canceled;
        }
        public GooglePurchaseResult(PurchaseState response, JalratraGooglePurchase purchase,string purchaseData,string purchaseSignature)
        {
            this.response = response;
            this.purchase = purchase;
            this.purchaseData = purchaseData;
            this.purchaseSignature = purchaseSignature;
            canceledByUser = false;
        }

        public JalratraGooglePurchase JalratraPurchase
        {
            get { return purchase; }
        }

        /// <summary>
        /// Uses the same integer code table as JalratraGooglePurchase.PurchaseStatus.
        /// </summary>
        public PurchaseState response
        {
            get
            {
                if (_response == 0)
                    return PurchaseState.Purchased;
                if (_response == 1)
                    return PurchaseState.Canceled;
                if (_response == 2)
                    return PurchaseState.Purchasing;
                if (_response == 3)
                    return PurchaseState.Failed;
                if (_response == 4)
                    return PurchaseState.Restored;
                if (_response == 5)
                    return PurchaseState.Deferred;
                if (_response == 6)
                    return PurchaseState.PaymentPending;
                return PurchaseState.Unknown;
            }
            set
            {
                if (value == PurchaseState.Purchased)
                {
                    _response = 0;
                }
                else if (value == PurchaseState.Canceled)
                {
                    _response = 1;

                }
                else if (value == PurchaseState.Purchasing)
                {
                    _response = 2;

                }
                else if (value == PurchaseState.Failed)
                {
                    _response = 3;

                }
                else if (value == PurchaseState.Restored)
                {
                    _response = 4;
                }
                else if (value == PurchaseState.Deferred)
                {
                    _response = 5;
                }
                else if (value == PurchaseState.PaymentPending)
                {
                    _response = 6;
                }else
                {
                    _response = 10;
                }
               
            }
        }
    }
}
