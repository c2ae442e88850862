/*
 * Drives the Bluetooth lab routes of the shared running app through the LocalServer helpers and
 * checks both their JSON replies and the javascript: lines they make the WebView print. The lab
 * device ID reaches the app through an environment variable set in the constructor, which xUnit
 * runs before each test. Page routes under pages/ajax/local carry the engine headers, while the
 * bluetooth/ routes are sent without headers. Each test walks connect, prepare, execute, unprepare
 * and disconnect in that order, or shows that each step is refused when nothing is connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using and_eduplayer;
using HelperZone;
using Xunit;
using static Dratalin.Tests.LocalServer;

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
			// The variable is process-wide, not scoped to this test.
			Environment.SetEnvironmentVariable("DRATALIN_BLE_DEVICE", DEVICE_ID);
		}

		[Fact]
		public void labDeviceIsListedConnectedRunsALabWhoseDataReachesThePageAndDisconnects()
		{
			// The advertised name is the fixed prefix plus the hash of the ID's ASCII bytes, and
			// the listing must show exactly that name.
			string deviceName = HelperBlue.BLE_JALRATRA_DEVICE_NAME + HelperBlue.hashZBLE(Encoding.ASCII.GetBytes(DEVICE_ID));
			Dictionary<string, string> keys = engineHeaders(app);

			/* text() asserts the 200 */
			string list = text("pages/ajax/local/bluetooth-list.php", keys, form());
			Assert.Contains("\"devices\":[{\"name\":\"" + deviceName + "\",\"address\":", list);

			string connect = text("pages/ajax/local/bluetooth-connect.php", keys, form("id", DEVICE_ID, "widget", "w1"));
			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NORMAL + "\",\"lab\":false,\"device\":\"" + deviceName + "\"}", connect);

			// The count of lines before prepare, so only output from this lab run is searched.
			int before = app.printed().Count;
			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NORMAL + "\",\"lab\":true}", text("bluetooth/prepare", null, form("lab", "7")));
			// Waits for at least two pushes to widget w1 for lab 7, which shows that measurements
			// keep arriving.
			AppFixture.waitFor(() => app.printed().Skip(before).Count(l => l.StartsWith("WebView: javascript:Bluetooth.push('w1','7','")) >= 2, "two measurements");
			string measurement = app.printed().Skip(before).First(l => l.StartsWith("WebView: javascript:Bluetooth.push('w1','7','"));
			// Splitting on single quotes puts push's third argument at index 5: "...push(" is
			// piece 0, w1 is piece 1 and 7 is piece 3. Invariant culture keeps '.' as the decimal
			// separator on any machine.
			double value = double.Parse(measurement.Split('\'')[5], System.Globalization.CultureInfo.InvariantCulture);
			Assert.InRange(value, 20.0, 30.0);

			Assert.Contains("\"status\":\"ok\"", text("bluetooth/execute", null, form("data", "$|1004#|@")));
			// The device's answer arrives as a push to the same widget, carrying the command code,
			// the device ID and 1.
			AppFixture.waitFor(() => app.printed().Skip(before).Contains("WebView: javascript:Bluetooth.push('w1','1004','" + DEVICE_ID + "','1')"), "the device's answer");

			// Unprepare ends the lab but keeps the connection. Only disconnect returns the idle
			// not-connected state.
			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NORMAL + "\",\"lab\":false}", text("bluetooth/unprepare", null, form()));
			Assert.Equal("{\"status\":\"ok\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED + "\",\"lab\":false}", text("pages/ajax/local/bluetooth-disconnect.php", keys, form()));
		}

		[Fact]
		public void deviceRefusesPairingWithAnotherIDOfTheSameNameAndNothingRunsUnconnected()
		{
			/* (c0, c1) -> (c0 - 1, c1 + 3) keeps the base-3 name hash: same advertised name, another ID */
			string otherID = (char)(DEVICE_ID[0] - 1) + "" + (char)(DEVICE_ID[1] + 3) + DEVICE_ID.Substring(2);
			// Proves the collision before the test relies on it.
			Assert.Equal(HelperBlue.hashZBLE(Encoding.ASCII.GetBytes(DEVICE_ID)), HelperBlue.hashZBLE(Encoding.ASCII.GetBytes(otherID)));
			string refused = "{\"status\":\"error\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED + "\",\"lab\":false}";

			// Pairing is refused for the other ID. With no device connected, prepare, unprepare
			// and execute then all answer the same error.
			Assert.Equal(refused, text("pages/ajax/local/bluetooth-connect.php", engineHeaders(app), form("id", otherID, "widget", "w2")));
			Assert.Equal(refused, text("bluetooth/prepare", null, form("lab", "7")));
			Assert.Equal(refused, text("bluetooth/unprepare", null, form()));
			Assert.Equal(refused, text("bluetooth/execute", null, form("data", "$|1004#|@")));
		}

		[Fact]
		public void mainScreenResumingTurnsTheLabDeviceOff()
		{
			Assert.Contains("\"status\":\"ok\"", text("pages/ajax/local/bluetooth-connect.php", engineHeaders(app), form("id", DEVICE_ID, "widget", "w3")));

			/* as MainActivity.OnResume does */
			HelperAndroid.androidAssistant.deactivateBravoMex();

			// After deactivation the device counts as not connected, so prepare is refused.
			Assert.Equal("{\"status\":\"error\",\"state\":\"" + HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED + "\",\"lab\":false}", text("bluetooth/prepare", null, form("lab", "7")));
		}
	}
}
