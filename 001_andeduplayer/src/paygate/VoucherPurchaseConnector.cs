/*
 * Sells vouchers through Midtrans payment channels and reconciles those purchases, and Google Play
 * ones, with a backend and a local pending store. performPurchase charges through a per-channel
 * MidtransHandler call and classifies the gateway reply. It reports confirmed or pending payments
 * to the backend verify endpoint, which must echo a digest of the exact text sent, and saves
 * unfinished orders through DBManager. performCancelOrder, payPendingTransfer and
 * syncVoucherPurchase later reload those records, query the gateway with the stored raw response,
 * and then report, cancel, refresh or delete them. Every local record is keyed by
 * getAccountBoundVoucherPendingData, and results are hand-built JSON strings.
 */
namespace and_eduplayer.paygate
{
	using global::System;
	using global::System.Collections.Generic;
	using global::HelperZone;
	using global::and_eduplayer.managerdb;
	using static and_eduplayer.HelperAndroid;
	using global::System.Net.Http;
	using global::Newtonsoft.Json;
	using global::Newtonsoft.Json.Linq;
	using global::System.Globalization;
	using global::and_eduplayer.marketops;
	using global::Android.App;

	public class VoucherPurchaseConnector : IDisposable
	{
		/// <summary>
		/// The only gateway origin the methods recognise. Each method compares gatewayOrigin
		/// against it before picking a backend URL or building a result, so a new gateway would
		/// need each of those checks extended.
		/// </summary>
		public static string PAYMENT_GATEWAY_ORIGIN_MIDTRANS = "midtrans";

		/// <summary>
		/// Sent as the ops form value only by performCancelOrder, when it reports a cancellation to
		/// the verify endpoint.
		/// </summary>
		public static string SYNC_OPS_MODE_CANCEL = "cancel";

		/// <summary>
		/// Sent as the ops form value for every report that is not a cancellation. This covers
		/// settled or pending payments in performPurchase, the success notification and the
		/// need_sync retries in syncVoucherPurchase.
		/// </summary>
		public static string SYNC_OPS_MODE_STATUS_REPORT = "report";

		/// <summary>
		/// Snap channel key. performPurchase starts it with initSnapPurchase and returns a token
		/// without writing a local record. The gateway status checks in cancel, pay-assist and the
		/// first sync pass leave it out, but the final need_sync pass includes it.
		/// </summary>
		public static string PAYMENT_MIDTRANS_INDIRECT_SNAP_API = "midtrans_snap_api";

		/// <summary>
		/// Placeholder method_payment for results where the order's channel is not known, such as
		/// the default payPendingTransfer result.
		/// </summary>
		public static string PAYMENT_UNKNOWN = "unknown";

		/// <summary>
		/// The ten PAYMENT_MIDTRANS_VOUCHER_* keys below are the direct charge channels saved as a
		/// record's origin. Elsewhere they are compared with ==, which is ordinal and
		/// case-sensitive, unlike the lookups in the two maps.
		/// </summary>
		public static string PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER = "midtrans_bank_transfer";

		public static string PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL = "midtrans_echannel";

		public static string PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY = "midtrans_bca_klikpay";

		public static string PAYMENT_MIDTRANS_VOUCHER_KLIKBCA = "midtrans_bca_klikbca";

		public static string PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY = "midtrans_mandiri_clickpay";

		public static string PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY = "midtrans_bri_epay";

		public static string PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS = "midtrans_cimb_clicks";

		public static string PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH = "midtrans_telkomsel_cash";

		public static string PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI = "midtrans_xl_tunai";

		public static string PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU = "midtrans_indosat_dompetku";

		/// <summary>
		/// Google Play origin. performPurchase rejects it because it calls validatePaymentChannel
		/// with includeGoogle false. This class never saves such records; syncVoucherPurchase only
		/// forwards them to the bulk sync and the billing handler.
		/// </summary>
		public static string PAYMENT_GOOGLE_PLAY = "google_play";

		/// <summary>
		/// Maps each app channel key to the gateway's transaction type string: the ten direct
		/// channels and Snap, with no Google Play entry. The comparer ignores case under the
		/// current culture, so "MIDTRANS_ECHANNEL" finds the same entry as "midtrans_echannel".
		/// </summary>
		public static IDictionary<string, string> MAP_UNIVERSAL_PAYMENT_TO_RIIL_ITEM = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
		{
			{
				PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_BANK_TRANSFER
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_MANDIRI_ECHANNEL
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_IBANK_BCA_KLIKPAY
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_KLIKBCA,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_IBANK_KLIKBCA
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_MANDIRI_CLICKPAY
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_BRI_EPAY
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_CIMB_CLICKS
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_TELKOMSEL_CASH
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_XL_TUNAI
			},
			{
				PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_INDOSAT_DOMPETKU
			},
			{
				PAYMENT_MIDTRANS_INDIRECT_SNAP_API,
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_INDICECT_SNAP_API
			}
		};

		/// <summary>
		/// Inverse of the map above. syncVoucherPurchase uses it to turn the payment_type of an
		/// order returned by the backend into the channel key stored as origin. A payment_type with
		/// no entry makes the indexer throw KeyNotFoundException.
		/// </summary>
		public static IDictionary<string, string> MAP_MIDTRANS_PAYMENT_CHANNEL_TO_UNIVERSAL_PAYMENT = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
		{
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_BANK_TRANSFER,
				PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_MANDIRI_ECHANNEL,
				PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_IBANK_BCA_KLIKPAY,
				PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_IBANK_KLIKBCA,
				PAYMENT_MIDTRANS_VOUCHER_KLIKBCA
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_MANDIRI_CLICKPAY,
				PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_BRI_EPAY,
				PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_CIMB_CLICKS,
				PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_TELKOMSEL_CASH,
				PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_XL_TUNAI,
				PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_INDOSAT_DOMPETKU,
				PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU
			},
			{
				HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_INDICECT_SNAP_API,
				PAYMENT_MIDTRANS_INDIRECT_SNAP_API
			}
		};

		/// <summary>
		/// The four voucher kinds a request may name. validateVoucherItemKind accepts exactly
		/// these. Both purchase methods map each one to the HelperMidtrans voucher item that
		/// supplies name, price and points.
		/// </summary>
		public static string VOUCHER_DRATALIN_MIDTRANS_20K = "midtrans_voucher_20k";

		public static string VOUCHER_DRATALIN_MIDTRANS_50K = "midtrans_voucher_50k";

		public static string VOUCHER_DRATALIN_MIDTRANS_100K = "midtrans_voucher_100k";

		public static string VOUCHER_DRATALIN_MIDTRANS_200K = "midtrans_voucher_200k";

		/// <summary>
		/// Status of a started Snap payment. Only performPurchase returns it, and this class never
		/// stores it locally.
		/// </summary>
		public static string STATUS_PAYMENT_INDIRECT = "indirect_init";

		/// <summary>
		/// Local status for a Google Play record not yet consumed. syncVoucherPurchase rewrites it
		/// to the billing handler's buy-only code before forwarding the record.
		/// </summary>
		public static string STATUS_UNCONFIRMED_NEED_CONSUME_BEFORE_SYNC = "need_consume";

		/// <summary>
		/// Set when the gateway charged the payment but the backend report failed. The order is
		/// then saved locally, and the last pass of syncVoucherPurchase retries the report and
		/// deletes the record once it is verified. On Google Play records it is rewritten to the
		/// bought-and-consumed code.
		/// </summary>
		public static string STATUS_UNCONFIRMED_NEED_SYNC = "need_sync";

		/// <summary>
		/// The gateway accepted the order and awaits payment. performPurchase saves it only after
		/// the backend acknowledged it. The first sync pass keeps such records while the gateway
		/// still reports waiting or charged.
		/// </summary>
		public static string STATUS_UNCONFIRMED_PENDING = "pending";

		/// <summary>
		/// Returned by payPendingTransfer when the gateway reports the order expired unpaid.
		/// </summary>
		public static string STATUS_UNCONFIRMED_EXPIRED = "expired";

		/// <summary>
		/// Fallback for a gateway reply that matches none of the known status code and transaction
		/// status pairs.
		/// </summary>
		public static string STATUS_UNCONFIRMED_INVALID = "invalid";

		/// <summary>
		/// Payment charged at the gateway. performPurchase returns it only after the backend
		/// verified the report.
		/// </summary>
		public static string STATUS_PAYMENT_CONFIRMED = "completed";

		/// <summary>
		/// Used by payPendingTransfer for a failure transaction status, and by the sync pass for a
		/// deny pair that performPurchase would call denied.
		/// </summary>
		public static string STATUS_PAYMENT_FAILED = "failed";

		public static string STATUS_PAYMENT_ERROR = "error";

		public static string STATUS_PAYMENT_CANCELED = "canceled";

		/// <summary>
		/// Returned by performPurchase for a deny code paired with a denied status, and by
		/// payPendingTransfer for a denied transaction.
		/// </summary>
		public static string STATUS_PAYMENT_DENIED = "denied";

		/// <summary>
		/// Put in redirect_url_exist of a Snap result instead of a URL. The Snap token itself
		/// travels in server_response_data.
		/// </summary>
		public static string REDIRECT_CONSTANT_MIDTRANS_SNAP_API = "url_midtrans_snap";

