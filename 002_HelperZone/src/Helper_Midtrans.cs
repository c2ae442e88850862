/*
 * Holds the fixed settings, endpoint URLs, status codes, JSON key names and voucher catalogue used
 * to talk to the Midtrans payment API, plus small classes that each render one JSON member for a
 * charge or Snap request. The static fields of HelperMidtrans are set once, in textual order, when
 * the type is first used, so the chosen target URL decides which server key and endpoint strings
 * every later field holds. Each payment or detail class takes its values in the constructor and
 * exposes them read-only; its toJSONText returns a bare "key":{...} or "key":[...] member, not a
 * full object. A caller must join these fragments with commas and wrap them in braces to build a
 * request body.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Collections.Generic;

namespace HelperZone
{
    /// <summary>
    /// Static configuration and lookups shared by the request classes below; it has no instance
    /// state.
    /// </summary>
    public class HelperMidtrans
    {
        /// <summary>
        /// Sandbox and production base URLs for the core API and for Snap; only the CURRENT_ fields
        /// decide which pair is actually used.
        /// </summary>
        public static String TARGET_URL_DEVELOPMENT = "https://api.sandbox.midtrans.com/v2";
        public static String TARGET_URL_PRODUCTION = "https://api.midtrans.com/v2";
        public static String SNAP_URL_DEVELOPMENT = "https://app.sandbox.midtrans.com/snap/v1";
        public static String SNAP_URL_PRODUCTION = "https://app.midtrans.com/snap/v1";
        /// <summary>
        /// The server key and every endpoint string below are derived from this value once, during
        /// type initialization, so assigning it later at run time leaves those derived fields
        /// pointing at the old environment.
        /// </summary>
        public static String CURRENT_TARGET_URL_SYSTEM = TARGET_URL_PRODUCTION;
        public static String CURRENT_SNAP_URL_SYSTEM = SNAP_URL_PRODUCTION;
        /// <summary>
        /// Year, month, day, hour, minute and second without zero padding;
        /// midtransExpiryObject.toJSONText builds its start_time in this same unpadded shape.
        /// </summary>
        public static String MIDTRANS_TOKEN_DATETIME_FORMAT = "yyyy-M-d H:m:s";
        /// <summary>
        /// Status codes are kept as strings so they can be compared directly with the text of the
        /// status_code member in a response.
        /// </summary>
        public static String STATUS_CODE_OK_RESPONDED = "200";
        public static String STATUS_CODE_PENDING = "201";
        public static String STATUS_CODE_DENY = "202"; // ditolak pembayaran kartunya (ditolak)
        public static String STATUS_CODE_MOVED = "300";
        public static String STATUS_CODE_BAD_REQUEST_DATA = "400"; // datanya salah, dan tidak memenuhi validator yang dibutuhkan.
        public static String STATUS_CODE_KEY_ERROR = "401"; // key API (server_key salah), algoritma kurang cocok, dan ubah kurang tepat
        public static String STATUS_CODE_NO_ACCESS = "402"; // saat mencoba mengakses data yang memang harus terproteksi
        public static String STATUS_CODE_NO_DATA_FOUND = "404"; // order_id not found pada saat get status / approve / cancel / expiry
        public static String STATUS_CODE_ORDER_HAS_EXPIRED = "407";
        public static String STATUS_CODE_ORDER_CAN_NOT_BE_CHANGED = "412";
        /// <summary>
        /// Prefix that, joined with a voucher order id prefix, forms the keys of
        /// MIDTRANS_MAP_VOUCHER_ID_TO_ITEM_OBJECT.
        /// </summary>
        public static String PREFIX_TRANSACTION_ID_MIDTRANS = "MT-";
        public static String SERVER_CODE_DEVELOPMENT = "<DEVELOPMENT_SERVER_KEY>";
        /// <summary>
        /// Encodes the key followed by a colon as UTF-8 and then Base64, the form HTTP Basic
        /// authentication uses for a user name with an empty password.
        /// </summary>
        public static String SERVER_CODE_DEVELOPMENT_B64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(SERVER_CODE_DEVELOPMENT + ":"));
        public static String SERVER_CODE_PRODUCTION = "<PRODUCTION_SERVER_KEY>";
        public static String SERVER_CODE_PRODUCTION_B64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(SERVER_CODE_PRODUCTION + ":"));
        /// <summary>
        /// Picks the development key only when the target URL equals the sandbox URL; any other
        /// value, including a custom URL, selects production.
        /// </summary>
        public static String CURRENT_SERVER_CODE_SYSTEM = (CURRENT_TARGET_URL_SYSTEM == TARGET_URL_DEVELOPMENT) ? SERVER_CODE_DEVELOPMENT : SERVER_CODE_PRODUCTION;
        public static String CURRENT_SERVER_CODE_SYSTEM_B64 = (CURRENT_TARGET_URL_SYSTEM == TARGET_URL_DEVELOPMENT) ? SERVER_CODE_DEVELOPMENT_B64 : SERVER_CODE_PRODUCTION_B64;
        /// <summary>
        /// Complete endpoint URLs, fixed at type initialization from the current target and Snap
        /// base URLs.
        /// </summary>
        public static String API_MIDTRANS_TOKEN_GET = CURRENT_TARGET_URL_SYSTEM + "/token";
        public static String API_MIDTRANS_CHARGE_POST = CURRENT_TARGET_URL_SYSTEM + "/charge";
        public static String API_MIDTRANS_CAPTURE_POST = CURRENT_TARGET_URL_SYSTEM + "/capture";
        public static String API_MIDTRANS_SNAP_INIT_TOKEN = CURRENT_SNAP_URL_SYSTEM + "/transactions";
        /// <summary>
        /// Each of these four templates keeps a {0} placeholder that the getMidtrans_url_ methods
        /// fill with an order id.
        /// </summary>
        public static String API_MIDTRANS_APPROVE_ORDER_POST = CURRENT_TARGET_URL_SYSTEM + "/{0}/approve";
        public static String API_MIDTRANS_CANCEL_ORDER_POST = CURRENT_TARGET_URL_SYSTEM + "/{0}/cancel";
        public static String API_MIDTRANS_SET_EXPIRE_ORDER_POST = CURRENT_TARGET_URL_SYSTEM + "/{0}/expire";
        public static String API_MIDTRANS_ORDER_STATUS_GET = CURRENT_TARGET_URL_SYSTEM + "/{0}/status";
        /// <summary>
        /// Values for the payment_type member of a charge request.
        /// </summary>
        public static String MIDTRANS_TRANSACTION_TYPE_INDICECT_SNAP_API = "snap_api";
        public static String MIDTRANS_TRANSACTION_TYPE_BANK_TRANSFER = "bank_transfer";
        public static String MIDTRANS_TRANSACTION_TYPE_MANDIRI_ECHANNEL = "echannel";
        public static String MIDTRANS_TRANSACTION_TYPE_IBANK_BCA_KLIKPAY = "bca_klikpay";
        public static String MIDTRANS_TRANSACTION_TYPE_IBANK_KLIKBCA = "bca_klikbca";
        public static String MIDTRANS_TRANSACTION_TYPE_MANDIRI_CLICKPAY = "mandiri_clickpay";
        public static String MIDTRANS_TRANSACTION_TYPE_BRI_EPAY = "bri_epay";
        public static String MIDTRANS_TRANSACTION_TYPE_CIMB_CLICKS = "cimb_clicks";
        public static String MIDTRANS_TRANSACTION_TYPE_TELKOMSEL_CASH = "telkomsel_cash";
        public static String MIDTRANS_TRANSACTION_TYPE_XL_TUNAI = "xl_tunai";
        public static String MIDTRANS_TRANSACTION_TYPE_INDOSAT_DOMPETKU = "indosat_dompetku";
        public static String MIDTRANS_TRANSACTION_TYPE_MANDIRI_ECASH = "mandiri_ecash";
        public static String MIDTRANS_TRANSACTION_TYPE_CONVENIENCE_STORE = "cstore";
        /// <summary>
        /// The only three bank codes midtransBankTransfer accepts; comparison is exact and
        /// case-sensitive.
        /// </summary>
        public static String MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_PERMATA = "permata";
        public static String MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_BCA = "bca";
        public static String MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_BII = "bii";
        public static String MIDTRANS_TRANSACTION_TYPE_CONVENIENCE_STORE_INDOMARET = "Indomaret";
        /// <summary>
        /// Values the transaction_status member of a response can be compared against.
        /// </summary>
        public static String MIDTRANS_TRANSACTION_STATUS_CHARGED = "settlement";
        public static String MIDTRANS_TRANSACTION_STATUS_WAITING_FOR_PAYMENT = "pending";
        public static String MIDTRANS_TRANSACTION_STATUS_CANCELED = "cancel";
        public static String MIDTRANS_TRANSACTION_STATUS_DENIED = "deny";
        public static String MIDTRANS_TRANSACTION_STATUS_FAILURE = "failure";
        public static String MIDTRANS_TRANSACTION_STATUS_EXPIRED_UNPAID = "expire";
        /// <summary>
        /// Member names to read from response JSON.
        /// </summary>
        public static String MIDTRANS_JSON_KEY_STATUS = "status_code";
        public static String MIDTRANS_JSON_KEY_MESSAGE = "status_message";
        public static String MIDTRANS_JSON_KEY_TRANSACTION_ID = "transaction_id";
        public static String MIDTRANS_JSON_KEY_MASKED_CARD = "masked_card";
        public static String MIDTRANS_JSON_KEY_ORDER_ID = "order_id";
        public static String MIDTRANS_JSON_KEY_PAYMENT_TYPE = "payment_type";
        public static String MIDTRANS_JSON_KEY_TRANSACTION_TIME = "transaction_time";
        public static String MIDTRANS_JSON_KEY_TRANSACTION_STATUS = "transaction_status";
        public static String MIDTRANS_JSON_KEY_FRAUD_STATUS = "fraud_status";
        public static String MIDTRANS_JSON_KEY_APPROVAL_CODE = "approval_code";
        public static String MIDTRANS_JSON_KEY_SIGNATURE = "signature_key";
        public static String MIDTRANS_JSON_KEY_BANK = "bank";
        public static String MIDTRANS_JSON_KEY_AMMOUNT = "gross_amount";
        public static String MIDTRANS_JSON_KEY_PERMATA_VA = "permata_va_number";
        public static String MIDTRANS_JSON_KEY_MANDIRI_ECHANNEL_BILL_KEY = "bill_key";
        public static String MIDTRANS_JSON_KEY_MANDIRI_ECHANNEL_BILL_CODE = "biller_code";
        public static String MIDTRANS_JSON_KEY_REDIRECT_URL = "redirect_url";
        public static String MIDTRANS_JSON_KEY_XL_ORDER_ID = "xl_tunai_order_id";
        public static String MIDTRANS_JSON_KEY_XL_MERCHANT_ID = "xl_tunai_merchant_id";
        public static String MIDTRANS_JSON_KEY_SNAP_TOKEN = "token";
        /// <summary>
        /// The only three units midtransExpiryObject accepts; "Day" or "DAY" would be rejected.
        /// </summary>
        public static String MIDTRANS_EXPIRY_UNIT_DAY = "day";
        public static String MIDTRANS_EXPIRY_UNIT_MINUTE = "minute";
        public static String MIDTRANS_EXPIRY_UNIT_HOUR = "hour";
        /// <summary>
        /// Must stay below the unit fields: static initializers run top to bottom, and if this came
        /// first the units would still be null, the constructor would throw "Invalid unit", and the
        /// whole type would fail to initialize.
        /// </summary>
        public static midtransExpiryObject MIDTRANS_EXPIRY_1_DAY = new midtransExpiryObject(1, MIDTRANS_EXPIRY_UNIT_DAY);
        /// <summary>
        /// A member fragment with a leading line break and a trailing comma, so it can only be
        /// spliced into an object where another member follows it. Some names in the list, such as
        /// permata_va or bca_va, are not among the payment type fields above.
        /// </summary>
        public static String MIDTRANS_SNAP_ENABLE_PAYMENT = "\r\n            \"enabled_payments\": [\"mandiri_clickpay\", \"cimb_clicks\", \"bca_klikbca\", \"bca_klikpay\", \"bri_epay\", \"telkomsel_cash\", \"echannel\",\r\n            \"xl_tunai\", \"indosat_dompetku\", \"mandiri_ecash\", \"permata_va\", \"bca_va\", \"other_va\", \"kioson\", \"indomaret\"],\r\n            ";
        /// <summary>
        /// Constructor order is id, price, quantity, point, then texts, so this item costs 29000
        /// and carries 20000 points; the other three follow the same pattern.
        /// </summary>
        public static midtransVoucherItem MIDTRANS_VOUCHER_ITEM_20K = new midtransVoucherItem("midtrans_voucher_20k", 29000, 1, 20000, "Voucher Dratalin 20.000", "Voucher Dratalin 20.000", "Voucher Dratalin", "Dratalin");
        public static midtransVoucherItem MIDTRANS_VOUCHER_ITEM_50K = new midtransVoucherItem("midtrans_voucher_50k", 62000, 1, 50000, "Voucher Dratalin 50.000", "Voucher Dratalin 50.000", "Voucher Dratalin", "Dratalin");
        public static midtransVoucherItem MIDTRANS_VOUCHER_ITEM_100K = new midtransVoucherItem("midtrans_voucher_100k", 118000, 1, 100000, "Voucher Dratalin 100.000", "Voucher Dratalin 100.000", "Voucher Dratalin", "Dratalin");
        public static midtransVoucherItem MIDTRANS_VOUCHER_ITEM_200K = new midtransVoucherItem("midtrans_voucher_200k", 229000, 1, 200000, "Voucher Dratalin 200.000", "Voucher Dratalin 200.000", "Voucher Dratalin", "Dratalin");
        /// <summary>
        /// Repeats the prices given to the item objects, keyed by the same ids with case ignored; a
        /// price change must be made in both places to keep them in step.
        /// </summary>
        public static IDictionary<String, long> MIDTRANS_VOUCHER_PRICE_MAP = new Dictionary<String, long>(StringComparer.CurrentCultureIgnoreCase)
        {
            { "midtrans_voucher_20k", 29000 },
            { "midtrans_voucher_50k", 62000 },
            { "midtrans_voucher_100k", 118000 },
            { "midtrans_voucher_200k", 229000 }
        };
        /// <summary>
        /// Each voucher order prefix is four characters, which together with the three-character
        /// transaction prefix gives the seven-character keys used below.
        /// </summary>
        public static String MIDTRANS_VOUCHER_ORDER_ID_20K = "V02-";
        public static String MIDTRANS_VOUCHER_ORDER_ID_50K = "V05-";
        public static String MIDTRANS_VOUCHER_ORDER_ID_100K = "V10-";
        public static String MIDTRANS_VOUCHER_ORDER_ID_200K = "V20-";
        /// <summary>
        /// Maps a voucher item id to its order id prefix, ignoring case.
        /// </summary>
        public static IDictionary<String, string> MIDTRANS_VOUCHER_ORDER_ID_MAP = new Dictionary<String, string>(StringComparer.CurrentCultureIgnoreCase)
        {
            { "midtrans_voucher_20k", MIDTRANS_VOUCHER_ORDER_ID_20K },
            { "midtrans_voucher_50k", MIDTRANS_VOUCHER_ORDER_ID_50K },
            { "midtrans_voucher_100k", MIDTRANS_VOUCHER_ORDER_ID_100K },
            { "midtrans_voucher_200k", MIDTRANS_VOUCHER_ORDER_ID_200K }
        };
        /// <summary>
        /// Keys are the two prefixes joined, for example "MT-" + "V02-" = "MT-V02-", which is
        /// exactly seven characters.
        /// </summary>
        public static IDictionary<String, midtransVoucherItem> MIDTRANS_MAP_VOUCHER_ID_TO_ITEM_OBJECT = new Dictionary<String, midtransVoucherItem>(StringComparer.CurrentCultureIgnoreCase)
        {
            { PREFIX_TRANSACTION_ID_MIDTRANS + MIDTRANS_VOUCHER_ORDER_ID_20K, MIDTRANS_VOUCHER_ITEM_20K },
            { PREFIX_TRANSACTION_ID_MIDTRANS + MIDTRANS_VOUCHER_ORDER_ID_50K, MIDTRANS_VOUCHER_ITEM_50K },
            { PREFIX_TRANSACTION_ID_MIDTRANS + MIDTRANS_VOUCHER_ORDER_ID_100K, MIDTRANS_VOUCHER_ITEM_100K },
            { PREFIX_TRANSACTION_ID_MIDTRANS + MIDTRANS_VOUCHER_ORDER_ID_200K, MIDTRANS_VOUCHER_ITEM_200K }
        };

        /// <summary>
        /// Fills the placeholder, for example order id "MT-V02-1" gives the target URL followed by
        /// "/MT-V02-1/approve"; the id is inserted as given, without URL encoding.
        /// </summary>
        public static String getMidtrans_url_approve_order(String order_id)
        {
            return String.Format(API_MIDTRANS_APPROVE_ORDER_POST, order_id);
        }
        public static String getMidtrans_url_cancel_order(String order_id)
        {
            return String.Format(API_MIDTRANS_CANCEL_ORDER_POST, order_id);
        }
        public static String getMidtrans_url_set_expire_order(String order_id)
        {
            return String.Format(API_MIDTRANS_SET_EXPIRE_ORDER_POST, order_id);
        }
        public static String getMidtrans_url_status_order(String order_id)
        {
            return String.Format(API_MIDTRANS_ORDER_STATUS_GET, order_id);
        }
        /// <summary>
        /// Recovers the voucher bought in an order from the first seven characters of its order id.
        /// </summary>
        public static midtransVoucherItem getMidtrans_purchase_item_from_order_id(String order_id)
        {
            midtransVoucherItem obj_item = null;

            // The order id must be at least seven characters long, or Substring throws; for
            // "MT-V10-9876" this yields "MT-V10-".
            string order_id_without_type = order_id.Substring(0, 7);

            // The map ignores case, so the upper-casing does not change which keys match;
            // "mt-v10-" and "MT-V10-" both find the 100K item.
            if (MIDTRANS_MAP_VOUCHER_ID_TO_ITEM_OBJECT.ContainsKey(order_id_without_type.ToUpper()))
            {
                obj_item = MIDTRANS_MAP_VOUCHER_ID_TO_ITEM_OBJECT[order_id_without_type.ToUpper()];
            }
            // Returns null when the prefix matches no voucher, so callers must check before using
            // the item.
            return obj_item;
        }
    }

    /// <summary>
    /// Renders the expiry member of a request: a duration and unit fixed at construction and a
    /// start time taken when the JSON is produced.
    /// </summary>
    public class midtransExpiryObject
    {
        private String _start_time = "";
        private int _duration = 1;
        private String _unit = HelperMidtrans.MIDTRANS_EXPIRY_UNIT_DAY;

        /// <summary>
        /// Throws a plain Exception when the unit is not exactly one of day, hour or minute; the
        /// duration is not checked, so zero or negative values pass through.
        /// </summary>
        public midtransExpiryObject(int duration, String unit)
        {
            if (unit != HelperMidtrans.MIDTRANS_EXPIRY_UNIT_DAY
                && unit != HelperMidtrans.MIDTRANS_EXPIRY_UNIT_HOUR
                && unit != HelperMidtrans.MIDTRANS_EXPIRY_UNIT_MINUTE)
            {
                throw new Exception("Invalid unit");
            }
            _unit = unit;
            _duration = duration;
        }

        /// <summary>
        /// Each call rereads the clock and overwrites _start_time, so two calls on the same object
        /// can give different start times.
        /// </summary>
        public String toJSONText()
        {
            DateTime now = DateTime.Now;
            // Uses local machine time with a fixed +0700 suffix; a time of 9:05:03 is written as
            // "9:5:3", because no part is zero-padded.
            _start_time = now.Year.ToString() + "-" + now.Month.ToString() + "-" + now.Day.ToString() + " " + now.Hour.ToString() + ":" + now.Minute.ToString() + ":" + now.Second.ToString() + " +0700";
            return @"""expiry"":{""start_time"":""" + _start_time + @""",""unit"":""" + _unit + @""",""duration"":" + _duration.ToString() + "}";
        }
    }
    /// <summary>
    /// Holds the order id and gross amount for the transaction_details member; both are fixed at
    /// construction.
    /// </summary>
    public class midtransTransactionDetail
    {
        private String _order_id;
        private long _gross_amount;

        public String orderId
        {
            get
            {
                return _order_id;
            }
        }
        public long grossAmount
        {
            get
            {
                return _gross_amount;
            }
        }
        public midtransTransactionDetail(String order_id, long gross_amount)
        {
            _order_id = order_id;
            _gross_amount = gross_amount;
        }
        public String toJSONText()
        {
            // JsonConvert.ToString quotes and escapes the order id, while the amount is written as
            // a bare integer.
            return @"""transaction_details"":{""order_id"":" + JsonConvert.ToString(_order_id) + @",""gross_amount"":" + _gross_amount.ToString() + "}";
        }
    }

    /// <summary>
    /// Renders the bank_transfer member for one of the three allowed bank codes.
    /// </summary>
    public class midtransBankTransfer
    {
        private String _bank;
        public String bank
        {
            get
            {
                return _bank;
            }
        }
        /// <summary>
        /// Throws a plain Exception for any bank code other than permata, bca or bii, compared
        /// exactly and case-sensitively.
        /// </summary>
        public midtransBankTransfer(String bank)
        {
            if (bank != HelperMidtrans.MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_PERMATA
                && bank != HelperMidtrans.MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_BCA
                && bank != HelperMidtrans.MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_BII)
            {
                throw new Exception("Invalid bank");
            }
            _bank = bank;
        }
        public String toJSONText()
        {
            // The bank code is written without escaping; the constructor restricts it to the three
            // fixed codes.
            return @"""bank_transfer"":{""bank"":""" + _bank + @"""}";
        }
    }

    /// <summary>
    /// One purchasable voucher with its price, quantity, points and descriptive texts, rendered as
    /// the item_details array.
    /// </summary>
    public class midtransVoucherItem
    {
        private String _id;
        private long _price;
        private int _quantity;
        private String _item_name;
        private String _brand;
        private String _category;
        private String _merchant_name;

        /// <summary>
        /// Kept on the object and exposed by the point property, but not written by toJSONText.
        /// </summary>
        private long _point;
        public String id
        {
            get
            {
                return _id;
            }
        }
        public long price
        {
            get
            {
                return _price;
            }
        }
        public int quantity
        {
            get
            {
                return _quantity;
            }
        }
        public String item_name
        {
            get
            {
                return _item_name;
            }
        }
        public String brand
        {
            get
            {
                return _brand;
            }
        }
        public String category
        {
            get
            {
                return _category;
            }
        }
        public String merchant_name
        {
            get
            {
                return _merchant_name;
            }
        }
        public long point
        {
            get
            {
                return _point;
            }
        }
        /// <summary>
        /// Note that point sits between quantity and item_name in the parameter list, so swapping
        /// the two numbers would change the charged price.
        /// </summary>
        public midtransVoucherItem(String ident, long price, int quantity, long point, String item_name, String brand, String category, String merchant_name)
        {
            _id = ident;
            _price = price;
            _quantity = quantity;
            _point = point;
            _item_name = item_name;
            _brand = brand;
            _category = category;
            _merchant_name = merchant_name;
        }
        public String toJSONText()
        {
            // The fragment is an array holding a single object, so it describes one item. Text values
            // are escaped and numbers are written bare.
            return @"""item_details"":[{""id"":" + JsonConvert.ToString(_id) + @",""price"":" + _price.ToString() + @",""quantity"":" + _quantity.ToString() + @",""name"":" + JsonConvert.ToString(_item_name) + @",""brand"":" + JsonConvert.ToString(_brand) + @",""category"":" + JsonConvert.ToString(_category) + @",""merchant_name"":" + JsonConvert.ToString(_merchant_name) + "}]";
        }
    }
    /// <summary>
    /// Renders customer_details from an optional first name and email, both defaulting to empty
    /// strings.
    /// </summary>
    public class midtransCustomerDetail
    {
        private String _first_name = "";
        private String _email = "";
        public String first_name
        {
            get
            {
                return _first_name;
            }
        }
        public String email
        {
            get
            {
                return _email;
            }
        }
        public midtransCustomerDetail(String name = "", String email = "")
        {
            _first_name = name;
            _email = email;
        }
        public String toJSONText()
        {
            // Both values must be non-empty for them to be written; if either is empty the member
            // is sent as an empty object and the other value is dropped as well.
            if (_first_name != "" && _email != "")
            {
                return @"""customer_details"":{""first_name"":" + JsonConvert.ToString(_first_name) + @",""email"":" + JsonConvert.ToString(_email) + "}";
            }
            return @"""customer_details"":{ }";
        }
    }
    /// <summary>
    /// Renders the echannel member from two descriptive texts.
    /// </summary>
    public class midtransMandiriEchannel
    {
        private String _bill_info_key_1 = "";
        private String _bill_info_value_1 = "";
        public String bill_info_key_1
        {
            get
            {
                return _bill_info_key_1;
            }
        }
        public String bill_info_value_1
        {
            get
            {
                return _bill_info_value_1;
            }
        }
        public midtransMandiriEchannel(String purpose, String value)
        {
            _bill_info_key_1 = purpose;
            _bill_info_value_1 = value;
        }
        public String toJSONText()
        {
            // The constructor's purpose text goes out as bill_info1 and its value text as
            // bill_info2.
            return @"""echannel"":{""bill_info1"":" + JsonConvert.ToString(_bill_info_key_1) + @",""bill_info2"":" + JsonConvert.ToString(_bill_info_value_1) + "}";
        }
    }

    /// <summary>
    /// Renders the bca_klikpay member; the type is always 1 because nothing can change it after the
    /// field initializer.
    /// </summary>
    public class midtransBCAKlikpay
    {
        private int _payment_type = 1;
        private String _description = "";
        public int payment_type
        {
            get
            {
                return _payment_type;
            }
        }
        public String description
        {
            get
            {
                return _description;
            }
        }
        public midtransBCAKlikpay(String description)
        {
            _description = description;
        }
        public String toJSONText()
        {
            // The type is written as a bare number and the description as an escaped JSON string.
            return @"""bca_klikpay"": {""type"": " + _payment_type.ToString() + @",""description"": " + JsonConvert.ToString(_description) + "}";
        }
    }
    /// <summary>
    /// Renders the bca_klikbca member from a user id and a description, both escaped when written.
    /// </summary>
    public class midtransKlikBCA
    {
        private String _user_id = "";
        private String _description = "";
        public String user_id
        {
            get
            {
                return _user_id;
            }
        }
        public String description
        {
            get
            {
                return _description;
            }
        }
        public midtransKlikBCA(String user_id, String description)
        {
            _user_id = user_id;
            _description = description;
        }
        public String toJSONText()
        {
            return @"""bca_klikbca"": {""user_id"":" + JsonConvert.ToString(_user_id) + @",""description"": " + JsonConvert.ToString(_description) + "}";
        }
    }
    /// <summary>
    /// Renders the mandiri_clickpay member, deriving input1 from the card number and taking the
    /// other inputs as given.
    /// </summary>
    public class midtransMandiriClickpay
    {
        private String _card_number = "";
        private String _input1 = "";
        private String _input2 = "";
        private String _input3 = "";
        private String _token = "";
        public String card_number
        {
            get
            {
                return _card_number;
            }
        }
        public String input1
        {
            get
            {
                return _input1;
            }
        }
        public String input2
        {
            get
            {
                return _input2;
            }
        }
        public String input3
        {
            get
            {
                return _input3;
            }
        }
        public String token
        {
            get
            {
                return _token;
            }
        }
        public midtransMandiriClickpay(String card_number, String payment_amount, String random_number, String token)
        {
            _card_number = card_number;
            // Takes the last ten characters of the card number, so "1234567890123456" gives
            // "7890123456"; a card number shorter than ten characters makes Substring throw.
            _input1 = card_number.Substring(card_number.Length - 10);
            _input2 = payment_amount;
            _input3 = random_number;
            _token = token;
        }
        public String toJSONText()
        {
            // All five values, the amount in input2 included, are written as escaped JSON strings
            // rather than numbers.
            return @"""mandiri_clickpay"": {""card_number"":" + JsonConvert.ToString(_card_number) + @",""input1"": " + JsonConvert.ToString(_input1) + @",""input2"": " + JsonConvert.ToString(_input2) + @",""input3"": " + JsonConvert.ToString(_input3) + @",""token"": " + JsonConvert.ToString(_token) + "}";
        }
    }
    /// <summary>
    /// Renders the cimb_clicks member from a single escaped description.
    /// </summary>
    public class midtransCIMBClicks
    {
        private String _description;
        public String description
        {
            get
            {
                return _description;
            }
        }
        public midtransCIMBClicks(String description)
        {
            _description = description;
        }
        public String toJSONText()
        {
            return @"""cimb_clicks"": {""description"": " + JsonConvert.ToString(_description) + "}";
        }
    }
    /// <summary>
    /// Renders the telkomsel_cash member, writing the token under the customer key.
    /// </summary>
    public class midtransTelkomselCash
    {
        private String _customer_token;
        public String customer_token
        {
            get
            {
                return _customer_token;
            }
        }
        public midtransTelkomselCash(String customer_token)
        {
            _customer_token = customer_token;
        }
        public String toJSONText()
        {
            return @"""telkomsel_cash"": {""customer"": " + JsonConvert.ToString(_customer_token) + "}";
        }
    }
    /// <summary>
    /// Renders the mandiri_ecash member from a single escaped description.
    /// </summary>
    public class midtransMandiriEcash
    {
        private String _description;
        public String description
        {
            get
            {
                return _description;
            }
        }
        public midtransMandiriEcash(String description)
        {
            _description = description;
        }
        public String toJSONText()
        {
            return @"""mandiri_ecash"": {""description"": " + JsonConvert.ToString(_description) + "}";
        }
    }
    /// <summary>
    /// Renders the indosat_dompetku member from a phone number.
    /// </summary>
    public class midtransIndosatDompetku
    {
        private String _phone_number;
        public String phone_number
        {
            get
            {
                return _phone_number;
            }
        }
        public midtransIndosatDompetku(String phone_number)
        {
            _phone_number = phone_number;
        }
        public String toJSONText()
        {
            // The phone number is written under the msisdn key as an escaped string.
            return @"""indosat_dompetku"": {""msisdn"": " + JsonConvert.ToString(_phone_number) + "}";
        }
    }
}
