/*
 * Watches Bluetooth LE scan results, logs each device's name, address and cached service UUIDs,
 * and hands any device whose name matches the controller's target name to
 * discoveredTargetBLEDevice.
 */
using System;
using System.Net.Sockets;
using System.Collections.Concurrent;
using Android.Bluetooth.LE;
using HelperZone;
using Android.Bluetooth;

namespace and_eduplayer.bravomex
{
	public class BLEScanCallback : ScanCallback
	{
        private ControllerBlue helper;

		public BLEScanCallback(ControllerBlue refHelper)
		{
            helper = refHelper;
		}

        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            if (result.Device != null)
            {
                // GetUuids may return null; the UUIDs are only counted and logged and take no part
                // in matching.
                Android.OS.ParcelUuid[] pars = result.Device.GetUuids();
                String data_parcel = "NULL length parcel";
                if (pars != null)
                {
                    data_parcel = pars.Length.ToString();
                }
                HelperGeneral.log("scan result data:" + result.Device.Name + " / " + result.Device.Address + " --- " + helper.getTargetBluetoothName() + " ==> " + data_parcel);
                if ((pars != null) && (pars.Length != 0))
                {
                    foreach (Android.OS.ParcelUuid par in pars)
                    {
                        HelperGeneral.log(" !! scan result parcel : " + par.Uuid.ToString());
                    }
                }
                try
                {
                    // Only the scanned name is lowercased, so the target name must already be
                    // lowercase to match. A device with no name makes ToLower throw, and the catch
                    // logs it and skips that result.
                    if (result.Device.Name.ToLower() == helper.getTargetBluetoothName())
                    {
                        HelperGeneral.log("scan result found what we want");
                        helper.discoveredTargetBLEDevice(result.Device);
                    }
                }
                catch (Exception e)
                {
                    HelperGeneral.log("scan result exception : " + e.Message);
                }
            }
        }
	}
}
