/*
 * Wraps calls to the Midtrans payment API for voucher purchases and reports every outcome as a
 * JSON string whose "status" is "ok" or "error". Each request body is built by joining the
 * toJSONText() fragments of the detail objects passed in, and is sent with a Basic authorization
 * header. Each public method starts its private async counterpart and blocks until it finishes, so
 * callers get a plain string but their thread waits for the whole network round trip. The private
 * methods catch their own exceptions and turn them into error JSON, so a failed payment normally
 * shows up in the returned status rather than as a thrown exception. Snap initialisation also
 * posts the new token to a second server and accepts it only if that server echoes an MD5 of the
 * stored dratalin token joined with the snap token. Check and cancel take an earlier Midtrans JSON
 * response and reuse its order id to build their URLs.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using HelperZone;
using System.Collections.Generic;
using System.Net.Http.Headers;
using static and_eduplayer.HelperAndroid;

namespace and_eduplayer.paygate
{
    /// <summary>
    /// Holds the account and the dratalin token given at construction. Both are read by
    /// genTransactionID and by the snap verification step, and nothing in the class assigns them
    /// again, so one instance serves a single user for its whole lifetime.
    /// </summary>
    public class MidtransHandler
    {
        /// <summary>
        /// Account identifier. It is hashed into transaction ids and sent as the "email" form field
        /// when a snap token is verified.
        /// </summary>
        private String _userAccount = "";
        /// <summary>
        /// Token for the verification server. It is sent alongside the snap token and is also put
        /// in front of that token when the MD5 the server must echo back is computed.
        /// </summary>
        private String _dratalin_token = "";

        /// <summary>
        /// Stores both values exactly as given, with no check for null or empty. Later, the snap
        /// verification log reports only whether the token is set, not its value.
        /// </summary>
        public MidtransHandler(String userAccount, String dratalinToken)
        {
            this._userAccount = userAccount;
            this._dratalin_token = dratalinToken;
        }

        public String genTransactionID(midtransVoucherItem purchaseItem)
        {
            // The clock is read once, so every component joined below comes from the same instant.
            DateTime mDateNow = DateTime.Now;
            // The components are joined with ToString() and no zero padding, so a month of 3 gives
            // "3" rather than "03", and the length of the string varies. The string is only extra
            // input to the hash below, not a readable timestamp.
            String mCustomDateNow = mDateNow.Year.ToString() + mDateNow.Month.ToString() + mDateNow.Day.ToString() + mDateNow.Hour.ToString() + mDateNow.Minute.ToString() + mDateNow.Second.ToString() + mDateNow.Millisecond.ToString();
            // The result is the Midtrans prefix, then the order-id code looked up by
            // purchaseItem.id, then the absolute MurMurHash3 of the account, a hyphen, and the
            // absolute MurMurHash3 of an MD5 over the account, a new Guid and the time string. The
            // first hash is the same on every call for this account, so ids can be tied to the
            // user. The Guid makes the second part differ even for two calls in the same
            // millisecond.
            return HelperMidtrans.PREFIX_TRANSACTION_ID_MIDTRANS + HelperMidtrans.MIDTRANS_VOUCHER_ORDER_ID_MAP[purchaseItem.id] + Math.Abs(MurMurHash3.Hash(this._userAccount)).ToString() + "-" + Math.Abs(MurMurHash3.Hash(HelperCrypto.hashMD5(this._userAccount + Guid.NewGuid().ToString() + mCustomDateNow))).ToString();
        }

        /// <summary>
        /// Blocking entry point for snap initialisation. On success the returned JSON has status
        /// "ok", the exact payload sent under "request", and the verified token under "token".
        /// Failures that the private method handles come back with status "error", an empty request
        /// object and an empty token.
        /// </summary>
        public String initSnapPurchase(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransExpiryObject expiryItem)
        {
            String response = "";
            // Calling the async method starts it straight away. Its work up to the first await
            // runs on this thread before Wait is reached.
            Task<String> tasky = internal_initSnapPurchase(transaction, purchaseItem, customerDetail, expiryItem);
            try
            {
                // Wait blocks until both HTTP round trips have finished. If the task faults, the
                // exception surfaces here, and the catch turns it into an empty response.
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay bank transfer : " + ex.Message);
                response = "";
            }
            // The private method only ever returns one of its literal JSON strings, so a blank
            // result here means the task itself failed. That case becomes an exception. Error JSON
            // from the private method is passed back unchanged, and the caller must inspect its
            // status.
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Blocking wrapper for the order status query. The argument must be a JSON object text
        /// that holds both the transaction id key and the order id key. Otherwise the result is an
        /// error with info "Invalid response feed".
        /// </summary>
        public String checkOrderStatus(String midtransJSONResponse)
        {
            String response = "";
            Task<String> tasky = internal_checkOrderStatus(midtransJSONResponse);
            try
            {
                // Blocks until the GET completes. The rule that turns a blank result into an
                // exception works the same way as in initSnapPurchase.
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error check order status : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Blocking wrapper for order cancellation. It reads the order id from the given JSON
        /// exactly as checkOrderStatus does, and returns the cancel endpoint's body wrapped under
        /// "response".
        /// </summary>
        public String cancelOrder(String midtransJSONResponse)
        {
            String response = "";
            Task<String> tasky = internal_cancelOrder(midtransJSONResponse);
            try
            {
                // Blocks until the cancel POST and the body read finish.
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error cancel order : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Blocking wrapper for a bank transfer charge. The result keeps the raw Midtrans body
        /// under "response" and leaves "payment_redirect" empty.
        /// </summary>
        public String payBankTransfer(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransBankTransfer bankTransfer)
        {
            String response = "";
            Task<String> tasky = internal_payBankTransfer(transaction, purchaseItem, customerDetail, bankTransfer);
            try
            {
                // Blocks until the charge completes. A blank result becomes an exception, while
                // error JSON is returned as is.
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay bank transfer : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Blocking wrapper for the Mandiri echannel charge. Its success JSON has only the status,
        /// info and response keys and no payment_redirect, so code that reads that key must allow
        /// for it being absent here.
        /// </summary>
        public String payMandiriBill(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransMandiriEchannel echannelItem)
        {
            String response = "";
            Task<String> tasky = internal_payMandiriBill(transaction, purchaseItem, customerDetail, echannelItem);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay mandiri bill : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// One of three charge wrappers whose success JSON carries a redirect URL taken from the
        /// Midtrans reply. The other two are payBRIEpay and payCIMBClicks.
        /// </summary>
        public String payBCAKlikpay(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransBCAKlikpay bcaKlikpay)
        {
            String response = "";
            Task<String> tasky = internal_payBCAKlikpay(transaction, purchaseItem, customerDetail, bcaKlikpay);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay bca klikpay : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Charge wrapper for KlikBCA. Unlike payBCAKlikpay, it never reads a redirect URL, so
        /// payment_redirect stays empty.
        /// </summary>
        public String payKlikBCA(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransKlikBCA klikBCA)
        {
            String response = "";
            Task<String> tasky = internal_payKlikBCA(transaction, purchaseItem, customerDetail, klikBCA);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay klikbca : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Charge wrapper for Mandiri Clickpay. The mandiriClickpay object supplies the
        /// method-specific part of the body.
        /// </summary>
        public String payMandiriClickpay(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransMandiriClickpay mandiriClickpay)
        {
            String response = "";
            Task<String> tasky = internal_payMandiriClickpay(transaction, purchaseItem, customerDetail, mandiriClickpay);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay mandiriClickpay : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Charge wrapper for BRI Epay. It takes no method-specific object, and its success result
        /// includes a redirect URL.
        /// </summary>
        public String payBRIEpay(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail)
        {
            String response = "";
            Task<String> tasky = internal_payBRIEpay(transaction, purchaseItem, customerDetail);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay payBRIEpay : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Charge wrapper for CIMB Clicks. The cimbClicks fragment goes into the body, and a
        /// redirect URL is returned on success.
        /// </summary>
        public String payCIMBClicks(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransCIMBClicks cimbClicks)
        {
            String response = "";
            Task<String> tasky = internal_payCIMBClicks(transaction, purchaseItem, customerDetail, cimbClicks);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay payCIMBClicks : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Charge wrapper for Telkomsel Flash. The tflash object supplies the method-specific
        /// fragment, and payment_redirect stays empty.
        /// </summary>
        public String payTelkomselFlash(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransTelkomselCash tflash)
        {
            String response = "";
            Task<String> tasky = internal_payTelkomselFlash(transaction, purchaseItem, customerDetail, tflash);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay payTelkomselFlash : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Charge wrapper for XL Tunai. Like payBRIEpay it has no method-specific object, but it
        /// does not read a redirect URL.
        /// </summary>
        public String payXLTunai(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail)
        {
            String response = "";
            Task<String> tasky = internal_payXLTunai(transaction, purchaseItem, customerDetail);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay payXLTunai : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Charge wrapper for Indosat Dompetku. The isat object supplies the method-specific
        /// fragment.
        /// </summary>
        public String payIndosatDompetku(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransIndosatDompetku isat)
        {
            String response = "";
            Task<String> tasky = internal_payIndosatDompetku(transaction, purchaseItem, customerDetail, isat);
            try
            {
                tasky.Wait();
                response = tasky.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("midtrans error pay payIndosatDompetku : " + ex.Message);
                response = "";
            }
            if (response.Trim() == "")
            {
                throw new Exception("Data processing error !");
            }
            return response;
        }
        /// <summary>
        /// Performs two requests in order: first the snap token request to Midtrans, then a form
        /// post to the verification server. Status "ok" is returned only when both succeed and the
        /// echoed hash matches. Every other outcome yields status "error".
        /// </summary>
        private async Task<String> internal_initSnapPurchase(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransExpiryObject expiryItem)
        {
            // Declared outside the try so that the client can be disposed after the catch,
            // whichever path was taken.
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"request\":{},\"token\":\"\"}";
            try
            {
                HelperGeneral.log("midtrans init snap response starter");
                // The client is constructed with the snap URL and a timeout value from HelperHTTP.
                // The request message below names the same URL again.
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_SNAP_INIT_TOKEN, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                // The Basic credential comes already Base64-encoded from HelperMidtrans, so no
                // encoding happens here.
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The body is built by plain string joining. The enable-payment constant is
                // followed directly by the transaction fragment with no separator, so any
                // separator after it has to come from the constant itself. Each toJSONText()
                // fragment must be a key/value member rather than a whole object for these braces
                // to produce valid JSON.
                String jsonPayload = "{" + HelperMidtrans.MIDTRANS_SNAP_ENABLE_PAYMENT + transaction.toJSONText() + "," + expiryItem.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_SNAP_INIT_TOKEN);
                request.Content = new StringContent(jsonPayload);
                // StringContent defaults to text/plain, so the header is replaced with
                // application/json before sending.
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                // Both 200 and 201 count as success here, whereas the charge methods accept only
                // 200.
                if (resultStatusCode == HttpStatusCode.OK || resultStatusCode == HttpStatusCode.Created)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans init snap response received : " + midtransResponse);
                    JObject midtransToken = JObject.Parse(midtransResponse);
                    // If the token key is missing, this read fails and the catch below returns the
                    // generic payment error.
                    String temp_token = midtransToken[HelperMidtrans.MIDTRANS_JSON_KEY_SNAP_TOKEN].Value<String>();

                    //=======VERIFY MIDTRANS INIT=======
                    EduHTTPClient verify_socket = new EduHTTPClient(HelperWebEduPattern.DRATALIN_VOUCHER_INIT_PAYMENT_GATEWAY_MIDTRANS, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                    // The form fields sent for verification are the dratalin token, the account as
                    // "email", the exact JSON sent to Midtrans, and the snap token just received.
                    List<KeyValuePair<String, String>> values = new List<KeyValuePair<String, String>>();
                    values.Add(new KeyValuePair<String, String>(HelperWebEduPattern.DRATALIN_TOKEN_PARAM, this._dratalin_token));
                    values.Add(new KeyValuePair<String, String>("email", this._userAccount));
                    values.Add(new KeyValuePair<String, String>("request", jsonPayload));
                    values.Add(new KeyValuePair<String, String>("purchase_token", temp_token));
                    // FormUrlEncodedContent sends application/x-www-form-urlencoded, so values
                    // such as the JSON payload are URL-encoded.
                    var verify_req = new FormUrlEncodedContent(values);
                    HelperGeneral.log("API jalratra init notif purchase email : " + this._userAccount);
                    HelperGeneral.log("API jalratra init notif purchase request : " + jsonPayload);
                    HelperGeneral.log("API jalratra init notif purchase purchase_token : " + temp_token);
                    HelperGeneral.log("API jalratra init notif purchase dratalin token set : " + !String.IsNullOrEmpty(this._dratalin_token));
                    // postAsync returns only the status code. The body is read afterwards from the
                    // same client with ReadAsStringAsync, so that read must come after the post.
                    HttpStatusCode verify_statusCode = await verify_socket.postAsync(verify_req);
                    HelperGeneral.log("API jalratra init notif purchase 2");
                    // Only 200 is accepted from the verification server.
                    if (verify_statusCode == HttpStatusCode.OK)
                    {
                        String verify_response = await verify_socket.ReadAsStringAsync();
                        HelperGeneral.log("API jalratra init notif purchase 3 data : " + verify_response);
                        JObject verify_tokenize = JObject.Parse(verify_response);
                        // The reply must be JSON with a "verify" field. A reply without it fails
                        // here and ends in the generic error.
                        String verify_token = verify_tokenize["verify"].Value<String>();
                        // Acceptance rule: verify must equal the MD5 of the dratalin token
                        // followed by the snap token. For example, token "t" and snap token "s"
                        // hash the string "ts". The comparison is ordinal string equality, so the
                        // case of the hex digits from HelperCrypto.hashMD5 and from the server
                        // must match.
                        if (verify_token == HelperCrypto.hashMD5(this._dratalin_token + temp_token))
                        {
                            // The payload that was sent is embedded as a JSON object under
                            // "request", and the token is placed between quotes, so the caller
                            // receives both in one string.
                            response = "{\"status\":\"ok\",\"info\":\"Payment init executed successfully\",\"request\":" + jsonPayload + ",\"token\":\"" + temp_token + "\"}";
                        }
                        else
                        {
                            // A mismatched hash is reported as a distinct error result rather than
                            // an exception, so its info text differs from the generic catch
                            // message.
                            response = "{\"status\":\"error\",\"info\":\"dratalin init purchase invalid\",\"request\":{},\"token\":\"\"}";
                        }
                    }
                    else
                    {
                        // On a non-200 reply, the body is read only for logging. The throw is
                        // caught by this method's own catch, so the caller sees info "Payment
                        // error occured" rather than the status code.
                        String verify_response = await verify_socket.ReadAsStringAsync();
                        HelperGeneral.log("API jalratra init notif purchase error : " + verify_response);
                        throw new Exception("API jalratra init notif purchase error - " + verify_statusCode.ToString());
                    }
                }
                else
                {
                    // Snap rejected the request, and the status enum name goes into info. For
                    // example, 401 becomes "error response:Unauthorized", while a code with no
                    // enum name appears as its number.
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"request\":{},\"token\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                // Every exception in the try, including the thrown verification failure, collapses
                // into this one message. The details appear only in the log.
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"request\":{},\"token\":\"\"}";
                HelperGeneral.log("Payment init failed : " + ex.Message);
            }
            // Reached after both success and failure because the catch does not rethrow. socket2
            // is still null only if the failure came before or during its construction.
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Queries the status endpoint for the order id found in the given JSON and wraps the raw
        /// reply. It works in two stages: a local parse whose failure returns at once, then the
        /// HTTP call.
        /// </summary>
        private async Task<String> internal_checkOrderStatus(String midtransJSONResponse)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                String trans_order = "";
                // The inner try separates bad input from network errors, so each gets its own info
                // text.
                try
                {
                    JObject midtransJSONObject = JObject.Parse(midtransJSONResponse);
                    // The transaction id is read and then discarded. This only requires the key to
                    // be present: reading an absent key throws and sends control to the inner
                    // catch.
                    midtransJSONObject[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_ID].Value<String>();
                    trans_order = midtransJSONObject[HelperMidtrans.MIDTRANS_JSON_KEY_ORDER_ID].Value<String>();
                }
                catch (Exception ex)
                {
                    HelperGeneral.log("midtrans response json invalid : " + ex.Message);
                    response = "{\"status\":\"error\",\"info\":\"Invalid response feed\",\"response\":{},\"payment_redirect\":\"\"}";
                    // socket2 is still null at this point, so returning early leaves nothing to
                    // dispose.
                    return response;
                }

                // The status URL is built from the order id by
                // HelperMidtrans.getMidtrans_url_status_order.
                socket2 = new EduHTTPClient(HelperMidtrans.getMidtrans_url_status_order(trans_order), HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // getAsync returns only the status code, and ReadAsStringAsync on the same client
                // then reads the stored body. ResponseContentRead asks for the whole body to be
                // buffered before the call completes.
                var result = await socket2.getAsync(HttpCompletionOption.ResponseContentRead);
                if (result == HttpStatusCode.OK)
                {
                    String midtransResponse = await socket2.ReadAsStringAsync();
                    HelperGeneral.log("midtrans check response received : " + midtransResponse);
                    // The Midtrans body is inserted verbatim as the value of "response", so the
                    // result is valid JSON only if that body is itself a JSON value.
                    response = "{\"status\":\"ok\",\"info\":\"Payment check executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    // A non-200 code goes into info by enum name. For example, 404 gives "error
                    // response:NotFound".
                    response = "{\"status\":\"error\",\"info\":\"error response:" + result.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                // Network or read failures end here, with a message distinct from the
                // invalid-input case above.
                response = "{\"status\":\"error\",\"info\":\"Payment check error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment check failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Uses the same input parsing and result shape as internal_checkOrderStatus, but posts to
        /// the cancel URL instead of sending a GET.
        /// </summary>
        private async Task<String> internal_cancelOrder(String midtransJSONResponse)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                String trans_order = "";
                try
                {
                    JObject midtransJSONObject = JObject.Parse(midtransJSONResponse);
                    // As in the status check, this read only enforces that the transaction id key
                    // is present.
                    midtransJSONObject[HelperMidtrans.MIDTRANS_JSON_KEY_TRANSACTION_ID].Value<String>();
                    trans_order = midtransJSONObject[HelperMidtrans.MIDTRANS_JSON_KEY_ORDER_ID].Value<String>();
                }
                catch (Exception ex)
                {
                    HelperGeneral.log("midtrans response json invalid : " + ex.Message);
                    response = "{\"status\":\"error\",\"info\":\"Invalid response feed\",\"response\":{},\"payment_redirect\":\"\"}";
                    return response;
                }
                // The cancel URL is derived from the order id by
                // HelperMidtrans.getMidtrans_url_cancel_order.
                socket2 = new EduHTTPClient(HelperMidtrans.getMidtrans_url_cancel_order(trans_order), HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The cancel request is a POST with null content, so the order id in the URL is
                // its only input. The body is read afterwards from the client.
                var result = await socket2.postAsync(null);
                if (result == HttpStatusCode.OK)
                {
                    String midtransResponse = await socket2.ReadAsStringAsync();
                    HelperGeneral.log("midtrans cancel order response received : " + midtransResponse);
                    // On success the raw cancel reply is wrapped under "response", in the same way
                    // as a status check.
                    response = "{\"status\":\"ok\",\"info\":\"Order cancellation executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + result.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                // Any failure after parsing, including in the POST or the body read, yields this
                // single message.
                response = "{\"status\":\"error\",\"info\":\"Order cancellation error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Order cancellation failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Template followed by every charge method below: POST one JSON body to the charge
        /// endpoint, accept only 200, wrap the raw body under "response", and map any other code or
        /// exception to status "error".
        /// </summary>
        private async Task<String> internal_payBankTransfer(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransBankTransfer bankTransfer)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The body starts with payment_type set to this method's type constant, then the
                // transaction, bank transfer, item and customer fragments in that order, each
                // joined by a comma.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_BANK_TRANSFER + "\"," + transaction.toJSONText() + "," + bankTransfer.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                // Only 200 counts as success here. A 201 from the charge endpoint would be
                // reported as "error response:Created".
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans pay order bank transfer response received : " + midtransResponse);
                    // The raw reply is kept whole so the caller can read the bank-specific details
                    // from it.
                    response = "{\"status\":\"ok\",\"info\":\"Bank payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building the body, sending or reading all produce this same info
                // text.
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment bank transfer failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }

        /// <summary>
        /// Charges via Mandiri echannel using the same template as the bank transfer method.
        /// </summary>
        private async Task<String> internal_payMandiriBill(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransMandiriEchannel echannelItem)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The echannel fragment takes the method-specific slot between the transaction and
                // the item.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_MANDIRI_ECHANNEL + "\"," + transaction.toJSONText() + "," + echannelItem.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans pay order mandiri echannel response received : " + midtransResponse);
                    // This success string closes right after "response" and has no
                    // payment_redirect key, unlike this method's error strings and the other
                    // charge results.
                    response = "{\"status\":\"ok\",\"info\":\"Mandiri echannel payment executed successfully\",\"response\":" + midtransResponse + "}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                // Failure details go only to the log, and the caller sees the generic info text.
                HelperGeneral.log("Payment mandiri echannel failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }

        /// <summary>
        /// Charges via BCA Klikpay and, on success, lifts the redirect URL out of the reply into
        /// payment_redirect.
        /// </summary>
        private async Task<String> internal_payBCAKlikpay(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransBCAKlikpay bcaKlikpay)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The bcaKlikpay fragment fills the method-specific slot.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_IBANK_BCA_KLIKPAY + "\"," + transaction.toJSONText() + "," + bcaKlikpay.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    // The body is parsed only to read the redirect URL. It is still embedded in
                    // the result as the original text.
                    JObject midtransJSON = JObject.Parse(midtransResponse);
                    // If the redirect key is missing, this read throws and the whole charge is
                    // reported as "Payment error occured", even though Midtrans answered 200.
                    String payment_redirect_urls = midtransJSON[HelperMidtrans.MIDTRANS_JSON_KEY_REDIRECT_URL].Value<String>();
                    HelperGeneral.log("midtrans pay order bca klikpay response received : " + midtransResponse);
                    // The URL is placed between quotes as received, so the caller can take it from
                    // payment_redirect without looking inside response.
                    response = "{\"status\":\"ok\",\"info\":\"BCA Klikpay payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"" + payment_redirect_urls + "\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment bca klikpay failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Charges via KlikBCA with the plain template and no redirect handling.
        /// </summary>
        private async Task<String> internal_payKlikBCA(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransKlikBCA klikBCA)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The klikBCA fragment fills the method-specific slot.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_IBANK_KLIKBCA + "\"," + transaction.toJSONText() + "," + klikBCA.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans pay order klikbca response received : " + midtransResponse);
                    // payment_redirect is always empty for this method.
                    response = "{\"status\":\"ok\",\"info\":\"KlikBCA payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment klikbca failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }

        /// <summary>
        /// Charges via Mandiri Clickpay with the plain template.
        /// </summary>
        private async Task<String> internal_payMandiriClickpay(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransMandiriClickpay mandiriClickpay)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The mandiriClickpay fragment fills the method-specific slot.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_MANDIRI_CLICKPAY + "\"," + transaction.toJSONText() + "," + mandiriClickpay.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans pay order mandiri cklickpay response received : " + midtransResponse);
                    // The raw reply is wrapped under "response" with an empty payment_redirect.
                    response = "{\"status\":\"ok\",\"info\":\"Mandiri Clickpay payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment Mandiri Clickpay failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Charges via BRI Epay. It has no method-specific fragment, and on success it extracts the
        /// redirect URL the same way as the BCA Klikpay method.
        /// </summary>
        private async Task<String> internal_payBRIEpay(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // payment_type is followed straight by the transaction, item and customer
                // fragments.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_BRI_EPAY + "\"," + transaction.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    JObject midtransJSON = JObject.Parse(midtransResponse);
                    // A 200 reply without the redirect key still ends as the generic payment
                    // error, because this read throws.
                    String payment_redirect_urls = midtransJSON[HelperMidtrans.MIDTRANS_JSON_KEY_REDIRECT_URL].Value<String>();
                    HelperGeneral.log("midtrans pay order bri epay response received : " + midtransResponse);
                    response = "{\"status\":\"ok\",\"info\":\"BRI EPay payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"" + payment_redirect_urls + "\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment BRI Epay failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Charges via CIMB Clicks, with the same redirect extraction as the BCA Klikpay and BRI
        /// Epay methods.
        /// </summary>
        private async Task<String> internal_payCIMBClicks(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransCIMBClicks cimbClicks)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The cimbClicks fragment fills the method-specific slot.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_CIMB_CLICKS + "\"," + transaction.toJSONText() + "," + cimbClicks.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    JObject midtransJSON = JObject.Parse(midtransResponse);
                    // This read must succeed for the charge to count as "ok". A missing redirect
                    // key falls into the catch.
                    String payment_redirect_urls = midtransJSON[HelperMidtrans.MIDTRANS_JSON_KEY_REDIRECT_URL].Value<String>();
                    HelperGeneral.log("midtrans pay order cimb clicks response received : " + midtransResponse);
                    response = "{\"status\":\"ok\",\"info\":\"CIMB Clicks payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"" + payment_redirect_urls + "\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment CIMB Clicks failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Charges via Telkomsel Flash with the plain template.
        /// </summary>
        private async Task<String> internal_payTelkomselFlash(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransTelkomselCash tflash)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The tflash fragment fills the method-specific slot.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_TELKOMSEL_CASH + "\"," + transaction.toJSONText() + "," + tflash.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans pay order telkomsel flash response received : " + midtransResponse);
                    // payment_redirect stays empty, so any follow-up data has to be read from the
                    // raw reply.
                    response = "{\"status\":\"ok\",\"info\":\"Telkomsel Flash payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment Telkomsel Flash failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Charges via XL Tunai. Like BRI Epay it takes no method-specific fragment, but it does
        /// not read a redirect URL.
        /// </summary>
        private async Task<String> internal_payXLTunai(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The body holds only payment_type, transaction, item and customer.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_XL_TUNAI + "\"," + transaction.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans pay order XL Tunai response received : " + midtransResponse);
                    // The raw reply is wrapped under "response" with an empty payment_redirect.
                    response = "{\"status\":\"ok\",\"info\":\"XL Tunai payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment XL Tunai failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                socket2.Dispose();
            }
            return response;
        }
        /// <summary>
        /// Charges via Indosat Dompetku with the plain template.
        /// </summary>
        private async Task<String> internal_payIndosatDompetku(midtransTransactionDetail transaction, midtransVoucherItem purchaseItem, midtransCustomerDetail customerDetail, midtransIndosatDompetku isat)
        {
            EduHTTPClient socket2 = null;
            String response = "{\"status\":\"error\",\"info\":\"\",\"response\":{},\"payment_redirect\":\"\"}";
            try
            {
                socket2 = new EduHTTPClient(HelperMidtrans.API_MIDTRANS_CHARGE_POST, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
                socket2.addAcceptHeader("application/json");
                socket2.addHeaderKey("Authorization", "Basic " + HelperMidtrans.CURRENT_SERVER_CODE_SYSTEM_B64);
                // The isat fragment fills the method-specific slot.
                String jsonPayload = "{\"" + HelperMidtrans.MIDTRANS_JSON_KEY_PAYMENT_TYPE + "\":" + "\"" + HelperMidtrans.MIDTRANS_TRANSACTION_TYPE_INDOSAT_DOMPETKU + "\"," + transaction.toJSONText() + "," + isat.toJSONText() + "," + purchaseItem.toJSONText() + "," + customerDetail.toJSONText() + "}";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, HelperMidtrans.API_MIDTRANS_CHARGE_POST);
                request.Content = new StringContent(jsonPayload);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await socket2.sendAsync(request);
                HttpStatusCode resultStatusCode = result.StatusCode;
                if (resultStatusCode == HttpStatusCode.OK)
                {
                    String midtransResponse = await result.Content.ReadAsStringAsync();
                    HelperGeneral.log("midtrans pay order indosat dompetku response received : " + midtransResponse);
                    // The raw reply is wrapped under "response" with an empty payment_redirect.
                    response = "{\"status\":\"ok\",\"info\":\"Indosat Dompetku payment executed successfully\",\"response\":" + midtransResponse + ",\"payment_redirect\":\"\"}";
                }
                else
                {
                    response = "{\"status\":\"error\",\"info\":\"error response:" + resultStatusCode.ToString() + "\",\"response\":{},\"payment_redirect\":\"\"}";
                }
            }
            catch (Exception ex)
            {
                response = "{\"status\":\"error\",\"info\":\"Payment error occured\",\"response\":{},\"payment_redirect\":\"\"}";
                HelperGeneral.log("Payment INdosat Dompetku failed : " + ex.Message);
            }
            if (socket2 != null)
            {
                // Disposal runs on every path that created the client, because no exception
                // escapes the catch above.
                socket2.Dispose();
            }
            return response;
        }
    }
}
