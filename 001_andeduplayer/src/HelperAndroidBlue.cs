using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using and_eduplayer.bravomex;
using HelperZone;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace and_eduplayer
{
	/// <summary>
	/// The Bluetooth gateway of the local server : the page's bluetooth routes drive the lab device through
	/// bravomex/ControllerBlue, whose events (BridgeBlue) come back here. Replies are JSON with "status" ok/error
	/// and "state", the gateway's HelperBlue.BLUE_STATUS_* value. POST fields : connect "id" (the device ID the
	/// device is named after and paired with) and "widget" (the book widget the data is for), prepare "lab" (the
	/// lab activity ID), execute "data" (a frame for the device).
	/// </summary>
	public partial class HelperAndroid : BridgeBlue
	{
		/* list : scan time; the longest waits of a route for the controller's event (its own waits are 15 s each) */
		public static int 		BLUE_LIST_SCAN_TIME 						= 3000;
		public static int 		BLUE_WAIT_CONNECT_TIME 						= 35000;
		public static int 		BLUE_WAIT_LAB_TIME 							= 17000;

		/* the lab device controller, made by the Bluetooth gateway */
		private ControllerBlue bravoMex = null;
		private string blueStatus = HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED;
		private bool blueLabStarted = false;
		/* a connection waits for the user to turn Bluetooth on */
		private bool blueWaitsHardware = false;
		private readonly object blueStatusLock = new object();
		private readonly object blueRouteLock = new object();

		#region Bluetooth gateway (instance)

		/// <summary>
		/// One route at a time; "" never comes back (the local server would answer 500).
		/// </summary>
		public string performURIProcessing(string uri, Dictionary<string, string> postParam)
		{
			lock (blueRouteLock)
			{
				if (uri.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_LIST_ENGINE) >= 0)
				{
					return blueList();
				}
				else if (uri.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_PAIRING_ENGINE) >= 0)
				{
					return blueConnect(getBluePostValue(postParam, "id"), getBluePostValue(postParam, "widget"));
				}
				else if (uri.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_UNPAIRING_ENGINE) >= 0)
				{
					return blueDisconnect();
				}
				else if (uri.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_PREPARING_LAB_ACTIVITY) >= 0)
				{
					return blueStartLab(getBluePostValue(postParam, "lab"));
				}
				else if (uri.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_REQUEST_STOPPING_LAB_ACTIVITY) >= 0)
				{
					return blueStopLab();
				}
				else if (uri.IndexOf(HelperWebPattern.BROWSER_CONSOLE_BLUE_SEND_DATA_TO_HARDWARE) >= 0)
				{
					return blueExecute(getBluePostValue(postParam, "data"));
				}
			}
			throw new Exception("Unknown bluetooth command");
		}

		/// <summary>
		/// Turns the lab device controller off (the main screen is back : no book widget uses it); nothing to do
		/// while the gateway has made none.
		/// </summary>
		public void deactivateBravoMex()
		{
			ControllerBlue controller = bravoMex;
			if (controller == null)
				return;
			bravoMex = null;
			blueWaitsHardware = false;
			controller.disconnectCoreBluetooth(true);
			controller.killReader();
			blueLabStarted = false;
			setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED);
		}

		/// <summary>
		/// The user answered the prompt to turn Bluetooth (or location) on : a connection that waits for it
		/// starts again, and fails if the adapter is still off.
		/// </summary>
		public void bleHardwareActivationEvent()
		{
			ControllerBlue controller = bravoMex;
			if (!blueWaitsHardware || controller == null)
				return;
			blueWaitsHardware = false;
			ThreadPool.QueueUserWorkItem(o => {
				try
				{
					controller.startConnectionCoreBluetooth();
				}
				catch (Exception e)
				{
					HelperGeneral.log("bluetooth still not usable : " + e.Message);
					bluetoothConnectionFailed();
				}
			});
		}

		#endregion

		#region Bluetooth routes

		/* the lab devices in range : names that begin with the lab device prefix */
		private string blueList()
		{
			BluetoothManager manager = (BluetoothManager)CurrentRefActivity.GetSystemService(Context.BluetoothService);
			BluetoothAdapter adapter = manager == null ? null : manager.Adapter;
			if (adapter == null || !adapter.IsEnabled)
				return blueReply(false, null);

			BlueListScanCallback scan = new BlueListScanCallback();
			List<ScanFilter> filters = new List<ScanFilter>();
			filters.Add(new ScanFilter.Builder().Build());
			adapter.BluetoothLeScanner.StartScan(filters, new ScanSettings.Builder().Build(), scan);
			Thread.Sleep(BLUE_LIST_SCAN_TIME);
			adapter.BluetoothLeScanner.StopScan(scan);

			JArray devices = new JArray();
			lock (scan.found)
			{
				foreach (KeyValuePair<string, string> item in scan.found)
				{
					JObject device = new JObject();
					device["name"] = item.Value;
					device["address"] = item.Key;
					devices.Add(device);
				}
			}
			JObject extra = new JObject();
			extra["devices"] = devices;
			return blueReply(true, extra);
		}

		private string blueConnect(string deviceID, string widgetID)
		{
			if (deviceID.Trim() == "")
				return blueReply(false, null);

			if (bravoMex == null)
			{
				bravoMex = new ControllerBlue(CurrentRefActivity, "", this);
			}
			else if (bravoMex.isBLEFullyConnected())
			{
				bravoMex.disconnectCoreBluetooth(true);
			}
			ControllerBlue controller = bravoMex;
			controller.currentActivity = CurrentRefActivity;
			controller.alterTargetBluetoothName(deviceID);
			controller.alterTargetDeviceID(deviceID);
			controller.alterTargetWidgetID(widgetID);
			string deviceName = controller.getTargetBluetoothName();

			setBlueStatus(HelperBlue.BLUE_STATUS_WAIT_PAIRING);
			try
			{
				controller.startConnectionCoreBluetooth();
			}
			catch (Exception e)
			{
				HelperGeneral.log("bluetooth connect : " + e.Message);
				if (e.Message == "Connect failed-B")
				{
					/* the adapter is off : the user is asked to turn it on, bleHardwareActivationEvent goes on */
					blueWaitsHardware = true;
					CurrentRefActivity.StartActivityForResult(new Intent(BluetoothAdapter.ActionRequestEnable), HelperBlue.REQUEST_ENABLE_BT_ANDROID);
				}
				else
				{
					setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED);
				}
			}

			if (!waitBlueStatus(HelperBlue.BLUE_STATUS_WAIT_PAIRING, BLUE_WAIT_CONNECT_TIME))
			{
				blueWaitsHardware = false;
				controller.disconnectCoreBluetooth(true);
				setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED);
			}
			if (blueStatus != HelperBlue.BLUE_STATUS_IDLE_NORMAL)
				return blueReply(false, null);

			JObject extra = new JObject();
			extra["device"] = deviceName;
			return blueReply(true, extra);
		}

		private string blueDisconnect()
		{
			if (bravoMex != null)
			{
				bravoMex.disconnectCoreBluetooth(false);
			}
			return blueReply(blueStatus == HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED, null);
		}

		private string blueStartLab(string labID)
		{
			if (bravoMex == null || labID.Trim() == "")
				return blueReply(false, null);

			string before = blueStatus;
			setBlueStatus(HelperBlue.BLUE_STATUS_WAIT_STARTING);
			if (!bravoMex.startLabActivity(labID))
			{
				setBlueStatus(before);
				return blueReply(false, null);
			}
			if (!waitBlueStatus(HelperBlue.BLUE_STATUS_WAIT_STARTING, BLUE_WAIT_LAB_TIME))
			{
				/* no reply from the device */
				setBlueStatus(before);
				return blueReply(false, null);
			}
			return blueReply(blueLabStarted, null);
		}

		private string blueStopLab()
		{
			if (bravoMex == null)
				return blueReply(false, null);

			string before = blueStatus;
			setBlueStatus(HelperBlue.BLUE_STATUS_WAIT_ENDING);
			if (!bravoMex.stopLabActivity())
			{
				setBlueStatus(before);
				return blueReply(false, null);
			}
			if (!waitBlueStatus(HelperBlue.BLUE_STATUS_WAIT_ENDING, BLUE_WAIT_LAB_TIME))
			{
				setBlueStatus(before);
				return blueReply(false, null);
			}
			return blueReply(!blueLabStarted, null);
		}

		/* a frame for the device; its answer comes back as data (newUpdatedValue) */
		private string blueExecute(string data)
		{
			if (bravoMex == null || !bravoMex.isBLEFullyConnected() || data.Trim() == "")
				return blueReply(false, null);
			return blueReply(bravoMex.writeDataBLE(data), null);
		}

		private static string getBluePostValue(Dictionary<string, string> postParam, string key)
		{
			string value;
			if (postParam != null && postParam.TryGetValue(key, out value) && value != null)
				return value;
			return "";
		}

		private string blueReply(bool ok, JObject extra)
		{
			JObject reply = new JObject();
			reply["status"] = ok ? "ok" : "error";
			reply["state"] = blueStatus;
			reply["lab"] = blueLabStarted;
			if (extra != null)
				reply.Merge(extra);
			return reply.ToString(Formatting.None);
		}

		private void setBlueStatus(string status)
		{
			lock (blueStatusLock)
			{
				blueStatus = status;
				Monitor.PulseAll(blueStatusLock);
			}
		}

		/* false when the status is still the one waited on after the time */
		private bool waitBlueStatus(string waiting, int timeMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeMs);
			lock (blueStatusLock)
			{
				while (blueStatus == waiting)
				{
					int left = (int)(end - DateTime.Now).TotalMilliseconds;
					if (left <= 0)
						return false;
					Monitor.Wait(blueStatusLock, left);
				}
			}
			return true;
		}

		/* scan results of the list route, address -> name */
		private class BlueListScanCallback : ScanCallback
		{
			public readonly Dictionary<string, string> found = new Dictionary<string, string>();

			public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
			{
				if (result.Device == null || result.Device.Name == null)
					return;
				if (!result.Device.Name.ToLower().StartsWith(HelperBlue.BLE_JALRATRA_DEVICE_NAME))
					return;
				lock (found)
				{
					found[result.Device.Address] = result.Device.Name;
				}
			}
		}

		#endregion

		#region BridgeBlue : the lab device controller's events

		/// <summary>
		/// One frame of the device {code, value, mode} goes to the page's Bluetooth.push with the widget it is for.
		/// </summary>
		public void newUpdatedValue(String[] values)
		{
			ControllerBlue controller = bravoMex;
			string widgetID = controller == null ? "" : controller.getCurrentWidgetID();
			Activity current = CurrentRefActivity;
			string js = "javascript:" + HelperCommProtocol.JS_SCRIPT_INCOMING_BLUE_DATA + "('" + HelperHTTP.encodeStringForJS(widgetID) + "'";
			foreach (string value in values)
			{
				js += ",'" + HelperHTTP.encodeStringForJS(value) + "'";
			}
			js += ")";

			if (current is MainActivity)
			{
				if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER)
				{
					(current as MainActivity).sendWebSocketMessage(HelperCommProtocol.JS_SCRIPT_INCOMING_BLUE_DATA + "=>" + widgetID + "," + string.Join(",", values));
				}
				else
				{
					(current as MainActivity).callJSOnThisWebView(js, 0);
				}
			}
			else if (current is PlayerActivity)
			{
				(current as PlayerActivity).callJSOnThisWebView(js);
			}
		}

		public void bluetoothConnectionTerminated()
		{
			blueLabStarted = false;
			setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED);
		}

		public void bluetoothConnectionFailed()
		{
			blueLabStarted = false;
			setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NOT_CONNECTED);
		}

		public void bluetoothUpAndRunning()
		{
			blueLabStarted = false;
			setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NORMAL);
		}

		public void bluetoothLabStartedEvent(bool started)
		{
			blueLabStarted = started;
			setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NORMAL);
		}

		public void bluetoothLabStoppedEvent()
		{
			ControllerBlue controller = bravoMex;
			blueLabStarted = controller != null && controller.isLabActivityStarted();
			setBlueStatus(HelperBlue.BLUE_STATUS_IDLE_NORMAL);
		}

		#endregion
	}
}
