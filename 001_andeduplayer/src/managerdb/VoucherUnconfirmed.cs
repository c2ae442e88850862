/*
 * SQLite-net row for a voucher payment not yet confirmed, which toJSON turns into a JObject for
 * callers; sensitive fields go in only on request.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using SQLite;

namespace and_eduplayer.managerdb
{
    /// <summary>
    /// user voucher payment unconfirmed
    /// </summary>
    public class VoucherUnconfirmed
    {
        [PrimaryKey][MaxLength(100)]
        public string id { get; set; }

        [MaxLength(100)]
        public string label { get; set; }

        /// <summary>
        /// A long integer, so it becomes a JSON number, while price_final is kept as text.
        /// </summary>
        public long nominal_poin { get; set; }

        [MaxLength(50)]
        public string time_order { get; set; }

        [MaxLength(50)]
        public string price_final { get; set; }

        [MaxLength(20)]
        public string origin { get; set; }

        /// <summary>
        /// Raw response data, emitted only when toJSON is asked to include response data.
        /// </summary>
        public string response_data_pure { get; set; }

        [MaxLength(20)]
        public string status_payment { get; set; }

        [MaxLength(50)]
        public string account_bound { get; set; }

        [DefaultValue("")]
        public string special_token { get; set; }

        [DefaultValue("")]
        public string special_signature { get; set; }

        /// <summary>
        /// JObject.ToString writes indented JSON.
        /// </summary>
        public string toJSONString(bool includeResponseData)
        {
            return toJSON(includeResponseData).ToString();
        }

        /// <summary>
        /// account_bound is never written; response_data_pure goes out under the key
        /// "response_data", and it, special_token and special_signature appear only when
        /// includeResponseData is true.
        /// </summary>
        public JObject toJSON(bool includeResponseData)
        {
            var record = new JObject();
            record["id"] = id;
            record["label"] = label;
            record["nominal_poin"] = nominal_poin;
            record["time_order"] = time_order;
            record["price_final"] = price_final;
            record["origin"] = origin;
            record["status_payment"] = status_payment;
            if (includeResponseData)
            {
                record["response_data"] = response_data_pure;
                record["special_token"] = special_token;
                record["special_signature"] = special_signature;
            }
            return record;
        }

    }
}
