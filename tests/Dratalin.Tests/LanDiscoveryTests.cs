/*
 * Checks the LAN server list route against three discovered services given through an environment
 * variable, one of them repeated, and expects each address once with its name.
 */
using System;
using System.Net;
using Xunit;

namespace Dratalin.Tests
{
	[Collection("app")]
	public class LanDiscoveryTests
	{
		private readonly AppFixture app;

		public LanDiscoveryTests(AppFixture app) { this.app = app; }

		[Fact]
		public void serverListNamesEachServerFoundOnceWithItsAddress()
		{
			Environment.SetEnvironmentVariable("DRATALIN_NSD_SERVICES", "127-0-0-1;192-0-2-9;127-0-0-1");
			try {
				var (status, body) = app.get("server-lists.php", LocalServer.engineHeaders(app));

				Assert.Equal(200, status);
				string localName = Dns.GetHostEntry("127.0.0.1").HostName;
				Assert.Equal("{\"status\":\"ok\",\"servers\":[{\"name\":\"" + localName + "\",\"ip\":\"127.0.0.1\"},{\"name\":\"PC-192.0.2.9\",\"ip\":\"192.0.2.9\"}]}", body);
			} finally {
				// Cleared in finally so these services do not carry over into other tests of the
				// shared app collection.
				Environment.SetEnvironmentVariable("DRATALIN_NSD_SERVICES", null);
			}
		}
	}
}
