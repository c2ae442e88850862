using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using and_eduplayer;
using HelperZone;
using Xunit;

namespace Dratalin.Tests
{
	[Collection("app")]
	public class BluetoothGatewayTests
	{
		private const string DEVICE_ID = "LAB01";
		private readonly AppFixture app;

		public BluetoothGatewayTests(AppFixture app)
		{
			this.app = app;
			Environment.SetEnvironmentVariable("DRATALIN_BLE_DEVICE", DEVICE_ID);
		}

		private static Dictionary<string, string> form(params string[] pairs)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
				fields[pairs[i]] = pairs[i + 1];
			return fields;
		}

		[Fact]
		public void labDeviceIsListedConnectedRunsALabWhoseDataReachesThePageAndDisconnects()
		{
			string deviceName = HelperBlue.BLE_JALRATRA_DEVICE_NAME + HelperBlue.hashZBLE(Encoding.ASCII.GetBytes(DEVICE_ID));
			Dictionary<string, string> keys = LanRoutes.keyHeaders(app);

			var list = LanRoutes.post("pages/ajax/local/bluetooth-list.php", form(), keys);
			Assert.Equal(200, list.status);
			Assert.Contains("\"devices\":[{\"name\":\"" + deviceName + "\",\"address\":", list.body);

			var connect = LanRoutes.post("pages/ajax/local/bluetooth-connect.php", form("id", DEVICE_ID, "widget", "w1"), keys);
			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NORMAL + "\",\"lab\":false,\"device\":\"" + deviceName + "\"}", connect.body);

			int before = app.printed().Count;
			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NORMAL + "\",\"lab\":true}", LanRoutes.post("bluetooth/prepare", form("lab", "7")).body);
			AppFixture.waitFor(() => app.printed().Skip(before).Count(l => l.StartsWith("WebView: javascript:Bluetooth.push('w1','7','")) >= 2, "two measurements");
			string measurement = app.printed().Skip(before).First(l => l.StartsWith("WebView: javascript:Bluetooth.push('w1','7','"));
			double value = double.Parse(measurement.Split('\'')[5], System.Globalization.CultureInfo.InvariantCulture);
			Assert.InRange(value, 20.0, 30.0);

			Assert.Contains("\"status\":\"ok\"", LanRoutes.post("bluetooth/execute", form("data", "$|1004#|@")).body);
			AppFixture.waitFor(() => app.printed().Skip(before).Contains("WebView: javascript:Bluetooth.push('w1','1004','" + DEVICE_ID + "','1')"), "the device's answer");

			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NORMAL + "\",\"lab\":false}", LanRoutes.post("bluetooth/unprepare", form()).body);
			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED + "\",\"lab\":false}", LanRoutes.post("pages/ajax/local/bluetooth-disconnect.php", form(), keys).body);
		}

		[Fact]
		public void deviceRefusesPairingWithAnotherIDOfTheSameNameAndNothingRunsUnconnected()
		{
			/* (c0, c1) -> (c0 - 1, c1 + 3) keeps the base-3 name hash: same advertised name, another ID */
			string otherID = (char)(DEVICE_ID[0] - 1) + "" + (char)(DEVICE_ID[1] + 3) + DEVICE_ID.Substring(2);
			Assert.Equal(HelperBlue.hashZBLE(Encoding.ASCII.GetBytes(DEVICE_ID)), HelperBlue.hashZBLE(Encoding.ASCII.GetBytes(otherID)));
			string refused = "{\"status\":\"error\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED + "\",\"lab\":false}";

			Assert.Equal(refused, LanRoutes.post("pages/ajax/local/bluetooth-connect.php", form("id", otherID, "widget", "w2"), LanRoutes.keyHeaders(app)).body);
			Assert.Equal(refused, LanRoutes.post("bluetooth/prepare", form("lab", "7")).body);
			Assert.Equal(refused, LanRoutes.post("bluetooth/unprepare", form()).body);
			Assert.Equal(refused, LanRoutes.post("bluetooth/execute", form("data", "$|1004#|@")).body);
		}

		[Fact]
		public void mainScreenResumingTurnsTheLabDeviceOff()
		{
			Assert.Contains("\"status\":\"ok\"", LanRoutes.post("pages/ajax/local/bluetooth-connect.php", form("id", DEVICE_ID, "widget", "w3"), LanRoutes.keyHeaders(app)).body);

			/* as MainActivity.OnResume does */
			HelperAndroid.androidAssistant.deactivateBravoMex();

			Assert.Equal("{\"status\":\"error\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED + "\",\"lab\":false}", LanRoutes.post("bluetooth/prepare", form("lab", "7")).body);
		}
	}
}
