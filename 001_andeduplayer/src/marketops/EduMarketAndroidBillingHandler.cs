using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using System;
using System.Threading.Tasks;
namespace and_eduplayer.marketops
{
    public class EduMarketAndroidBillingHandlerV2 : IDisposable
    {
        private const string ISSUE_PURCHASES = "Purchases: Google Play billing stand-in, store vouchers, Midtrans stand-in, pending-purchase migration";

        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_FAILED = -1;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_CANCELED = 0;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY = 1;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_AND_CONSUMED = 2;
        public static int DRATALIN_GOOGLE_PURCHASE_VOUCHER_COMPLETED_ALL = 3;

        private MainActivity refMainActivity;
        private IInAppBilling billing;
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
            if (billingConnected)
            {
                await billing.DisconnectAsync();
                billingConnected = false;
            }
            if (reconnect)
                billingConnected = await billing.ConnectAsync();
        }

        public static void helperBuyVoucher(Activity activity, EduMarketAndroidBillingHandlerV2 handler, string productId)
        {
            throw new NotImplementedException(ISSUE_PURCHASES);
        }

        public static string helperGetAllProductJSON(Activity activity, EduMarketAndroidBillingHandlerV2 handler)
        {
            throw new NotImplementedException(ISSUE_PURCHASES);
        }

        public static void helperConfirmPendingPurchaseToDratalin(Activity activity, EduMarketAndroidBillingHandlerV2 handler, JArray purchases)
        {
            throw new NotImplementedException(ISSUE_PURCHASES);
        }

        public void Dispose()
        {
            refMainActivity = null;
            billing = null;
        }
    }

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
            PurchaseTime = Convert.ToInt64(jOb["purchaseTime"].Value<string>());
            PurchaseToken = jOb["purchaseToken"].Value<string>();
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
