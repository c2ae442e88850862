using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using and_eduplayer;
using HelperZone;
using Xunit;

namespace Dratalin.Tests
{
	/// <summary>
	/// Calls of the local server as the page makes them: the key exchange of README "Start" for the action
	/// routes (.php), and form POSTs.
	/// </summary>
	public static class LanRoutes
	{
		private static readonly HttpClient HTTP = new HttpClient() { Timeout = TimeSpan.FromSeconds(90) };

		public static Dictionary<string, string> keyHeaders(AppFixture app)
		{
			string pageKey = "page" + Guid.NewGuid().ToString("N");
			string reply = app.console("edu_private_html_engine||" + pageKey, "setprivateapp(");
			string appKey = reply.Split('\'')[1];
			string text = "lan" + Guid.NewGuid().ToString("N");
			string key = sha1(text + appKey);
			return new Dictionary<string, string> {
				{ "x-edu-sec-data", text },
				{ "x-edu-sec-key", key },
				{ "x-edu-sec-recheck", sha1(key + pageKey) },
			};
		}

		public static (int status, string body) post(string route, Dictionary<string, string> fields, Dictionary<string, string> headers = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://localhost:" + HelperHTTP.HTTP_SERVER_PORT + "/" + HelperWebPattern.PATTERN_COMBINED_ENGINE_SECURITY + "/" + route);
			request.Headers.UserAgent.ParseAdd(HelperWebPattern.JALRATRA_SECURITY_USER_AGENT);
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					request.Headers.Add(h.Key, h.Value);
			request.Content = new FormUrlEncodedContent(fields);
			HttpResponseMessage response = HTTP.Send(request);
			return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
		}

		private static string sha1(string text)
		{
			return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}
	}

	[Collection("app")]
	public class LanDiscoveryTests
	{
		private readonly AppFixture app;

		public LanDiscoveryTests(AppFixture app) { this.app = app; }

		[Fact]
		public void serverListNamesEachServerFoundOnceWithItsAddress()
		{
			Environment.SetEnvironmentVariable("DRATALIN_NSD_SERVICES", "desk=127.0.0.1:8080;lab=192.0.2.9:80;desk-again=127.0.0.1:8080");
			try {
				var (status, body) = app.get("server-lists.php", LanRoutes.keyHeaders(app));

				Assert.Equal(200, status);
				string localName = Dns.GetHostEntry("127.0.0.1").HostName;
				Assert.Equal("{\"status\":\"ok\",\"servers\":[{\"name\":\"" + localName + "\",\"ip\":\"127.0.0.1:8080\"},{\"name\":\"PC-192.0.2.9:80\",\"ip\":\"192.0.2.9:80\"}]}", body);
			} finally {
				Environment.SetEnvironmentVariable("DRATALIN_NSD_SERVICES", null);
			}
		}
	}
}