		/// <summary>
		/// Supplies the account id (sent as the email field and used in customer details), the
		/// account name and the account token for every gateway and backend call.
		/// </summary>
		private ConfigBase refConfigBase;

		/// <summary>
		/// Local pending-purchase store. Every read, save and delete passes the key from
		/// getAccountBoundVoucherPendingData.
		/// </summary>
		private DBManager refDBManager;

		/// <summary>
		/// Phrase table read through HelperLangpack.getLangPhrase, both for error messages in
		/// results and for the purchase descriptions some channels receive.
		/// </summary>
		private Dictionary<string, string> refLangPack;

		/// <summary>
		/// Sent with every backend request as the language parameter.
		/// </summary>
		private string languageID;

		/// <summary>
		/// Used only at the end of syncVoucherPurchase, together with refMainActivity, to reload
		/// Google products and confirm Google Play purchases.
		/// </summary>
		private EduMarketAndroidBillingHandlerV2 refGoogleBillingHandler;

		private Activity refMainActivity;

		/// <summary>
		/// Only stores references and checks nothing. A null argument first shows up as an
		/// exception in whichever method uses it.
		/// </summary>
		public VoucherPurchaseConnector(ConfigBase config, DBManager bossDB, Dictionary<string, string> langpack, string lang, EduMarketAndroidBillingHandlerV2 googleHandler, Activity mainActivity)
		{
			this.refConfigBase = config;
			this.refDBManager = bossDB;
			this.refLangPack = langpack;
			this.languageID = lang;
			this.refMainActivity = mainActivity;
			this.refGoogleBillingHandler = googleHandler;
		}

		/// <summary>
		/// Builds the key that ties local pending records to the current account: hashSHA1 of the
		/// account id followed by hashMD5 of the reversed id. For an id "ab", hashSHA1 receives
		/// "ab" plus hashMD5("ba"). The key is recomputed on each call, so records saved under an
		/// earlier accountAttrId do not match a new one.
		/// </summary>
		public string getAccountBoundVoucherPendingData()
		{
			return HelperAndroid.HelperCrypto.hashSHA1(this.refConfigBase.edumarketConfig.accountAttrId + HelperAndroid.HelperCrypto.hashMD5(HelperGeneral.Reverse(this.refConfigBase.edumarketConfig.accountAttrId)));
		}

		/// <summary>
		/// Checks that channels needing user input carry it in extra_data. KlikBCA needs
		/// klikbca_user_id, Mandiri Clickpay needs a non-empty card, random or token, Telkomsel
		/// Cash needs tcash_token and Indosat Dompetku needs isat_phone. Every other channel passes
		/// without touching dictExtra. A missing key, or a null dictExtra, throws inside the try
		/// and gives false.
		/// </summary>
		private bool validateExtraDataDict(string paymentChannel, JObject dictExtra)
		{
			bool isValid = false;
			if (paymentChannel == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA)
			{
				try
				{
					if (((IEnumerable<JToken>)dictExtra["klikbca_user_id"]).Value<string>() != "")
					{
						isValid = true;
					}
				}
				catch (Exception)
				{
					isValid = false;
				}
			}
			else if (paymentChannel == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY)
			{
				try
				{
					// The three fields are read left to right, and || stops at the first non-empty
					// one. So a non-empty card returns true without reading random or token, while
					// an empty card with no random key throws and gives false.
					if (((IEnumerable<JToken>)dictExtra["mandiri_clickpay_card"]).Value<string>() != "" || ((IEnumerable<JToken>)dictExtra["mandiri_clickpay_random"]).Value<string>() != "" || ((IEnumerable<JToken>)dictExtra["mandiri_clickpay_token"]).Value<string>() != "")
					{
						isValid = true;
					}
				}
				catch (Exception)
				{
					isValid = false;
				}
			}
			else if (paymentChannel == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH)
			{
				try
				{
					if (((IEnumerable<JToken>)dictExtra["tcash_token"]).Value<string>() != "")
					{
						isValid = true;
					}
				}
				catch (Exception)
				{
					isValid = false;
				}
			}
			else if (paymentChannel == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU)
			{
				try
				{
					if (((IEnumerable<JToken>)dictExtra["isat_phone"]).Value<string>() != "")
					{
						isValid = true;
					}
				}
				catch (Exception)
				{
					isValid = false;
				}
			}
			else
			{
				isValid = true;
			}
			return isValid;
		}

		/// <summary>
		/// Accepts the eleven Midtrans keys (ten direct channels plus Snap), and Google Play only
		/// when includeGoogle is true. Matching is exact and case-sensitive, so "Midtrans_echannel"
		/// is rejected even though the maps would find it.
		/// </summary>
		private bool validatePaymentChannel(string paymentChannel, bool includeGoogle)
		{
			bool isValid = false;
			if (paymentChannel == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI || paymentChannel == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU || paymentChannel == PAYMENT_GOOGLE_PLAY || paymentChannel == PAYMENT_MIDTRANS_INDIRECT_SNAP_API)
			{
				// The non-short-circuit & gives the same result as && here. Google Play passes
				// only with includeGoogle; any other listed key passes unconditionally.
				if (paymentChannel == PAYMENT_GOOGLE_PLAY & includeGoogle)
				{
					isValid = true;
				}
				else if (paymentChannel != PAYMENT_GOOGLE_PLAY)
				{
					isValid = true;
				}
			}
			return isValid;
		}

