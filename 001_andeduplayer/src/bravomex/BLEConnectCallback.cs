/*
 * Receives Android GATT callbacks for one Bluetooth LE connection and passes each stage to the
 * ControllerBlue given to the constructor. When the state changes to Connected, the controller is
 * asked to start discovery, and any other state is reported as a failure. When services are
 * discovered, the serial-port service and characteristic matching the HelperBlue constants are
 * handed back to the controller. After that, successful writes tell the controller to send its
 * next queued item, and data on that characteristic, whether read or notified, is decoded as
 * ISO-8859-1 text and passed to bleReceivedNewData.
 */
using System;
using System.Net.Sockets;
using System.Collections.Concurrent;
using Android.Bluetooth.LE;
using Android.Runtime;
using HelperZone;
using Android.Bluetooth;


namespace and_eduplayer.bravomex
{
	public class BLEConnectCallback : BluetoothGattCallback
	{
        /// <summary>
        /// Set once by the constructor; every callback calls into it, so it must not be null.
        /// </summary>
        private ControllerBlue helper;
        public BLEConnectCallback(ControllerBlue refHelper)
		{
			helper = refHelper;
		}

        /// <summary>
        /// Handles the result of an explicit read. Nothing is forwarded unless status is Success,
        /// and even then only when the characteristic is the serial-port one.
        /// </summary>
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            HelperGeneral.log("ble read characteristic start :" + status.ToString());
            if (status == GattStatus.Success)
            {
                HelperGeneral.log("ble read characteristic item :" + characteristic.Uuid.ToString());
                byte[] data_bytes = characteristic.GetValue();
                // ISO-8859-1 maps each byte 0 to 255 to exactly one char, so the string has the
                // same length as the byte array and no byte is merged or lost.
                String data = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(data_bytes);
                HelperGeneral.log("ble read characteristic : " + data);
                // Java UUID strings are lowercase hex, so the constant must be written in that
                // form for this exact string comparison to match.
                if (characteristic.Uuid.ToString() == HelperBlue.BLE_SERIAL_PORT_CHARACTERISTIC)
                {
                    helper.bleReceivedNewData(data);
                }
            }
        }
        /// <summary>
        /// Called once per completed write. Only Success pulls the next item from the controller's
        /// queue; every other branch just logs, so after a failed or congested write the queue is
        /// not advanced from here.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            HelperGeneral.log("ble write characteristic item :" + characteristic.Uuid.ToString());
            if (status == GattStatus.Success)
            {
                HelperGeneral.log("ble write characteristic SUKSES :" + status.ToString());
                helper.checkAndSendQueue();
            }
            else if (status == GattStatus.ConnectionCongested)
            {
                HelperGeneral.log("ble write characteristic ConnectionCongested :" + status.ToString());
            }
            else if (status == GattStatus.Failure)
            {
                HelperGeneral.log("ble write characteristic Failure :" + status.ToString());
            }
            else if (status == GattStatus.InsufficientAuthentication)
            {
                HelperGeneral.log("ble write characteristic InsufficientAuthentication :" + status.ToString());
            }
            else if (status == GattStatus.InsufficientEncryption)
            {
                HelperGeneral.log("ble write characteristic InsufficientEncryption :" + status.ToString());
            }
            else if (status == GattStatus.InvalidAttributeLength)
            {
                HelperGeneral.log("ble write characteristic InvalidAttributeLength :" + status.ToString());
            }
            else if (status == GattStatus.InvalidOffset)
            {
                HelperGeneral.log("ble write characteristic InvalidOffset :" + status.ToString());
            }
            else if (status == GattStatus.ReadNotPermitted)
            {
                HelperGeneral.log("ble write characteristic ReadNotPermitted :" + status.ToString());
            }
            else if (status == GattStatus.RequestNotSupported)
            {
                HelperGeneral.log("ble write characteristic RequestNotSupported :" + status.ToString());
            }
            else if (status == GattStatus.WriteNotPermitted)
            {
                HelperGeneral.log("ble write characteristic WriteNotPermitted :" + status.ToString());
            }
            else
            {
                HelperGeneral.log("ble write characteristic general status :" + status.ToString());
            }
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            // While the controller reports it is waiting to send data to the device, notified
            // values are dropped without being logged.
            if (!helper.inWaitingSendDataToDevice())
            {
                byte[] data_bytes = characteristic.GetValue();
                String data = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(data_bytes);
                // Exceptions from logging or from the controller's data handler are caught so they
                // do not escape the Android callback.
                try
                {
                    HelperGeneral.log("ble characteristic changed : " + characteristic.Uuid.ToString() + " => " + data);
                    if (characteristic.Uuid.ToString() == HelperBlue.BLE_SERIAL_PORT_CHARACTERISTIC)
                    {
                        helper.bleReceivedNewData(data);
                    }
                }
                catch (Exception ec)
                {
                    HelperGeneral.log("ble OnCharacteristicChanged : " + ec.Message);
                }
            }
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            HelperGeneral.log("ble connection state changed : " + newState.ToString());
            // The status argument is not inspected: Connected starts discovery, and every other
            // state, including Connecting and Disconnecting, is treated as a failed connection.
            if (newState == ProfileState.Connected)
            {
                HelperGeneral.log("ble connected, starting discovery");
                helper.bleStartDiscoveryCommand();
            }
            else
            {
                HelperGeneral.log("ble NOT connected, eror discovery gatt");
                helper.bleConnectionFailed();
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            HelperGeneral.log("service discovered event ");
            // Also runs whatever the status is. For every characteristic that matches both
            // constants, the controller gets the service and characteristic pair, so a repeated
            // match would call the completion method more than once.
            foreach (BluetoothGattService gattService in gatt.Services)
            {
                HelperGeneral.log("service discovered data:" + gattService.Uuid?.ToString());
                if (gattService.Uuid.ToString() == HelperBlue.BLE_SERIAL_PORT_SERVICE)
                {
                    foreach (BluetoothGattCharacteristic gattChar in gattService.Characteristics)
                    {
                        HelperGeneral.log("service sub characteristic discovered data:" + gattChar.Uuid?.ToString());
                        if (gattChar.Uuid.ToString() == HelperBlue.BLE_SERIAL_PORT_CHARACTERISTIC)
                        {
                            helper.bleConnectionServCharComplete(gattService, gattChar);
                        }
                    }
                }
            }
        }
    }
}
