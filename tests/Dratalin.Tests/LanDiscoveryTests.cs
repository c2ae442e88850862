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
			Environment.SetEnvironmentVariable("DRATALIN_NSD_SERVICES", "desk=127.0.0.1:8080;lab=192.0.2.9:80;desk-again=127.0.0.1:8080");
			try {
				var (status, body) = app.get("server-lists.php", LocalServer.engineHeaders(app));

				Assert.Equal(200, status);
				string localName = Dns.GetHostEntry("127.0.0.1").HostName;
				Assert.Equal("{\"status\":\"ok\",\"servers\":[{\"name\":\"" + localName + "\",\"ip\":\"127.0.0.1:8080\"},{\"name\":\"PC-192.0.2.9:80\",\"ip\":\"192.0.2.9:80\"}]}", body);
			} finally {
				Environment.SetEnvironmentVariable("DRATALIN_NSD_SERVICES", null);
			}
		}
	}
}