		/// <summary>
		/// True only for one of the four voucher kinds, matched exactly and case-sensitively.
		/// </summary>
		private bool validateVoucherItemKind(string voucherKind)
		{
			bool isValid = false;
			if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_20K || voucherKind == VOUCHER_DRATALIN_MIDTRANS_50K || voucherKind == VOUCHER_DRATALIN_MIDTRANS_100K || voucherKind == VOUCHER_DRATALIN_MIDTRANS_200K)
			{
				isValid = true;
			}
			return isValid;
		}

		/// <summary>
		/// Fetches the account's voucher product list from the backend and returns the body text
		/// unchanged. A non-OK HTTP status, an empty body or text that is not JSON all reach the
		/// catch, which returns an error object with an empty data array and a fixed message.
		/// </summary>
		public string getAllVoucherProduct()
		{
			string result = "{\"status\": \"error\",\"message\": \"\",\"data\":[]}";
			try
			{
				EduHTTPClient eduHTTPClient = new EduHTTPClient(HelperWebEduPattern.DRATALIN_VOUCHER_GET_LOCAL_PRODUCT, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
				List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
				formData.Add(new KeyValuePair<string, string>("email", this.refConfigBase.edumarketConfig.accountAttrId));
				formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, this.refConfigBase.tokenAccount));
				formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, this.languageID));
				FormUrlEncodedContent content = new FormUrlEncodedContent(formData);
				System.Net.HttpStatusCode httpStatusCode = eduHTTPClient.post(content);
				// The client is disposed before this throw and again right after the body is read,
				// so both normal exits release it.
				if (httpStatusCode != System.Net.HttpStatusCode.OK)
				{
					eduHTTPClient?.Dispose();
					eduHTTPClient = null;
					throw new Exception("Protocol error - " + httpStatusCode.ToString());
				}
				string responseText = eduHTTPClient.ReadAsString();
				eduHTTPClient?.Dispose();
				eduHTTPClient = null;
				if (responseText != "")
				{
					HelperZone.HelperGeneral.log("get voucher product to dratalin result : " + responseText);
					// The parsed object is discarded. The call is there so that malformed JSON
					// throws and is replaced by the error object instead of being passed on.
					JObject.Parse(responseText);
					result = responseText;
				}
				else
				{
					throw new Exception("Fetch dratalin voucher data error no response data");
				}
			}
			catch (Exception ex)
			{
				HelperZone.HelperGeneral.log("get voucher product to dratalin error : " + ex.Message);
				result = "{\"status\": \"error\",\"message\": \"Pengambilan data voucher gagal\",\"data\":[]}";
			}
			return result;
		}

		/// <summary>
		/// Handles a payment the caller reports as settled. Input JSON needs voucher,
		/// method_payment, gateway and response_data, where response_data is the gateway reply. If
		/// that reply has an OK code and charged status for a known channel and voucher, it is
		/// reported to the backend. A verified report returns completed; a failed one is saved
		/// locally as need_sync and returned as ok with need_sync for a later retry. Invalid input
		/// returns an error at once.
		/// </summary>
		public string performSuccessPurchaseNotifyDratalinVoucher(string rawRequestData)
		{
			string result = "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"\"}";
			object voucherItem = null;
			string gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
			string paymentStatus = "";
			string voucherKind = VOUCHER_DRATALIN_MIDTRANS_20K;
			string methodPayment = PAYMENT_UNKNOWN;
			JObject responseData = null;
			try
			{
				JObject requestJson = JObject.Parse(rawRequestData);
				// A missing key makes Value throw on the null token. The catch turns that into the
				// plain error result.
				voucherKind = ((IEnumerable<JToken>)requestJson["voucher"]).Value<string>();
				methodPayment = ((IEnumerable<JToken>)requestJson["method_payment"]).Value<string>();
				gatewayOrigin = ((IEnumerable<JToken>)requestJson["gateway"]).Value<string>();
				HelperZone.HelperGeneral.log("purchase connector success purchase all JSON data fetch A");
				responseData = ((IEnumerable<JToken>)requestJson["response_data"]).Value<JObject>();
				HelperZone.HelperGeneral.log("purchase connector success purchase all JSON data fetch B");
				HelperZone.HelperGeneral.log("purchase connector success purchase all JSON data fetch B");
				if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
				{
					// Both the status code and the transaction status must match. For example, a
					// pending code with a waiting status is rejected here, because this path only
					// reports charged payments.
					if (((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_STATUS]).Value<string>() != HelperMidtrans.STATUS_CODE_OK_RESPONDED || ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() != HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CHARGED)
					{
						throw new Exception("Only for settlement purchase");
					}
				}
				else
				{
					throw new Exception("Unknown gateway origin");
				}
				// The same channel list validatePaymentChannel accepts without Google Play,
				// checked inline here.
				if (!(methodPayment == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER || methodPayment == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL || methodPayment == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA || methodPayment == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS || methodPayment == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH || methodPayment == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI || methodPayment == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU || methodPayment == PAYMENT_MIDTRANS_INDIRECT_SNAP_API))
				{
					throw new Exception("Unknown method payment");
				}
				// The voucher kind picks the item whose name, points and price fill the local
				// record if the backend report later fails. An unknown kind throws into the error
				// path.
				if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_20K)
				{
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_20K;
				}
				else if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_50K)
				{
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_50K;
				}
				else if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_100K)
				{
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_100K;
				}
				else
				{
					if (!(voucherKind == VOUCHER_DRATALIN_MIDTRANS_200K))
					{
						throw new Exception("Unknown voucher data");
					}
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_200K;
				}
			}
			catch (Exception ex)
			{
				HelperZone.HelperGeneral.log("purchase connector success purchase error error : " + ex.Message + " --> " + ex.StackTrace);
				paymentStatus = STATUS_PAYMENT_ERROR;
				// Returns immediately, so rejected input never reaches the backend and nothing is
				// saved.
				return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"\"}";
			}
			HelperZone.HelperGeneral.log("purchase connector success purchase will verify to dratalin");
			try
			{
				string verifyUrl = "";
				// Validation above only lets the Midtrans origin through, so the Midtrans verify
				// endpoint is always chosen here.
				if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
				{
					verifyUrl = HelperWebEduPattern.DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS;
				}
				EduHTTPClient eduHTTPClient = new EduHTTPClient(verifyUrl, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
				List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
				formData.Add(new KeyValuePair<string, string>("email", this.refConfigBase.edumarketConfig.accountAttrId));
				formData.Add(new KeyValuePair<string, string>("ops", SYNC_OPS_MODE_STATUS_REPORT));
				formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, this.refConfigBase.tokenAccount));
				formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, this.languageID));
				// The gateway reply is sent as its JObject.ToString() text. The same call produces
				// the text hashed below, so both must keep using the same serialisation.
				formData.Add(new KeyValuePair<string, string>("response", responseData.ToString()));
				FormUrlEncodedContent content = new FormUrlEncodedContent(formData);
				System.Net.HttpStatusCode httpStatusCode = eduHTTPClient.post(content);
				if (httpStatusCode != System.Net.HttpStatusCode.OK)
				{
					eduHTTPClient?.Dispose();
					eduHTTPClient = null;
					throw new Exception("Protocol error - " + httpStatusCode.ToString());
				}
				string responseText = eduHTTPClient.ReadAsString();
				eduHTTPClient?.Dispose();
				eduHTTPClient = null;
				if (responseText != "")
				{
					HelperZone.HelperGeneral.log("purchase connector success purchase verify to dratalin result : " + responseText);
					JObject verifyResult = JObject.Parse(responseText);
					// The backend acknowledges the report by answering status ok with a verify
					// value equal to hashMD5 of the exact response text sent. Another status, a
					// different digest, a missing key or non-JSON text throws into the need_sync
					// fallback.
					if (((IEnumerable<JToken>)verifyResult["status"]).Value<string>() != "ok" || ((IEnumerable<JToken>)verifyResult["verify"]).Value<string>() != HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()))
					{
						throw new Exception("Fetch dratalin voucher sync error wrong verification code : " + HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()));
					}
				}
				else
				{
					throw new Exception("Fetch dratalin voucher sync error no response data");
				}
				// A verified report ends the call with completed. Nothing is written to the local
				// store on this path.
				if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
				{
					result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CONFIRMED + "\",\"error_msg\": \"\"}";
				}
				return result;
			}
			catch (Exception ex2)
			{
				HelperZone.HelperGeneral.log("sync voucher purchase to dratalin error : " + paymentStatus + " => " + ex2.Message);
				// Any failure of the report turns into need_sync rather than an error, because the
				// gateway has already charged the payment. This covers the network, the HTTP
				// status and the verification.
				paymentStatus = STATUS_UNCONFIRMED_NEED_SYNC;
			}
			// Reached only through the catch above. This block is outside any try, so an
			// unparsable transaction time or a throwing DB save propagates to the caller.
			if (paymentStatus == STATUS_UNCONFIRMED_NEED_SYNC)
			{
				HelperZone.HelperGeneral.log("success payment final sync unconfirmed : " + ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_TIME]).Value<string>());
				// The gateway time is parsed with its fixed format under the invariant culture. It
				// is then rewritten as day-month-year hour:minute:second without zero padding, so
				// day 5, month 3, hour 7, minute 8 and second 9 give "5-3-<year> 7:8:9".
				DateTime dateTime = DateTime.ParseExact(((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_TIME]).Value<string>(), HelperMidtrans.MIDTRANS_TOKEN_DATETIME_FORMAT, CultureInfo.InvariantCulture);
				string orderTime = dateTime.Day.ToString() + "-" + dateTime.Month.ToString() + "-" + dateTime.Year.ToString() + " " + dateTime.Hour.ToString() + ":" + dateTime.Minute.ToString() + ":" + dateTime.Second.ToString();
				HelperZone.HelperGeneral.log("success payment final prepare to save pending to db");
				// The record holds the gateway order id, item name, points, time, price as text,
				// channel key, raw response and need_sync. The last pass of syncVoucherPurchase
				// re-sends that raw response. The two trailing strings stay empty for Midtrans
				// orders.
				refDBManager.voucherSavePendingTransaction(getAccountBoundVoucherPendingData(), ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_ORDER_ID]).Value<string>(), ((midtransVoucherItem)voucherItem).item_name, ((midtransVoucherItem)voucherItem).point, orderTime, ((midtransVoucherItem)voucherItem).price.ToString(), methodPayment, responseData.ToString(), paymentStatus, "", "");
				HelperZone.HelperGeneral.log("success payment final after save pending to db");
				result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_UNCONFIRMED_NEED_SYNC + "\",\"error_msg\": \"\"}";
				HelperZone.HelperGeneral.log("success payment final result pending : resultFinal=" + result);
				return result;
			}
			HelperZone.HelperGeneral.log("success payment final result : resultFinal=" + result);
			return result;
		}

		/// <summary>
		/// Starts a voucher purchase. It parses and validates the request, throwing an exception
		/// for malformed or invalid input, then calls the gateway method of the chosen channel and
		/// classifies the reply. Charged and pending payments are reported to the backend, and
		/// pending ones or failed reports are saved locally. Problems in the gateway reply, the
		/// backend report or the DB save come back as status error JSON carrying a lang-pack
		/// message and the voucher details.
		/// </summary>
		public string performPurchase(string rawRequestData)
		{
			string result = "";
			object voucherItem = null;
			string gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
			string paymentResponse = "";
			string voucherKind = VOUCHER_DRATALIN_MIDTRANS_20K;
			string methodPayment = PAYMENT_UNKNOWN;
			JObject extraData = null;
			try
			{
				// voucher, method_payment and extra_data must all be present, extra_data even for
				// channels that need none. Any missing key, or input that is not JSON, is rethrown
				// as a generic malformed-message exception.
				JObject requestJson = JObject.Parse(rawRequestData);
				voucherKind = ((IEnumerable<JToken>)requestJson["voucher"]).Value<string>();
				methodPayment = ((IEnumerable<JToken>)requestJson["method_payment"]).Value<string>();
				extraData = ((IEnumerable<JToken>)requestJson["extra_data"]).Value<JObject>();
			}
			catch (Exception)
			{
				throw new Exception("Malformed message detected");
			}
			// Checks run in this order: channel, voucher kind, then extra data. The thrown message
			// names the first check that failed.
			if (!validatePaymentChannel(methodPayment, includeGoogle: false))
			{
				throw new Exception("Method payment invalid");
			}
			if (!validateVoucherItemKind(voucherKind))
			{
				throw new Exception("Voucher item invalid");
			}
			if (!validateExtraDataDict(methodPayment, extraData))
			{
				throw new Exception("Malformed extra message detected");
			}
			// This repeats the accepted channel list. Validation has already passed without Google
			// Play, so the condition always holds here and the voucher kind always resolves to one
			// of the four items.
			if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER || methodPayment == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL || methodPayment == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA || methodPayment == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS || methodPayment == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH || methodPayment == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI || methodPayment == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU || methodPayment == PAYMENT_MIDTRANS_INDIRECT_SNAP_API)
			{
				if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_20K)
				{
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_20K;
				}
				else if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_50K)
				{
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_50K;
				}
				else if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_100K)
				{
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_100K;
				}
				else if (voucherKind == VOUCHER_DRATALIN_MIDTRANS_200K)
				{
					voucherItem = HelperMidtrans.MIDTRANS_VOUCHER_ITEM_200K;
				}
			}
			// Every branch follows the same pattern. It builds a new MidtransHandler from account
			// id and token, and a transaction detail whose id comes from genTransactionID and
			// whose amount is the MIDTRANS_VOUCHER_PRICE_MAP entry for the item id. It also builds
			// a customer detail from account name and id. Only the channel object and the pay call
			// differ, and each returns the wrapper JSON parsed further down.
			if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				// Bank transfer always uses the MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_PERMATA
				// bank item; the request cannot choose a bank.
				HelperZone.midtransBankTransfer bank = new HelperZone.midtransBankTransfer(HelperMidtrans.MIDTRANS_TRANSACTION_ITEM_BANK_TRANSFER_PERMATA);
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payBankTransfer(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, bank);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				// The Mandiri bill gets the general purchase phrase and the item name as two
				// separate values.
				HelperZone.midtransMandiriEchannel bill = new HelperZone.midtransMandiriEchannel(HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.general_purchase_string"), ((midtransVoucherItem)voucherItem).item_name);
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payMandiriBill(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, bill);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				// BCA Klikpay, and CIMB Clicks below, instead get one description: the phrase, "
				// :" and the item name joined.
				HelperZone.midtransBCAKlikpay bCAKlikpay = new HelperZone.midtransBCAKlikpay(HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.general_purchase_string") + " :" + ((midtransVoucherItem)voucherItem).item_name);
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payBCAKlikpay(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, bCAKlikpay);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				// KlikBCA passes the user id that validateExtraDataDict confirmed is present,
				// along with the short purchase phrase.
				HelperZone.midtransKlikBCA klikBCA = new HelperZone.midtransKlikBCA(((IEnumerable<JToken>)extraData["klikbca_user_id"]).Value<string>(), HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.short_purchase_string"));
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payKlikBCA(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, klikBCA);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				string clickpayCard = ((IEnumerable<JToken>)extraData["mandiri_clickpay_card"]).Value<string>();
				// Clickpay also receives the gross amount as text, the same figure as the
				// transaction detail. A price-map entry of 50000 is passed as "50000".
				long grossAmount = HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id];
				HelperZone.midtransMandiriClickpay clickpay = new HelperZone.midtransMandiriClickpay(clickpayCard, grossAmount.ToString(), ((IEnumerable<JToken>)extraData["mandiri_clickpay_random"]).Value<string>(), ((IEnumerable<JToken>)extraData["mandiri_clickpay_token"]).Value<string>());
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payMandiriClickpay(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, clickpay);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payBRIEpay(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				HelperZone.midtransCIMBClicks description = new HelperZone.midtransCIMBClicks(HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.general_purchase_string") + " :" + ((midtransVoucherItem)voucherItem).item_name);
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payCIMBClicks(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, description);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				// Telkomsel Cash and Indosat Dompetku pass their extra_data token or phone number.
				// BRI e-Pay and XL Tunai need nothing beyond the common details.
				HelperZone.midtransTelkomselCash tcash = new HelperZone.midtransTelkomselCash(((IEnumerable<JToken>)extraData["tcash_token"]).Value<string>());
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payTelkomselFlash(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, tcash);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payXLTunai(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				HelperZone.midtransIndosatDompetku isat = new HelperZone.midtransIndosatDompetku(((IEnumerable<JToken>)extraData["isat_phone"]).Value<string>());
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.payIndosatDompetku(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, isat);
			}
			else if (methodPayment == PAYMENT_MIDTRANS_INDIRECT_SNAP_API)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				HelperZone.HelperGeneral.log("payment start snap midtrans");
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				HelperZone.midtransTransactionDetail transactionDetail = new HelperZone.midtransTransactionDetail(midtransHandler.genTransactionID((midtransVoucherItem)voucherItem), HelperMidtrans.MIDTRANS_VOUCHER_PRICE_MAP[((midtransVoucherItem)voucherItem).id]);
				// Snap uses the fixed one-day expiry object and returns a token rather than a
				// charge result.
				HelperZone.midtransExpiryObject expiry = HelperMidtrans.MIDTRANS_EXPIRY_1_DAY;
				HelperZone.midtransCustomerDetail customerDetail = new HelperZone.midtransCustomerDetail(refConfigBase.edumarketConfig.accountAttrName, refConfigBase.edumarketConfig.accountAttrId);
				paymentResponse = midtransHandler.initSnapPurchase(transactionDetail, (midtransVoucherItem)voucherItem, customerDetail, expiry);
			}
			string paymentStatus = "";
			JObject gatewayResult = null;
			string gatewayStatus = "";
			JObject responseData = null;
			string redirectUrl = "";
			string snapToken = "";
			try
			{
				// status and info must exist in the wrapper; info is read and discarded, yet its
				// absence throws. response, payment_redirect, request and token are each optional
				// and fall back to null or empty. Anything thrown here returns the JSON-processing
				// error.
				gatewayResult = JObject.Parse(paymentResponse);
				gatewayStatus = ((IEnumerable<JToken>)gatewayResult["status"]).Value<string>();
				((IEnumerable<JToken>)gatewayResult["info"]).Value<string>();
				try
				{
					responseData = ((IEnumerable<JToken>)gatewayResult["response"]).Value<JObject>();
				}
				catch (Exception)
				{
					responseData = null;
				}
				try
				{
					redirectUrl = ((IEnumerable<JToken>)gatewayResult["payment_redirect"]).Value<string>();
				}
				catch (Exception)
				{
					redirectUrl = "";
				}
				try
				{
					((IEnumerable<JToken>)gatewayResult["request"]).Value<string>();
				}
				catch (Exception)
				{
				}
				try
				{
					snapToken = ((IEnumerable<JToken>)gatewayResult["token"]).Value<string>();
				}
				catch (Exception)
				{
					snapToken = "";
				}
				if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
				{
					// An error wrapper status is returned as a protocol error, and nothing is
					// reported or saved.
					if (gatewayStatus == "error")
					{
						return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"" + HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.error_payment_protocol") + "\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {},\"redirect_url_exist\":\"\"}";
					}
					else if (methodPayment == PAYMENT_MIDTRANS_INDIRECT_SNAP_API)
					{
						// Snap returns here with indirect_init, the token and
						// CURRENT_SERVER_CODE_SYSTEM. Neither the backend nor the local store is
						// touched for it.
						return "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_INDIRECT + "\",\"error_msg\": \"\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {\"token\":\"" + snapToken + "\",\"server_code\":\"" + HelperZone.HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM + "\"},\"redirect_url_exist\":\"" + REDIRECT_CONSTANT_MIDTRANS_SNAP_API + "\"}";
					}
					// The response is classified in this order. OK code with charged gives
					// completed, pending code with waiting gives pending, and deny code with
					// denied gives denied. Any other code starting with "3" or "4" gives error,
					// and everything else, a null code included, gives invalid. A missing response
					// object throws here into the JSON-processing error.
					string statusCode = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_STATUS]).Value<string>();
					if (statusCode == HelperMidtrans.STATUS_CODE_OK_RESPONDED && ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CHARGED)
					{
						paymentStatus = STATUS_PAYMENT_CONFIRMED;
					}
					else if (statusCode == HelperMidtrans.STATUS_CODE_PENDING && ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_WAITING_FOR_PAYMENT)
					{
						paymentStatus = STATUS_UNCONFIRMED_PENDING;
					}
					else if (statusCode == HelperMidtrans.STATUS_CODE_DENY && ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_DENIED)
					{
						paymentStatus = STATUS_PAYMENT_DENIED;
					}
					else if (statusCode != null && (statusCode.StartsWith("3", StringComparison.Ordinal) || statusCode.StartsWith("4", StringComparison.Ordinal)))
					{
						paymentStatus = STATUS_PAYMENT_ERROR;
					}
					else
					{
						paymentStatus = STATUS_UNCONFIRMED_INVALID;
					}
				}
			}
			catch (Exception ex6)
			{
				HelperZone.HelperGeneral.log("purchase voucher error processing json result  : " + ex6.Message);
				// The origin is always Midtrans at this point, so this error result is what the
				// caller receives.
				if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
				{
					return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"" + HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.error_processing_json_response") + "\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {},\"redirect_url_exist\":\"\"}";
				}
				return result;
			}
			// Routing by status: completed is reported and returned without saving unless the
			// report fails. Pending is reported and saved only if the report succeeds. Error and
			// invalid return errors. Denied, and need_sync from a failed report, continue to the
			// save below.
			if (paymentStatus == STATUS_PAYMENT_CONFIRMED)
			{
				try
				{
					string verifyUrl = "";
					if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
					{
						verifyUrl = HelperWebEduPattern.DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS;
					}
					EduHTTPClient eduHTTPClient = new EduHTTPClient(verifyUrl, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
					List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
					formData.Add(new KeyValuePair<string, string>("email", refConfigBase.edumarketConfig.accountAttrId));
					formData.Add(new KeyValuePair<string, string>("ops", SYNC_OPS_MODE_STATUS_REPORT));
					formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, refConfigBase.tokenAccount));
					formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, languageID));
					// Same report as the success notification: ops report, the raw response text,
					// and verification by the echoed hashMD5 of that text.
					formData.Add(new KeyValuePair<string, string>("response", responseData.ToString()));
					FormUrlEncodedContent content = new FormUrlEncodedContent(formData);
					System.Net.HttpStatusCode httpStatusCode = eduHTTPClient.post(content);
					if (httpStatusCode != System.Net.HttpStatusCode.OK)
					{
						eduHTTPClient?.Dispose();
						eduHTTPClient = null;
						throw new Exception("Protocol error - " + httpStatusCode.ToString());
					}
					string responseText = eduHTTPClient.ReadAsString();
					eduHTTPClient?.Dispose();
					eduHTTPClient = null;
					HelperZone.HelperGeneral.log("sync voucher purchase to dratalin result : " + responseText);
					if (responseText != "")
					{
						JObject verifyResult = JObject.Parse(responseText);
						if (((IEnumerable<JToken>)verifyResult["status"]).Value<string>() != "ok" || ((IEnumerable<JToken>)verifyResult["verify"]).Value<string>() != HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()))
						{
							throw new Exception("Fetch dratalin voucher sync error wrong verification code : " + HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()));
						}
					}
					else
					{
						throw new Exception("Fetch dratalin voucher sync error no response data");
					}
					if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
					{
						result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CONFIRMED + "\",\"error_msg\": \"\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {},\"redirect_url_exist\":\"\"}";
					}
					return result;
				}
				catch (Exception ex7)
				{
					HelperZone.HelperGeneral.log("sync voucher purchase to dratalin : " + paymentStatus + " => " + ex7.Message);
					// A failed report of a charged payment becomes need_sync and falls through to
					// the local save, where the final sync pass will retry it.
					paymentStatus = STATUS_UNCONFIRMED_NEED_SYNC;
				}
			}
			else if (paymentStatus == STATUS_UNCONFIRMED_PENDING)
			{
				// A pending order is reported as well, and the backend must acknowledge it before
				// anything is stored locally.
				try
				{
					string verifyUrl = "";
					if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
					{
						verifyUrl = HelperWebEduPattern.DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS;
					}
					EduHTTPClient eduHTTPClient = new EduHTTPClient(verifyUrl, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
					List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
					formData.Add(new KeyValuePair<string, string>("email", refConfigBase.edumarketConfig.accountAttrId));
					formData.Add(new KeyValuePair<string, string>("ops", SYNC_OPS_MODE_STATUS_REPORT));
					formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, refConfigBase.tokenAccount));
					formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, languageID));
					formData.Add(new KeyValuePair<string, string>("response", responseData.ToString()));
					FormUrlEncodedContent content = new FormUrlEncodedContent(formData);
					System.Net.HttpStatusCode httpStatusCode = eduHTTPClient.post(content);
					if (httpStatusCode != System.Net.HttpStatusCode.OK)
					{
						eduHTTPClient?.Dispose();
						eduHTTPClient = null;
						throw new Exception("Protocol error - " + httpStatusCode.ToString());
					}
					string responseText = eduHTTPClient.ReadAsString();
					eduHTTPClient?.Dispose();
					eduHTTPClient = null;
					if (responseText != "")
					{
						JObject verifyResult = JObject.Parse(responseText);
						if (((IEnumerable<JToken>)verifyResult["status"]).Value<string>() != "ok" || ((IEnumerable<JToken>)verifyResult["verify"]).Value<string>() != HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()))
						{
							throw new Exception("Fetch dratalin voucher sync error wrong verification code : " + HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()));
						}
					}
					else
					{
						throw new Exception("Fetch dratalin voucher sync error no response data");
					}
				}
				catch (Exception ex8)
				{
					HelperZone.HelperGeneral.log("sync voucher purchase to dratalin : " + paymentStatus + " => " + ex8.Message);
					// If the pending report fails, nothing is saved and the caller gets a
					// processing error.
					paymentStatus = STATUS_PAYMENT_ERROR;
					if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
					{
						return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"" + HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.error_payment_processing") + "\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {},\"redirect_url_exist\":\"\"}";
					}
					return result;
				}
			}
			else
			{
				if (paymentStatus == STATUS_PAYMENT_FAILED)
				{
					if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
					{
						return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"" + HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.error_payment_denied") + "\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {},\"redirect_url_exist\":\"\"}";
					}
					return result;
				}
				// Error and invalid statuses end here with a processing error and no local record.
				if (paymentStatus == STATUS_PAYMENT_ERROR || paymentStatus == STATUS_UNCONFIRMED_INVALID)
				{
					if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
					{
						return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"" + HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.error_payment_processing") + "\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {},\"redirect_url_exist\":\"\"}";
					}
					return result;
				}
			}
			// Saves the order under the gateway order id and the account key with its current
			// status: need_sync, pending or denied. A false return, or any exception such as an
			// unparsable transaction time, returns the DB-saving error.
			try
			{
				if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
				{
					DateTime dateTime = DateTime.ParseExact(((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_TIME]).Value<string>(), HelperMidtrans.MIDTRANS_TOKEN_DATETIME_FORMAT, CultureInfo.InvariantCulture);
					// Same unpadded day-month-year hour:minute:second text as in the success
					// notification.
					string orderTime = dateTime.Day.ToString() + "-" + dateTime.Month.ToString() + "-" + dateTime.Year.ToString() + " " + dateTime.Hour.ToString() + ":" + dateTime.Minute.ToString() + ":" + dateTime.Second.ToString();
					if (!refDBManager.voucherSavePendingTransaction(getAccountBoundVoucherPendingData(), ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_ORDER_ID]).Value<string>(), ((midtransVoucherItem)voucherItem).item_name, ((midtransVoucherItem)voucherItem).point, orderTime, ((midtransVoucherItem)voucherItem).price.ToString(), methodPayment, responseData.ToString(), paymentStatus, "", ""))
					{
						throw new Exception("DB save transaction exception occured return not OK");
					}
				}
			}
			catch (Exception)
			{
				if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
				{
					return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"error_msg\": \"" + HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.error_db_saving") + "\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {},\"redirect_url_exist\":\"\"}";
				}
				return result;
			}
			// Only BCA Klikpay, BRI e-Pay and CIMB Clicks results carry the wrapper's
			// payment_redirect URL, which is empty if the wrapper lacked it. Other channels get an
			// empty redirect_url_exist.
			string redirectField = ",\"redirect_url_exist\":\"\"";
			if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
			{
				if (methodPayment == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || methodPayment == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS)
				{
					redirectField = ",\"redirect_url_exist\":\"" + redirectUrl + "\"";
				}
				// Success object carrying the decided payment_status and the voucher name. Price
				// and points are inserted unquoted as numbers.
				return "{\"status\":\"ok\",\"payment_status\": \"" + paymentStatus + "\",\"error_msg\": \"\",\"method_payment\": \"" + methodPayment + "\",\"voucher\": \"" + voucherKind + "\",\"voucher_name\": \"" + ((midtransVoucherItem)voucherItem).item_name + "\",\"voucher_price\": " + ((midtransVoucherItem)voucherItem).price.ToString() + ",\"voucher_poin\": " + ((midtransVoucherItem)voucherItem).point.ToString() + ",\"server_response_data\": {}" + redirectField + "}";
			}
			return result;
		}

		/// <summary>
		/// Cancels a locally stored order. For direct Midtrans channels it first asks the gateway
		/// for the order's state and cancels remotely only if it is still waiting for payment. It
		/// then reports the latest gateway reply to the backend with ops cancel and deletes the
		/// local record. Records on other channels skip the gateway and go straight to reporting
		/// and deletion.
		/// </summary>
		public string performCancelOrder(string orderID)
		{
			// Default result. It is returned unchanged when there is no local record, when the
			// status call yields an error wrapper, and when the status code is neither OK nor
			// pending.
			string result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CANCELED + "\",\"order_id\": \"" + orderID + "\"}";
			VoucherUnconfirmed pendingOrder = refDBManager.voucherGetDetailData(orderID, getAccountBoundVoucherPendingData());
			if (pendingOrder == null)
			{
				return result;
			}
			// Every branch below leaves removeLocal and syncServer true and changes only
			// cancelRemote. Every path that reaches the end therefore tries to delete the local
			// record.
			bool cancelRemote = true;
			bool syncServer = true;
			bool removeLocal = true;
			string gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
			string gatewayStatus = "";
			JObject responseData = null;
			if (pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU)
			{
				gatewayOrigin = PAYMENT_GATEWAY_ORIGIN_MIDTRANS;
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				// checkOrderStatus receives the record's stored response_data_pure, the same text
				// the sync pass refreshes from each status reply.
				string statusResult = midtransHandler.checkOrderStatus(pendingOrder.response_data_pure);
				try
				{
					JObject statusJson = JObject.Parse(statusResult);
					gatewayStatus = ((IEnumerable<JToken>)statusJson["status"]).Value<string>();
					((IEnumerable<JToken>)statusJson["info"]).Value<string>();
					responseData = ((IEnumerable<JToken>)statusJson["response"]).Value<JObject>();
					if (gatewayStatus == "error")
					{
						HelperZone.HelperGeneral.log("voucher cancelation error payment result : " + statusResult);
						return result;
					}
					string statusCode = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_STATUS]).Value<string>();
					// Decision by transaction status. Charged means no remote cancel and a
					// completed result. Waiting means a remote cancel. Canceled means no remote
					// cancel and a canceled result. Any other status also skips the remote cancel
					// and keeps the default canceled result.
					if (statusCode == HelperMidtrans.STATUS_CODE_OK_RESPONDED || statusCode == HelperMidtrans.STATUS_CODE_PENDING)
					{
						string transactionStatus = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>();
						if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CHARGED)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CONFIRMED + "\",\"order_id\": \"" + orderID + "\"}";
							cancelRemote = false;
							removeLocal = true;
							syncServer = true;
						}
						else if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_WAITING_FOR_PAYMENT)
						{
							cancelRemote = true;
							removeLocal = true;
							syncServer = true;
						}
						else if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CANCELED)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CANCELED + "\",\"order_id\": \"" + orderID + "\"}";
							cancelRemote = false;
							removeLocal = true;
							syncServer = true;
						}
						else
						{
							cancelRemote = false;
							removeLocal = true;
							syncServer = true;
						}
					}
					else
					{
						return result;
					}
				}
				catch (Exception ex)
				{
					HelperZone.HelperGeneral.log("voucher cancelation error processing json result : " + ex.Message);
					return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"order_id\": \"" + orderID + "\"}";
				}
				if (cancelRemote)
				{
					// Remote cancel outcomes. An error wrapper returns ok with payment_status
					// error. An OK code with canceled status, or
					// STATUS_CODE_ORDER_CAN_NOT_BE_CHANGED, counts as canceled. Any other code
					// returns an error. Each early return here skips the local deletion.
					string cancelResult = midtransHandler.cancelOrder(pendingOrder.response_data_pure);
					try
					{
						JObject cancelJson = JObject.Parse(cancelResult);
						gatewayStatus = ((IEnumerable<JToken>)cancelJson["status"]).Value<string>();
						((IEnumerable<JToken>)cancelJson["info"]).Value<string>();
						responseData = ((IEnumerable<JToken>)cancelJson["response"]).Value<JObject>();
						if (gatewayStatus == "error")
						{
							HelperZone.HelperGeneral.log("voucher cancelation error payment result : " + cancelResult);
							return "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"order_id\": \"" + orderID + "\"}";
						}
						string cancelStatusCode = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_STATUS]).Value<string>();
						if (cancelStatusCode == HelperMidtrans.STATUS_CODE_OK_RESPONDED && ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CANCELED)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CANCELED + "\",\"order_id\": \"" + orderID + "\"}";
						}
						else
						{
							if (!(cancelStatusCode == HelperMidtrans.STATUS_CODE_ORDER_CAN_NOT_BE_CHANGED))
							{
								return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"order_id\": \"" + orderID + "\"}";
							}
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CANCELED + "\",\"order_id\": \"" + orderID + "\"}";
						}
					}
					catch (Exception ex2)
					{
						HelperZone.HelperGeneral.log("voucher cancelation error processing json result : " + ex2.Message);
						return "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"order_id\": \"" + orderID + "\"}";
					}
				}
			}
			// Reports the latest gateway reply: the cancel reply when a remote cancel ran,
			// otherwise the status reply. The backend must echo hashMD5 of that text. Failures are
			// only logged and do not stop the deletion below.
			if (syncServer)
			{
				try
				{
					string verifyUrl = "";
					if (gatewayOrigin == PAYMENT_GATEWAY_ORIGIN_MIDTRANS)
					{
						verifyUrl = HelperWebEduPattern.DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS;
					}
					EduHTTPClient eduHTTPClient = new EduHTTPClient(verifyUrl, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
					List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
					formData.Add(new KeyValuePair<string, string>("email", refConfigBase.edumarketConfig.accountAttrId));
					formData.Add(new KeyValuePair<string, string>("ops", SYNC_OPS_MODE_CANCEL));
					formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, refConfigBase.tokenAccount));
					formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, languageID));
					formData.Add(new KeyValuePair<string, string>("response", responseData.ToString()));
					FormUrlEncodedContent content = new FormUrlEncodedContent(formData);
					System.Net.HttpStatusCode httpStatusCode = eduHTTPClient.post(content);
					if (httpStatusCode != System.Net.HttpStatusCode.OK)
					{
						eduHTTPClient?.Dispose();
						eduHTTPClient = null;
						throw new Exception("Protocol error - " + httpStatusCode.ToString());
					}
					string responseText = eduHTTPClient.ReadAsString();
					eduHTTPClient?.Dispose();
					eduHTTPClient = null;
					if (responseText != "")
					{
						JObject verifyResult = JObject.Parse(responseText);
						if (((IEnumerable<JToken>)verifyResult["status"]).Value<string>() != "ok" || ((IEnumerable<JToken>)verifyResult["verify"]).Value<string>() != HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()))
						{
							throw new Exception("Cancel dratalin voucher sync error wrong verification code : " + HelperAndroid.HelperCrypto.hashMD5(responseData.ToString()));
						}
					}
					else
					{
						throw new Exception("Cancel dratalin voucher sync error no response data");
					}
				}
				catch (Exception ex3)
				{
					HelperZone.HelperGeneral.log("voucher cancelation error processing server jalratra verification : " + ex3.Message);
				}
			}
			// A false return from the delete turns whatever result was decided into an error
			// result.
			if (removeLocal && !refDBManager.voucherDelPendingPurchase(orderID, getAccountBoundVoucherPendingData()))
			{
				result = "{\"status\":\"error\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"order_id\": \"" + orderID + "\"}";
			}
			return result;
		}

		/// <summary>
		/// Lists every local pending record of the account as JSON: order id, voucher name, points,
		/// price, order time, channel and stored status, in the dictionary's enumeration order.
		/// Points and price are inserted unquoted, so they must hold numeric text for the output to
		/// parse. Success uses the data key.
		/// </summary>
		public string getAllUnverifiedOrder()
		{
			string result = "{\"status\":\"error\",\"message\":\"\",\"transaction\":[]}";
			try
			{
				string ordersJson = "";
				IDictionary<string, VoucherUnconfirmed> pendingOrders = refDBManager.voucherGetAllData(getAccountBoundVoucherPendingData());
				foreach (string orderKey in pendingOrders.Keys)
				{
					// A comma goes before every object except the first, giving a,b,c inside the
					// brackets with no trailing comma.
					if (ordersJson != "")
					{
						ordersJson += ",";
					}
					ordersJson = ordersJson + "{\"order_id\":\"" + pendingOrders[orderKey].id + "\",\"voucher_name\":\"" + pendingOrders[orderKey].label + "\",\"voucher_poin\":" + pendingOrders[orderKey].nominal_poin + ",\"voucher_price\":" + pendingOrders[orderKey].price_final + ",\"order_time\":\"" + pendingOrders[orderKey].time_order + "\",\"method_payment\":\"" + pendingOrders[orderKey].origin + "\",\"status_payment\":\"" + pendingOrders[orderKey].status_payment + "\"}";
				}
				result = "{\"status\":\"ok\",\"message\":\"fetch success\",\"data\":[" + ordersJson + "]}";
			}
			catch (Exception ex)
			{
				HelperZone.HelperGeneral.log("voucher connector purchase getalluniverifiedorder error : " + ex.Message + " --> " + ex.StackTrace);
				result = "{\"status\":\"error\",\"message\":\"" + HelperZone.HelperLangpack.getLangPhrase(refLangPack, "market.error_fetch_local_unsync_voucher_purchase") + "\",\"transaction\":[]}";
			}
			return result;
		}

		/// <summary>
		/// Re-checks a stored order at the gateway and reports where it stands. For BCA Klikpay,
		/// BRI e-Pay and CIMB Clicks orders still waiting, it also returns the payment URL. Snap
		/// and Google Play records skip the check and get the default invalid result. Every result
		/// built here carries can_assist false.
		/// </summary>
		public string payPendingTransfer(string orderID)
		{
			string result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_UNCONFIRMED_INVALID + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + PAYMENT_UNKNOWN + "\",\"redirect_url_exist\":\"\"}";
			string statusResult = "";
			string gatewayStatus = "";
			JObject responseData = null;
			bool waitingForPayment = false;
			VoucherUnconfirmed pendingOrder = refDBManager.voucherGetDetailData(orderID, getAccountBoundVoucherPendingData());
			if (pendingOrder == null)
			{
				return result;
			}
			if (pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU)
			{
				MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
				statusResult = midtransHandler.checkOrderStatus(pendingOrder.response_data_pure);
				try
				{
					JObject statusJson = JObject.Parse(statusResult);
					gatewayStatus = ((IEnumerable<JToken>)statusJson["status"]).Value<string>();
					((IEnumerable<JToken>)statusJson["info"]).Value<string>();
					responseData = ((IEnumerable<JToken>)statusJson["response"]).Value<JObject>();
					if (gatewayStatus == "error")
					{
						HelperZone.HelperGeneral.log("voucher payment assist error payment result : " + statusResult);
						return result;
					}
					// With an OK or pending code, the transaction status decides. Waiting only
					// sets waitingForPayment for the redirect step. Charged, canceled, denied,
					// expired unpaid and failure map to completed, canceled, denied, expired and
					// failed, and anything else to invalid. Other codes give error, and processing
					// exceptions give error with method unknown.
					string statusCode = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_STATUS]).Value<string>();
					if (statusCode == HelperMidtrans.STATUS_CODE_OK_RESPONDED || statusCode == HelperMidtrans.STATUS_CODE_PENDING)
					{
						string transactionStatus = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>();
						if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_WAITING_FOR_PAYMENT)
						{
							waitingForPayment = true;
						}
						else if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CHARGED)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CONFIRMED + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"\"}";
						}
						else if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CANCELED)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_CANCELED + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"\"}";
						}
						else if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_DENIED)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_DENIED + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"\"}";
						}
						else if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_EXPIRED_UNPAID)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_UNCONFIRMED_EXPIRED + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"\"}";
						}
						else if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_FAILURE)
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_FAILED + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"\"}";
						}
						else
						{
							result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_UNCONFIRMED_INVALID + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"\"}";
						}
					}
					else
					{
						result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"\"}";
					}
				}
				catch (Exception ex)
				{
					HelperZone.HelperGeneral.log("voucher payment assist error processing json result :" + ex.Message);
					result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_PAYMENT_ERROR + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + PAYMENT_UNKNOWN + "\",\"redirect_url_exist\":\"\"}";
				}
			}
			// A waiting order on one of the three redirect channels gets a pending result with the
			// redirect URL from the status response. A waiting order on another channel keeps the
			// default result. This read is outside the try, so a response lacking the redirect key
			// throws to the caller.
			if (waitingForPayment && (pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS))
			{
				result = "{\"status\":\"ok\",\"payment_status\": \"" + STATUS_UNCONFIRMED_PENDING + "\",\"order_id\": \"" + orderID + "\",\"can_assist\":false,\"method_payment\":\"" + pendingOrder.origin + "\",\"redirect_url_exist\":\"" + ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_REDIRECT_URL]).Value<string>() + "\"}";
			}
			return result;
		}

		/// <summary>
		/// Reconciles the local store with the gateway and the backend in four passes. First it
		/// refreshes or drops Midtrans records from their gateway status. Then it sends the
		/// remaining queue plus Google Play records to the bulk sync endpoint and saves the orders
		/// the backend returns. Last it retries the report for every need_sync record and hands
		/// Google Play purchases to the billing handler. need_refresh is false when the bulk sync
		/// fails.
		/// </summary>
		public string syncVoucherPurchase()
		{
			string result = "{\"status\": \"ok\",\"need_refresh\":true}";
			IDictionary<string, VoucherUnconfirmed> pendingOrders = null;
			IDictionary<string, VoucherUnconfirmed> ordersToSync = new Dictionary<string, VoucherUnconfirmed>();
			List<string> ordersToRemove = new List<string>();
			JArray googlePurchases = new JArray();
			try
			{
				pendingOrders = refDBManager.voucherGetAllData(getAccountBoundVoucherPendingData());
			}
			catch (Exception)
			{
				// A store read failure only sets the error result with need_refresh false here.
				result = "{\"status\": \"error\",\"need_refresh\":false}";
			}
			MidtransHandler midtransHandler = new MidtransHandler(refConfigBase.edumarketConfig.accountAttrId, refConfigBase.tokenAccount);
			// The first pass queries the gateway once per direct-channel record and acts only on
			// records stored as pending or need_sync. A waiting or charged reply refreshes
			// response_data_pure and queues the record for the bulk sync; any other reply queues
			// it for deletion. Error wrappers and parse failures leave the record untouched. Snap
			// records are not in this list.
			if (pendingOrders.Count > 0)
			{
				foreach (string orderKey in pendingOrders.Keys)
				{
					VoucherUnconfirmed pendingOrder = pendingOrders[orderKey];
					if (pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI || pendingOrder.origin == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU)
					{
						string statusResult = midtransHandler.checkOrderStatus(pendingOrder.response_data_pure);
						try
						{
							JObject statusJson = JObject.Parse(statusResult);
							string gatewayStatus = ((IEnumerable<JToken>)statusJson["status"]).Value<string>();
							((IEnumerable<JToken>)statusJson["info"]).Value<string>();
							JObject responseData = ((IEnumerable<JToken>)statusJson["response"]).Value<JObject>();
							if (gatewayStatus == "error")
							{
								HelperZone.HelperGeneral.log("sync local db item check error payment result :" + statusResult);
								continue;
							}
							if (pendingOrder.status_payment == STATUS_UNCONFIRMED_PENDING || pendingOrder.status_payment == STATUS_UNCONFIRMED_NEED_SYNC)
							{
								string statusCode = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_STATUS]).Value<string>();
								if (statusCode == HelperMidtrans.STATUS_CODE_OK_RESPONDED || statusCode == HelperMidtrans.STATUS_CODE_PENDING)
								{
									string transactionStatus = ((IEnumerable<JToken>)responseData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>();
									if (transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_WAITING_FOR_PAYMENT || transactionStatus == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CHARGED)
									{
										pendingOrder.response_data_pure = responseData.ToString();
										ordersToSync[orderKey] = pendingOrder;
									}
									else
									{
										ordersToRemove.Add(orderKey);
									}
								}
								else
								{
									ordersToRemove.Add(orderKey);
								}
							}
						}
						catch (Exception ex2)
						{
							HelperZone.HelperGeneral.log("sync local db item " + orderKey + "  -> error processing json result :" + ex2.Message);
						}
					}
					else if (pendingOrder.origin == PAYMENT_GOOGLE_PLAY)
					{
						// Google Play records are always queued, and a description of each is also
						// collected for the billing handler with token, signature, purchase data,
						// points and price.
						ordersToSync[orderKey] = pendingOrder;
						JObject googlePurchase = new JObject();
						if (pendingOrder.status_payment == STATUS_UNCONFIRMED_NEED_CONSUME_BEFORE_SYNC)
						{
							pendingOrder.status_payment = EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY.ToString();
						}
						else if (pendingOrder.status_payment == STATUS_UNCONFIRMED_NEED_SYNC)
						{
							pendingOrder.status_payment = EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_AND_CONSUMED.ToString();
						}
						// int.Parse needs status_payment to be numeric text at this point. The two
						// remaps above supply the handler's codes for need_consume and need_sync.
						googlePurchase["status"] = int.Parse(pendingOrder.status_payment);
						googlePurchase["purchaseToken"] = pendingOrder.special_token;
						googlePurchase["purchaseSignature"] = pendingOrder.special_signature;
						googlePurchase["purchaseDataJSON"] = pendingOrder.response_data_pure;
						googlePurchase["currencyNominal"] = pendingOrder.nominal_poin;
						googlePurchase["realPrice"] = pendingOrder.price_final;
						googlePurchases.Add(googlePurchase);
						HelperZone.HelperGeneral.log("syncvoucherpurchase google add to the list : " + googlePurchases.Count.ToString() + " --- " + googlePurchase.ToString());
						HelperZone.HelperGeneral.log("syncvoucherpurchase google pending account data :" + getAccountBoundVoucherPendingData());
					}
				}
			}
			// The bulk payload is the JSON array of queued records. Its ToString() text is both
			// posted as myorders and hashed for the verification, so it must not change between
			// the two.
			JArray syncOrders = new JArray();
			foreach (string syncKey in ordersToSync.Keys)
			{
				syncOrders.Add(ordersToSync[syncKey].toJSON(true));
			}
			// Deletions run before the bulk request, so records the gateway no longer reports as
			// waiting or charged are removed even if the sync then fails.
			foreach (string removeKey in ordersToRemove)
			{
				refDBManager.voucherDelPendingPurchase(removeKey, getAccountBoundVoucherPendingData());
			}
			string bulkResponse = "";
			try
			{
				EduHTTPClient eduHTTPClient = new EduHTTPClient(HelperWebEduPattern.DRATALIN_VOUCHER_SYNC_BULK, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
				List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
				formData.Add(new KeyValuePair<string, string>("email", refConfigBase.edumarketConfig.accountAttrId));
				formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, refConfigBase.tokenAccount));
				formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, languageID));
				formData.Add(new KeyValuePair<string, string>("myorders", syncOrders.ToString()));
				FormUrlEncodedContent content = new FormUrlEncodedContent(formData);
				System.Net.HttpStatusCode httpStatusCode = eduHTTPClient.post(content);
				if (httpStatusCode != System.Net.HttpStatusCode.OK)
				{
					eduHTTPClient?.Dispose();
					eduHTTPClient = null;
					throw new Exception("Protocol error - " + httpStatusCode.ToString());
				}
				string responseText = eduHTTPClient.ReadAsString();
				eduHTTPClient?.Dispose();
				eduHTTPClient = null;
				if (responseText != "")
				{
					JObject verifyResult = JObject.Parse(responseText);
					if (((IEnumerable<JToken>)verifyResult["status"]).Value<string>() != "ok" || ((IEnumerable<JToken>)verifyResult["verify"]).Value<string>() != HelperAndroid.HelperCrypto.hashMD5(syncOrders.ToString()))
					{
						throw new Exception("Bulk sync error wrong verification code : " + HelperAndroid.HelperCrypto.hashMD5(syncOrders.ToString()));
					}
				}
				else
				{
					throw new Exception("Sync bulk dratalin voucher sync error no response data");
				}
				bulkResponse = responseText.Trim();
			}
			catch (Exception ex3)
			{
				HelperZone.HelperGeneral.log("sync local db error processing sync server dratalin : " + ex3.Message);
				// A failed bulk sync returns at once with need_refresh false. The need_sync retry
				// pass and the Google Play hand-off then do not run.
				result = "{\"status\": \"error\",\"need_refresh\":false}";
				return result;
			}
			try
			{
				// The backend answer's midtrans array holds gateway order objects. Each is mapped
				// back to a voucher item by order id, with unknown ids skipped, and saved locally.
				// Its status is classified as in performPurchase, except that a deny pair gives
				// failed instead of denied, and its channel comes from
				// MAP_MIDTRANS_PAYMENT_CHANNEL_TO_UNIVERSAL_PAYMENT.
				JArray midtransOrders = ((IEnumerable<JToken>)JObject.Parse(bulkResponse)["midtrans"]).Value<JArray>();
				if (midtransOrders.Count > 0)
				{
					for (int i = 0; i < midtransOrders.Count; i++)
					{
						JObject orderData = midtransOrders[i] as JObject;
						midtransVoucherItem purchaseItem = HelperMidtrans.getMidtrans_purchase_item_from_order_id(((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_ORDER_ID]).Value<string>());
						if (purchaseItem == null)
						{
							continue;
						}
						// Same unpadded day-month-year hour:minute:second text as the other local
						// saves.
						DateTime dateTime = DateTime.ParseExact(((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_TIME]).Value<string>(), HelperMidtrans.MIDTRANS_TOKEN_DATETIME_FORMAT, CultureInfo.InvariantCulture);
						string orderTime = dateTime.Day.ToString() + "-" + dateTime.Month.ToString() + "-" + dateTime.Year.ToString() + " " + dateTime.Hour.ToString() + ":" + dateTime.Minute.ToString() + ":" + dateTime.Second.ToString();
						string paymentStatus = "";
						string statusCode = ((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_STATUS]).Value<string>();
						if (statusCode == HelperMidtrans.STATUS_CODE_OK_RESPONDED && ((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_CHARGED)
						{
							paymentStatus = STATUS_PAYMENT_CONFIRMED;
						}
						else if (statusCode == HelperMidtrans.STATUS_CODE_PENDING && ((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_WAITING_FOR_PAYMENT)
						{
							paymentStatus = STATUS_UNCONFIRMED_PENDING;
						}
						else if (statusCode == HelperMidtrans.STATUS_CODE_DENY && ((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_STATUS]).Value<string>() == HelperMidtrans.MIDTRANS_TRANSACTION_STATUS_DENIED)
						{
							paymentStatus = STATUS_PAYMENT_FAILED;
						}
						else if (statusCode != null && (statusCode.StartsWith("3", StringComparison.Ordinal) || statusCode.StartsWith("4", StringComparison.Ordinal)))
						{
							paymentStatus = STATUS_PAYMENT_ERROR;
						}
						else
						{
							paymentStatus = STATUS_UNCONFIRMED_INVALID;
						}
						// An exception on any order, such as a payment_type missing from the map,
						// stops the loop for the remaining orders. It sets an error result with
						// need_refresh true, and the final pass still runs.
						refDBManager.voucherSavePendingTransaction(getAccountBoundVoucherPendingData(), ((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_ORDER_ID]).Value<string>(), purchaseItem.item_name, purchaseItem.point, orderTime, purchaseItem.price.ToString(), MAP_MIDTRANS_PAYMENT_CHANNEL_TO_UNIVERSAL_PAYMENT[((IEnumerable<JToken>)orderData[HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE]).Value<string>()], orderData.ToString(), paymentStatus, "", "");
					}
				}
			}
			catch (Exception ex4)
			{
				HelperZone.HelperGeneral.log("sync local db error processing response data sync server dratalin : " + ex4.Message);
				result = "{\"status\": \"error\",\"need_refresh\":true}";
			}
			try
			{
				// Reloads the store so the orders just saved are included. Every Midtrans record
				// with need_sync, Snap included, is then reported again with its stored raw
				// response.
				pendingOrders = refDBManager.voucherGetAllData(getAccountBoundVoucherPendingData());
				if (pendingOrders.Count > 0)
				{
					foreach (string orderKey in pendingOrders.Keys)
					{
						VoucherUnconfirmed savedOrder = pendingOrders[orderKey];
						if (savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BANK_TRANSFER || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_ECHANNEL || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BCA_KLIKPAY || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_KLIKBCA || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_MANDIRI_CLICKPAY || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_BRI_EPAY || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_CIMB_CLICKS || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_TELKOMSEL_CASH || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_XL_TUNAI || savedOrder.origin == PAYMENT_MIDTRANS_VOUCHER_INDOSAT_DOMPETKU || savedOrder.origin == PAYMENT_MIDTRANS_INDIRECT_SNAP_API)
						{
							try
							{
								if (savedOrder.status_payment == STATUS_UNCONFIRMED_NEED_SYNC)
								{
									EduHTTPClient eduHTTPClient = new EduHTTPClient(HelperWebEduPattern.DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
									List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
									formData.Add(new KeyValuePair<string, string>("email", refConfigBase.edumarketConfig.accountAttrId));
									formData.Add(new KeyValuePair<string, string>("ops", SYNC_OPS_MODE_STATUS_REPORT));
									formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, refConfigBase.tokenAccount));
									formData.Add(new KeyValuePair<string, string>(HelperWebEduPattern.DRATALIN_TOKEN_LANGUAGE, languageID));
									formData.Add(new KeyValuePair<string, string>("response", savedOrder.response_data_pure));
									FormUrlEncodedContent content = new FormUrlEncodedContent(formData);
									System.Net.HttpStatusCode httpStatusCode = eduHTTPClient.post(content);
									if (httpStatusCode != System.Net.HttpStatusCode.OK)
									{
										eduHTTPClient?.Dispose();
										eduHTTPClient = null;
										throw new Exception("Protocol error - " + httpStatusCode.ToString());
									}
									string responseText = eduHTTPClient.ReadAsString();
									eduHTTPClient?.Dispose();
									eduHTTPClient = null;
									if (responseText != "")
									{
										JObject verifyResult = JObject.Parse(responseText);
										// Verification matches hashMD5 of the stored response
										// text, the same text just posted. Only a verified answer
										// leads to the delete below, and any failure is logged
										// while the record stays undeleted.
										if (((IEnumerable<JToken>)verifyResult["status"]).Value<string>() != "ok" || ((IEnumerable<JToken>)verifyResult["verify"]).Value<string>() != HelperAndroid.HelperCrypto.hashMD5(savedOrder.response_data_pure))
										{
											throw new Exception("sync final dratalin voucher sync error wrong verification code : " + HelperAndroid.HelperCrypto.hashMD5(savedOrder.response_data_pure));
										}
									}
									else
									{
										throw new Exception("Sync dratalin voucher sync error no response data");
									}
									refDBManager.voucherDelPendingPurchase(savedOrder.id, getAccountBoundVoucherPendingData());
								}
							}
							catch (Exception ex5)
							{
								HelperZone.HelperGeneral.log("sync confirmed to dratalin error processing json result :" + savedOrder.toJSONString(true) + " => " + ex5.Message);
							}
						}
						HelperZone.HelperGeneral.log("sync 1 pending transaction done");
					}
				}
				HelperZone.HelperGeneral.log("sync main midtrans transaction done");
				// After the Midtrans passes, the billing handler reloads the Google product list
				// and confirms the collected Google Play purchases. Exceptions here are logged and
				// leave the result unchanged.
				EduMarketAndroidBillingHandlerV2.helperGetAllProductJSON(refMainActivity, refGoogleBillingHandler);
				EduMarketAndroidBillingHandlerV2.helperConfirmPendingPurchaseToDratalin(refMainActivity, refGoogleBillingHandler, googlePurchases);
			}
			catch (Exception ex6)
			{
				HelperZone.HelperGeneral.log("sync final settlement confirm error :" + ex6.Message + " => " + ex6.StackTrace);
			}
			return result;
		}

		/// <summary>
		/// Empty. Each EduHTTPClient is disposed where it is used, and the injected config, DB
		/// manager, billing handler and activity are not disposed here.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
