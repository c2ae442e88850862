// Stand-in for the Midtrans payment gateway (api.midtrans.com/v2 and app.midtrans.com/snap/v1): the calls the app makes,
// Snap token, charge, order status and cancel. Nobody pays here: every charge stays pending and no order is ever settled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
	/// <summary>
	/// On 127.0.0.1, a second listener of the store server's process. The app reaches it when its Midtrans addresses
	/// point at http://127.0.0.1:port (the host's DRATALIN_MIDTRANS_URL). Orders live in memory.
	/// </summary>
	public class MidtransGateway
	{
		public int port;
		private HttpListener listener;
		private readonly Dictionary<string, JObject> orders = new Dictionary<string, JObject>();

		/* the redirect channels : the buyer finishes at the bank's page */
		private static readonly string[] REDIRECT_TYPES = { "bca_klikpay", "bri_epay", "cimb_clicks" };

		public static MidtransGateway start(int port)
		{
			MidtransGateway gateway = new MidtransGateway();
			gateway.listener = Store.listen(ref port, gateway.answer);
			gateway.port = port;
			return gateway;
		}

		public void stop()
		{
			listener.Close();
		}

		private void answer(HttpListenerContext ctx)
		{
			int status = 200;
			JObject reply;
			try {
				string path = ctx.Request.Url.AbsolutePath;
				string body;
				using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				string[] parts = path.Trim('/').Split('/');
				lock (orders) {
					if (ctx.Request.HttpMethod == "POST" && path == "/snap/v1/transactions") {
						status = 201;
						reply = snapToken(ctx.Request.Url.GetLeftPart(UriPartial.Authority));
					} else if (ctx.Request.HttpMethod == "POST" && path == "/v2/charge") {
						reply = charge(JObject.Parse(body), ctx.Request.Url.GetLeftPart(UriPartial.Authority));
					} else if (parts.Length == 3 && parts[0] == "v2" && (parts[2] == "status" && ctx.Request.HttpMethod == "GET" || parts[2] == "cancel" && ctx.Request.HttpMethod == "POST")) {
						JObject order;
						if (!orders.TryGetValue(Uri.UnescapeDataString(parts[1]), out order)) {
							status = 404;
							reply = new JObject(new JProperty("status_code", "404"), new JProperty("status_message", "Transaction doesn't exist."));
						} else
							reply = (JObject)(parts[2] == "status" ? order : cancel(order)).DeepClone();
					} else {
						status = 404;
						reply = new JObject(new JProperty("status_code", "404"), new JProperty("status_message", "Not found"));
					}
				}
				Console.WriteLine("Midtrans gateway: " + ctx.Request.HttpMethod + " " + path + " -> " + status + " " + reply["transaction_status"]);
			} catch (Exception ex) {
				status = 500;
				reply = new JObject(new JProperty("status_code", "500"), new JProperty("status_message", ex.Message));
			}
			byte[] data = Encoding.UTF8.GetBytes(reply.ToString(Newtonsoft.Json.Formatting.None));
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/json";
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.Close();
		}

		/* a Snap token for the order; the order itself starts when the buyer picks a channel on Snap's page */
		private static JObject snapToken(string root)
		{
			string token = Guid.NewGuid().ToString();
			return new JObject(new JProperty("token", token), new JProperty("redirect_url", root + "/snap/v2/vtweb/" + token));
		}

		/* a new order of the request's payment type and amount, waiting for the payment */
		private JObject charge(JObject request, string root)
		{
			string type = (string)request["payment_type"];
			string orderId = (string)request["transaction_details"]["order_id"];
			if (orders.ContainsKey(orderId))
				return new JObject(new JProperty("status_code", "406"), new JProperty("status_message", "The request could not be processed because order_id has been utilized"));
			JObject order = new JObject();
			order["status_code"] = "201";
			order["status_message"] = "Success, " + type + " transaction is created";
			order["transaction_id"] = Guid.NewGuid().ToString();
			order["order_id"] = orderId;
			order["gross_amount"] = ((long)request["transaction_details"]["gross_amount"]).ToString() + ".00";
			order["payment_type"] = type;
			order["transaction_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			order["transaction_status"] = "pending";
			if (Array.IndexOf(REDIRECT_TYPES, type) >= 0)
				order["redirect_url"] = root + "/v2/" + type + "/redirect/" + order["transaction_id"];
			orders[orderId] = order;
			return order;
		}

		/* a pending order is cancelled; one cancelled already cannot change */
		private static JObject cancel(JObject order)
		{
			if ((string)order["transaction_status"] != "pending")
				return new JObject(new JProperty("status_code", "412"), new JProperty("status_message", "Merchant cannot modify the status of the transaction"));
			order["status_code"] = "200";
			order["status_message"] = "Success, transaction is canceled";
			order["transaction_status"] = "cancel";
			return order;
		}
	}
}
