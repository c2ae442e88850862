/*
 * Drives a Bluetooth LE link to one target device, chosen by name, and turns the device's
 * notifications into parsed values for a BridgeBlue listener. A connection either reuses a device
 * already connected over GATT or scans for one, then connects, finds the service and
 * characteristic, and sends a pairing message. Each stage is a string in ble_status, and a
 * background wait thread polls it for up to MAX_WAITING_TIME before raising a success or failure
 * event on the bridge. Callbacks such as discoveredTargetBLEDevice, bleConnectionServCharComplete
 * and bleReceivedNewData move ble_status forward. Outgoing text goes through writeDataBLE, which
 * splits long messages into a queue that checkAndSendQueue drains. Incoming data that arrives
 * while idle goes to a reader thread, which buffers chunks and decodes either delimited normal
 * frames or oscilloscope waves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HelperZone;
using Android.Content;
using Android.App;
using Android.Bluetooth;
using Java.Util;
using Android.OS;
using Android.Bluetooth.LE;
using Nito.AsyncEx;

namespace and_eduplayer.bravomex
{
    public class ControllerBlue
    {
        /// <summary>
        /// ble_status is compared with ==, which compares string contents. Each wait loop runs
        /// while ble_status equals its own value and ends when a callback, or a reply handled in
        /// bleReceivedNewData, swaps in another value.
        /// </summary>
        private static readonly String OPERATION_BLE_FAILED_ERROR = "ble_error_failed";
        private static readonly String OPERATION_BLE_IDLE = "ble_idle";
        private static readonly String OPERATION_BLE_FINDING_DEVICE = "ble_finding_devsa";
        private static readonly String OPERATION_BLE_WRITE = "ble_write";
        private static readonly String OPERATION_BLE_READ = "ble_read";
        private static readonly String OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS = "ble_finding_serv_chars";
        private static readonly String OPERATION_BLE_STARTING_LAB_ACTIVITY = "ble_starting_lab_activity";
        private static readonly String OPERATION_BLE_STOPPING_LAB_ACTIVITY = "ble_stopping_lab_activity";

        /// <summary>
        /// Limit in milliseconds for all four wait loops. They sleep 100 ms per step and break once
        /// the counter passes 15000, so a wait lasts 151 steps, roughly 15.1 s.
        /// </summary>
        private static readonly int MAX_WAITING_TIME = 15000;

        /// <summary>
        /// Decoding modes for the reader. The number is also passed as the third entry to
        /// newUpdatedValue for normal frames and version 2 waves. Once the reader has switched to
        /// oscilloscope mode, only startConnectionCoreBluetooth sets it back to normal.
        /// </summary>
        public static readonly int MODE_DATA_NORMAL = 1;
        public static readonly int MODE_DATA_LARGE_OSCILOSCOPE = 2;
        private int currentModeData = MODE_DATA_NORMAL;

        private Activity refMainAct;
        private String targetBluetoothName = "";
        private String targetDeviceID = "";
        private String targetWidgetID = "";
        private String targetLabActivityID = "";
        /// <summary>
        /// lockControl guards the status changes made by the connection steps and callbacks,
        /// together with execBLEDev, execBLEService and execBleCharacteristic. bleWriteControl
        /// separately serialises bleWriteQueue and the characteristic value during writes.
        /// </summary>
        private Object lockControl;
        private Object bleWriteControl;

        private BridgeBlue eventBlue;

        private BluetoothAdapter bluetoothAdapter;
        private BluetoothManager bluetoothManager;
        private BluetoothLeScanner blueScanner;
        private BLEScanCallback scanCall;
        private BLEConnectCallback connectCall;

        /// <summary>
        /// The device, GATT connection, service and characteristic in use. Writing and receiving
        /// need the service and characteristic, which only bleConnectionServCharComplete sets;
        /// disconnectCoreBluetooth clears all four.
        /// </summary>
        private BluetoothDevice execBLEDev;
        private BluetoothGatt execBLEGatt;
        private BluetoothGattService execBLEService;
        private BluetoothGattCharacteristic execBleCharacteristic;

        private String ble_status = OPERATION_BLE_IDLE;
        /// <summary>
        /// bleFullyConnected becomes true only in internalWaitConnectDevice after a successful
        /// pairing. labActivityStarted follows the device's replies to start and stop commands.
        /// </summary>
        private bool bleFullyConnected;
        private bool labActivityStarted;

        /// <summary>
        /// Pending pieces of outgoing messages. While it is non-empty, writeDataBLE appends new
        /// data here instead of writing it at once, which keeps the pieces in order.
        /// </summary>
        private Queue<String> bleWriteQueue;


        /// <summary>
        /// Replaces the activity used for the system service lookup and for ConnectGatt; only
        /// connections started after the change use it.
        /// </summary>
        public Activity currentActivity
        {
            set
            {
                this.refMainAct = value;
            }
        }

        public void killReader()
        {
            HelperGeneral.log("Blue reader killed");
            this._coreReaderThread.Join();
        }

        /// <summary>
        /// Sets empty targets and fresh locks, then starts the reader thread at below-normal
        /// priority. The device, widget and lab IDs are filled in later through the alter methods.
        /// </summary>
        public ControllerBlue(Activity refMain, String wantedName, BridgeBlue bridge)
        {
            this.refMainAct = refMain;
            this.targetBluetoothName = wantedName;
            this.eventBlue = bridge;
            this.lockControl = new Object();
            this.bleWriteControl = new Object();
            this.bleFullyConnected = false;
            this.labActivityStarted = false;
            this.targetDeviceID = "";
            this.targetWidgetID = "";
            this.targetLabActivityID = "";
            this.bleWriteQueue = new Queue<string>();

            //start reader thread
            this.readerRequestData = new AsyncProducerConsumerQueue<String>();
            this._coreReaderThread = new System.Threading.Thread(PerformReaderRun);
            _coreReaderThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            this._coreReaderThread.Start();

            this.isWaitingSendDataToDevice = false;
            this.readerBufferData = "";
        }
        private System.Threading.Thread _coreReaderThread;
        /// <summary>
        /// Chunks handed over by bleReceivedNewData and consumed in order by PerformReaderRun.
        /// </summary>
        private AsyncProducerConsumerQueue<String> readerRequestData;
        /// <summary>
        /// Text received but not yet decoded; it carries partial frames from one chunk to the next.
        /// </summary>
        private String readerBufferData;
        /// <summary>
        /// True from each write until checkAndSendQueue finds the write queue empty or a queued
        /// write throws. While it is true, bleReceivedNewData drops plain incoming data instead of
        /// passing it to the reader.
        /// </summary>
        private bool isWaitingSendDataToDevice;
        /// <summary>
        /// Reader loop that decodes queued chunks one at a time. Any exception is logged and the
        /// loop continues with the buffer as it then stands, so one bad chunk does not stop
        /// decoding.
        /// </summary>
        private async void PerformReaderRun()
        {
            while (true)
            {
                try
                {
                    if (this.readerRequestData == null)
                    {
                        continue;
                    }

                    // DequeueAsync waits without spinning until bleReceivedNewData enqueues a
                    // chunk.
                    String rslt = await this.readerRequestData.DequeueAsync();
                    // Chunks are decoded only while ble_status is idle, so chunks that arrive
                    // during pairing or during a lab start or stop are discarded here.
                    if (this.ble_status == OPERATION_BLE_IDLE)
                    {
                        HelperZone.HelperGeneral.log("jalratra blue reader awake IDLE: \"" + rslt.ToString() + "\"");

                        //start the reader AFTER the disconnect finished
                        if (rslt.Trim() != "") {
                            // Blank chunks are skipped. Others are appended, so a frame split
                            // across several notifications is rebuilt in the buffer.
                            this.readerBufferData += rslt;

                            // eodFound records whether the whole buffer ends with the back
                            // delimiter, which means its last segment is a complete frame.
                            bool eodFound = false;
                            if (this.readerBufferData.EndsWith(HelperBlue.BLUE_DELIMITER_BACK)) {
                                eodFound = true;
                            }

                            // An oscilloscope starter anywhere in the buffer switches to
                            // oscilloscope mode, and on entry the buffer is cut back to this chunk
                            // alone. A front-plus-parts marker switches to normal mode only while
                            // not in oscilloscope mode, so incoming data cannot leave oscilloscope
                            // mode.
                            if (this.readerBufferData.IndexOf(HelperBlue.BLUE_LARGE_OSCILOSCOPE_DATA_STARTER) >= 0)
                            {
                                if (currentModeData != ControllerBlue.MODE_DATA_LARGE_OSCILOSCOPE)
                                {
                                    this.readerBufferData = rslt;//empty the existing buffer due to possible space full of temp garbage
                                }

                                currentModeData = ControllerBlue.MODE_DATA_LARGE_OSCILOSCOPE;
                                HelperZone.HelperGeneral.log("SWITCHED mode to OSC");
                            }
                            else if (this.readerBufferData.IndexOf(HelperBlue.BLUE_DELIMITER_FRONT + HelperBlue.BLUE_DELIMITER_PARTS) >= 0 &&
                                currentModeData != ControllerBlue.MODE_DATA_LARGE_OSCILOSCOPE)
                            {
                                if (currentModeData != ControllerBlue.MODE_DATA_NORMAL)
                                {
                                    this.readerBufferData = rslt;//empty the existing buffer due to possible space full of temp garbage
                                }

                                // Drops any text before the first frame start so that the first
                                // segment begins with the front delimiter; at index 0 nothing is
                                // cut.
                                int frontStarter = this.readerBufferData.IndexOf(HelperBlue.BLUE_DELIMITER_FRONT + HelperBlue.BLUE_DELIMITER_PARTS);
                                if (frontStarter > 0) {
                                    this.readerBufferData = this.readerBufferData.Substring(frontStarter);
                                }

                                currentModeData = ControllerBlue.MODE_DATA_NORMAL;
                                HelperZone.HelperGeneral.log("SWITCHED mode to NORMAL");
                            }

                            if (currentModeData == ControllerBlue.MODE_DATA_NORMAL)
                            {
                                // Nothing is decoded until a back delimiter is present. For
                                // example, with front delimiter F and back delimiter B, the buffer
                                // F1BF2BF3 splits into F1, F2 and F3. The first two are not last,
                                // so each gets B back and is validated and sent. F3 is last and
                                // the buffer did not end in B, so it is kept for the next chunk.
                                if (this.readerBufferData.IndexOf(HelperBlue.BLUE_DELIMITER_BACK) >= 0)
                                {
                                    string[] segsOfData = 
                                        this.readerBufferData.Split(HelperBlue.BLUE_INTERNAL_MSG_BLUE_DELIMITER_BACK_IN_CHAR, 
                                        StringSplitOptions.RemoveEmptyEntries);

                                    String pureData = "";
                                    String bufferFuture = "";
                                    if (segsOfData.Length > 0)
                                    {
                                        int counterSeg = 0;
                                        foreach (String segt in segsOfData)
                                        {
                                            // Segments that do not start with the front delimiter
                                            // are not discarded: they are appended to
                                            // bufferFuture, as are incomplete last segments,
                                            // trimmed and joined with no separator.
                                            if (segt.StartsWith(HelperBlue.BLUE_DELIMITER_FRONT))
                                            {
                                                pureData = segt.Trim();
                                                if (counterSeg < segsOfData.Length - 1)
                                                {
                                                    pureData = segt.Trim() + HelperBlue.BLUE_DELIMITER_BACK;

                                                    String[] parsedDat;
                                                    // Only frames that split into exactly two parts
                                                    // reach the bridge, sent as code, value and the mode
                                                    // number; invalid frames are dropped without notice.
                                                    if (this.isDataFormatValid(pureData, out parsedDat) && parsedDat != null && parsedDat.Length == 2)
                                                    {
                                                        if (this.eventBlue != null) {
                                                            String[] sendData = new String[] { parsedDat[0], parsedDat[1], this.currentModeData.ToString()};
                                                            this.eventBlue.newUpdatedValue(sendData);
                                                        }
                                                    }
                                                    pureData = "";
                                                }
                                                else
                                                {
                                                    //if end end found then no need to wait any more chunks
                                                    if (eodFound)
                                                    {
                                                        pureData = segt.Trim() + HelperBlue.BLUE_DELIMITER_BACK;
                                                        String[] parsedDat;
                                                        if (this.isDataFormatValid(pureData, out parsedDat) && parsedDat != null && parsedDat.Length == 2)
                                                        {
                                                            if (this.eventBlue != null) {
                                                                String[] sendData = new String[] { parsedDat[0], parsedDat[1], this.currentModeData.ToString()};
                                                                this.eventBlue.newUpdatedValue(sendData);
                                                            }
                                                        }
                                                        pureData = "";
                                                    }
                                                    else
                                                    {
                                                        bufferFuture += segt.Trim();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                bufferFuture += segt.Trim();
                                            }

                                            //end iteration reset
                                            pureData = "";
                                            counterSeg++;
                                        }
                                    }

                                    // The buffer becomes the leftover text; when every segment was
                                    // complete and valid or discarded, it becomes empty.
                                    this.readerBufferData = bufferFuture;
                                }
                            }
                            else if (currentModeData == ControllerBlue.MODE_DATA_LARGE_OSCILOSCOPE)
                            {
                                //re-normalize starter
                                int starter = this.readerBufferData.IndexOf(HelperBlue.BLUE_LARGE_OSCILOSCOPE_DATA_STARTER);
                                if (starter >= 0)
                                {
                                    // Text before the first wave starter is dropped. Each starter
                                    // is then rewritten to the separator that the protocol version
                                    // splits on, so starters and separators are handled alike.
                                    this.readerBufferData = this.readerBufferData.Substring(starter);

                                    if (HelperBlue.BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION == 1)
                                    {
                                        this.readerBufferData = this.readerBufferData.Replace(
                                            HelperBlue.BLUE_LARGE_OSCILOSCOPE_DATA_STARTER,
                                            HelperBlue.BLUE_LARGE_OSCILOSCOPE_DATA_SEPARATOR);
                                    }
                                    else if (HelperBlue.BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION == 2)
                                    {
                                        this.readerBufferData = this.readerBufferData.Replace(
                                            HelperBlue.BLUE_LARGE_OSCILOSCOPE_DATA_STARTER,
                                            HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR);
                                    }
                                }
                                   

                                // The end-of-wave marker is rewritten to its alternate form only
                                // while the buffer holds no alternate marker yet.
                                if (this.readerBufferData.IndexOf(HelperBlue.BLUE_LARGE_OSCILOSCOPE_END_OF_WAVE) >= 0 &&
                                    this.readerBufferData.IndexOf(HelperBlue.BLUE_LARGE_OSCILOSCOPE_END_OF_WAVE_ALT_1) < 0)
                                {
                                    //replace eof to use  normal delimiter
                                    this.readerBufferData = this.readerBufferData.Replace(HelperBlue.BLUE_LARGE_OSCILOSCOPE_END_OF_WAVE,
                                        HelperBlue.BLUE_LARGE_OSCILOSCOPE_END_OF_WAVE_ALT_1);
                                }


                                //search last separator than send data to be parsed from head to that index
                                int lastOccurenceSeparator = -1;
                                // The cut point is the last separator. Text before it is treated
                                // as complete and parsed now, and text from it onward stays in the
                                // buffer, so the next chunk can extend the last, possibly partial,
                                // wave.
                                if (HelperBlue.BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION == 1)
                                {
                                    lastOccurenceSeparator = this.readerBufferData.LastIndexOf(HelperBlue.BLUE_LARGE_OSCILOSCOPE_DATA_SEPARATOR);
                                }
                                else if (HelperBlue.BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION == 2)
                                {
                                    lastOccurenceSeparator = this.readerBufferData.LastIndexOf(HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR);
                                }

                                // For example, with separator S and buffer SaSbSc, the last S is
                                // at index 4. SaSb is parsed into a and b, and Sc stays in the
                                // buffer.
                                String dataForParse = this.readerBufferData.Substring(0, lastOccurenceSeparator);
                                HelperZone.HelperGeneral.log("data for parsed in osc : " + dataForParse);
                                //----------------------------
                                this.readerBufferData = this.readerBufferData.Substring(lastOccurenceSeparator);
                                HelperZone.HelperGeneral.log("data after parsed in buffer : " + this.readerBufferData);


                                //---for data parse
                                String[] segsOfDataOsc = null;
                                if (HelperBlue.BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION == 1)
                                {
                                    segsOfDataOsc = dataForParse.Split(HelperBlue.BLUE_LARGE_OSCILOSCOPE_DATA_SEPARATOR_IN_CHAR, StringSplitOptions.RemoveEmptyEntries);
                                }
                                else if (HelperBlue.BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION == 2)
                                {
                                    segsOfDataOsc = dataForParse.Split(HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR_IN_CHAR, StringSplitOptions.RemoveEmptyEntries);
                                }

                                if (segsOfDataOsc.Length > 0)
                                {
                                    foreach (string segt in segsOfDataOsc)
                                    {
                                        // Version 1 sends a two-entry array of the segment plus
                                        // the channel separator, with no mode. Version 2 replaces
                                        // it with three entries that wrap the segment in channel
                                        // separators on both sides and add the mode. In both
                                        // versions the first two entries are identical.
                                        String[] sendData = new String[] { segt + HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR,
                                            segt + HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR};
                                        if (HelperBlue.BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION == 2)
                                        {
                                            sendData = new String[] { HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR + segt + HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR,
                                            HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR + segt + HelperBlue.BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR,
                                            this.currentModeData.ToString()};
                                        }

                                        if (this.eventBlue != null)
                                        {
                                            HelperZone.HelperGeneral.log("data parsed before new updated value : " + segt);
                                            this.eventBlue.newUpdatedValue(sendData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception errx)
                {
                    HelperZone.HelperGeneral.log("Exception occured in reader run BLE : " + errx.Message + " ==>" + errx.StackTrace);
                }
            }
        }

        public int getCurrentDataMode()
        {
            return this.currentModeData;
        }

        public bool isBLEFullyConnected()
        {
            return this.bleFullyConnected;
        }
        public bool isLabActivityStarted()
        {
            return this.labActivityStarted;
        }

        public String getTargetBluetoothName()
        {
            return this.targetBluetoothName;
        }

        /// <summary>
        /// The target name is the device name prefix followed by HelperBlue.hashZBLE over the ASCII
        /// bytes of deviceIDBase. startConnectionCoreBluetooth compares lower-cased names of
        /// connected devices against this value.
        /// </summary>
        public void alterTargetBluetoothName(String deviceIDBase)
        {
            this.targetBluetoothName = HelperBlue.BLE_JALRATRA_DEVICE_NAME + HelperBlue.hashZBLE(Encoding.ASCII.GetBytes(deviceIDBase));
            HelperZone.HelperGeneral.log("alter BLE name : " + deviceIDBase + " ==> " + this.targetBluetoothName);
        }
        /// <summary>
        /// Read when the pairing message is built in bleConnectionServCharComplete.
        /// disconnectCoreBluetooth resets it to empty, so it has to be set again before each
        /// connection.
        /// </summary>
        public void alterTargetDeviceID(String devID)
        {
            this.targetDeviceID = devID;
        }
        /// <summary>
        /// Used by stopLabActivity; startLabActivity overwrites it with its own argument.
        /// </summary>
        public void alterTargetLabActivityID(String labID)
        {
            this.targetLabActivityID = labID;
        }
        public void alterTargetWidgetID(String widgetID)
        {
            this.targetWidgetID = widgetID;
        }
        public String getCurrentWidgetID()
        {
            return this.targetWidgetID;
        }

        /// <summary>
        /// Starts a connection attempt and returns at once; the result arrives later as
        /// bluetoothUpAndRunning or bluetoothConnectionFailed on the bridge. It throws Connect
        /// failed-A when the device lacks BLE support and Connect failed-B when there is no adapter
        /// or the adapter is off. The data mode is reset to normal for the new link.
        /// </summary>
        public void startConnectionCoreBluetooth()
        {
            if (this.refMainAct.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureBluetoothLe))
            {
                this.currentModeData = MODE_DATA_NORMAL;

                bluetoothManager = (BluetoothManager) this.refMainAct.GetSystemService(Context.BluetoothService);
                bluetoothAdapter = bluetoothManager.Adapter;

                if (bluetoothAdapter != null && bluetoothAdapter.IsEnabled)
                { 
                    //check if already connected or not and stop scan
                    IList<BluetoothDevice> existingConnectedDevices =
                        bluetoothManager.GetConnectedDevices(ProfileType.Gatt);
                    BluetoothDevice connectedTarget = null;
                    foreach (BluetoothDevice currentDevice in existingConnectedDevices)
                    {
                        HelperZone.HelperGeneral.log("existing connected : " + currentDevice.Name);
                        // Names are lower-cased before the compare, so only a lower-case target
                        // name can match. A device with no name never matches.
                        if (currentDevice.Name?.ToLower() == this.targetBluetoothName)
                        {
                            connectedTarget = currentDevice;
                            break;
                        }
                    }

                    //if already connected just continue to pairing process
                    if (connectedTarget != null)
                    {
                        HelperZone.HelperGeneral.log("BLE already connected, now PAIRING started");

                        this.blueScanner = bluetoothAdapter.BluetoothLeScanner;
                        this.scanCall = new BLEScanCallback(this);
                        this.connectCall = new BLEConnectCallback(this);

                        //--give signal to notify that device is finding
                        //======--- !! SYNC PROCESS !! ===========================
                        HelperZone.HelperGeneral.log("finding ble device started");
                        // The status is set before the wait thread starts, so
                        // internalWaitConnectDevice's loop waits instead of judging the previous
                        // status.
                        lock (this.lockControl)
                        {
                            this.execBLEDev = connectedTarget;
                            this.ble_status = OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS;
                            this.execBLEService = null;
                            this.execBleCharacteristic = null;
                        }
                        //======--- !! SYNC PROCESS !! ===========================

                        HelperZone.HelperGeneral.log("thread start pairing device FROM PRE CONNECTED CONDITION a");

                        // Clears leftovers from an earlier link so that old partial frames are not
                        // joined to new data.
                        readerBufferData = "";
                        Thread blePairingTrd = new Thread(() =>
                        {
                            this.internalWaitConnectDevice();
                        });
                        blePairingTrd.Start();

                        //======---NEW, GET THE GATT
                        execBLEGatt = execBLEDev.ConnectGatt(refMainAct, false, connectCall);
                        HelperZone.HelperGeneral.log("thread start pairing device FROM PRE CONNECTED CONDITION b");
                        execBLEGatt.RequestConnectionPriority(GattConnectionPriority.High);
                        //======---NEW
                        this.bleStartDiscoveryCommand();

                        HelperZone.HelperGeneral.log("thread start pairing device FROM PRE CONNECTED CONDITION C");
                    }
                    else
                    {
                        this.blueScanner = bluetoothAdapter.BluetoothLeScanner;
                        this.scanCall = new BLEScanCallback(this);
                        this.connectCall = new BLEConnectCallback(this);

                        //--build the filter
                        ScanFilter filter = null;
                        // From HelperAndroid.androidMarsmallow on, an empty filter lets every
                        // advertiser through. Below that version, only devices advertising
                        // HelperBlue.BLE_SERIAL_PORT_SERVICE are reported.
                        if (HelperAndroid.androidVersion >= HelperAndroid.androidMarsmallow)
                        {
                            HelperZone.HelperGeneral.log("scan filter for M up");
                            filter = new ScanFilter.Builder().Build();// we cannot use service filter because some device does not advertise it on BLE level
                        }
                        else
                        {
                            HelperZone.HelperGeneral.log("scan filter for M DOWN");
                            filter = new ScanFilter.Builder().SetServiceUuid(ParcelUuid.FromString(HelperBlue.BLE_SERIAL_PORT_SERVICE)).Build();
                        }

                        //--list the filter
                        List<ScanFilter> filters = new List<ScanFilter>();
                        filters.Add(filter);

                        //--build the setting
                        ScanSettings settings = new ScanSettings.Builder().Build();


                        //--give signal to notify that device is finding
                        //======--- !! SYNC PROCESS !! ===========================
                        HelperZone.HelperGeneral.log("finding ble device started");
                        // execBLEDev is cleared together with the status change, so
                        // discoveredTargetBLEDevice accepts the first device found.
                        lock (this.lockControl)
                        {
                            this.ble_status = OPERATION_BLE_FINDING_DEVICE;
                            this.execBLEDev = null;
                        }
                        //======--- !! SYNC PROCESS !! ===========================


                        HelperZone.HelperGeneral.log("before start scan");
                        // The scan runs until internalWaitFindDevice stops it, either after a
                        // device is found or after roughly 15 s, or until a disconnect does.
                        this.blueScanner.StartScan(filters, settings, scanCall);
                        HelperZone.HelperGeneral.log("after start scan");

                        // The wait thread starts after StartScan; it stops the scan, then either
                        // pairs or reports failure.
                        Thread waitTrd = new Thread(() =>
                        {
                            this.internalWaitFindDevice();
                        });
                        waitTrd.Start();
                    }
                }
                else
                {
                    throw new Exception("Connect failed-B");
                }
            }
            else
            {
                throw new Exception("Connect failed-A");
            }
        }
        /// <summary>
        /// Closes the link and forgets every target and handle, so new targets must be set before
        /// the next startConnectionCoreBluetooth. With ignoreEvent true no terminated event is
        /// raised; the wait methods pass true and raise bluetoothConnectionFailed themselves.
        /// ble_status, the write queue and the reader buffer are not changed here.
        /// </summary>
        public void disconnectCoreBluetooth(bool ignoreEvent)
        {
            HelperZone.HelperGeneral.log("start disconnect core BLE");

            try
            {
                // Close errors are ignored so that the state below is always reset, even when the
                // GATT object is already gone. A scan still running is stopped before its scanner
                // is dropped.
                if (execBLEGatt != null)
                {
                    execBLEGatt.Close();
                }
                if (blueScanner != null && scanCall != null)
                {
                    blueScanner.StopScan(scanCall);
                }
            }
            catch (Exception errx)
            {
            }

            // The target name is cleared too, so alterTargetBluetoothName has to supply it again
            // before reconnecting.
            this.targetDeviceID = "";
            this.targetBluetoothName = "";
            this.targetWidgetID = "";
            this.targetLabActivityID = "";

            this.bluetoothAdapter = null;
            this.bluetoothManager = null;
            this.blueScanner = null;
            this.scanCall = null;
            this.connectCall = null;
            this.execBLEDev = null;
            this.execBLEGatt = null;
            this.execBLEService = null;
            this.execBleCharacteristic = null;

            this.bleFullyConnected = false;
            this.labActivityStarted = false;

            if (!ignoreEvent && this.eventBlue != null)
            {
                this.eventBlue.bluetoothConnectionTerminated();
            }

            HelperZone.HelperGeneral.log("BLE disconnection DONE");
        }

        /// <summary>
        /// Returns true once the start command is written and the wait thread is launched, not when
        /// the device confirms. Confirmation comes later through bluetoothLabStartedEvent, after
        /// bleReceivedNewData sees the reply. Returns false without sending anything when the link
        /// is not fully connected or the ID is blank.
        /// </summary>
        public bool startLabActivity(String activityID)
        {
            bool rslt = false;
            if (this.isBLEFullyConnected() && activityID.Trim() != "")
            {
                HelperZone.HelperGeneral.log("starting lab activity system");

                lock (this.lockControl)
                {
                    // The status is switched first, so bleReceivedNewData treats the next valid
                    // frame as the lab reply, and the reader skips chunks until then.
                    this.ble_status = OPERATION_BLE_STARTING_LAB_ACTIVITY;
                }

                HelperZone.HelperGeneral.log("before start lab activity cmd");
                this.targetLabActivityID = activityID;
                // Message layout: front delimiter and parts marker, the control code,
                // BLUE_MSG_SEPARATOR, the ID, then the parts marker and back delimiter. The stop
                // and pairing messages use the same layout.
                String data = HelperBlue.BLUE_DELIMITER_FRONT + HelperBlue.BLUE_DELIMITER_PARTS + 
                    HelperBlue.BLUE_CONTROL_CODE_START_LAB_ACTIVITY + HelperBlue.BLUE_MSG_SEPARATOR
                        + this.targetLabActivityID + HelperBlue.BLUE_DELIMITER_PARTS + HelperBlue.BLUE_DELIMITER_BACK;
                writeDataBLE(data);
                HelperZone.HelperGeneral.log("after start lab activity cmd");

                Thread waitTrd = new Thread(() =>
                {
                    this.internalWaitStartingLabActivity();
                });
                waitTrd.Start();
                rslt = true;
            }
            return rslt;
        }
        /// <summary>
        /// Runs only while a lab is marked started. It reuses targetLabActivityID from the last
        /// start, and the result arrives through bluetoothLabStoppedEvent.
        /// </summary>
        public bool stopLabActivity()
        {
            bool rslt = false;
            if (this.isBLEFullyConnected() && this.labActivityStarted)
            {
                HelperZone.HelperGeneral.log("stopping lab activity system");

                lock (this.lockControl)
                {
                    this.ble_status = OPERATION_BLE_STOPPING_LAB_ACTIVITY;
                }

                HelperZone.HelperGeneral.log("before stop lab activity cmd");
                String data = HelperBlue.BLUE_DELIMITER_FRONT + HelperBlue.BLUE_DELIMITER_PARTS +
                    HelperBlue.BLUE_CONTROL_CODE_STOP_LAB_ACTIVITY + HelperBlue.BLUE_MSG_SEPARATOR
                        + this.targetLabActivityID + HelperBlue.BLUE_DELIMITER_PARTS + HelperBlue.BLUE_DELIMITER_BACK;
                writeDataBLE(data);
                HelperZone.HelperGeneral.log("after stop lab activity cmd");

                Thread waitTrd = new Thread(() =>
                {
                    this.internalWaitStoppingLabActivity();
                });
                waitTrd.Start();
                rslt = true;
            }
            return rslt;
        }

        /// <summary>
        /// Sends at most one queued piece per call, so it must be called once per remaining piece
        /// and once more to clear isWaitingSendDataToDevice, which lets plain incoming data reach
        /// the reader again. If a write throws, the rest of the queue is discarded and the flag is
        /// cleared. It does nothing until the service and characteristic are known.
        /// </summary>
        public void checkAndSendQueue()
        {
            if (this.execBLEService != null && this.execBleCharacteristic != null)
            {
                lock (this.bleWriteControl)
                {
                    if (this.bleWriteQueue.Count > 0)
                    {
                        String dataPackage = this.bleWriteQueue.Dequeue();
                        try
                        {
                            HelperZone.HelperGeneral.log("writing checkAndSendQueue characteristic execBleCharacteristic=" + this.execBleCharacteristic.Uuid.ToString());

                            // Pieces go through the string overload of SetValue, and the write
                            // type stays whatever writeDataBLE last set on the characteristic.
                            if (this.execBleCharacteristic.SetValue(dataPackage))
                            {
                                if (this.execBLEGatt.WriteCharacteristic(this.execBleCharacteristic))
                                {
                                    HelperZone.HelperGeneral.log("writing checkAndSendQueue characteristic OK : \"" + dataPackage + "\"");
                                }
                            }

                            HelperZone.HelperGeneral.log("writing checkAndSendQueue characteristic");
                        }
                        catch (Exception errx)
                        {
                            this.bleWriteQueue.Clear();
                            this.isWaitingSendDataToDevice = false;

                            HelperZone.HelperGeneral.log("writing checkAndSendQueue characteristic ERRO");
                        }
                    }
                    else
                    {
                        this.isWaitingSendDataToDevice = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when a write is handed to the GATT during this call. Data placed
        /// behind a busy queue returns false, though checkAndSendQueue still sends it later.
        /// Nothing is sent or queued before the service and characteristic are known.
        /// </summary>
        public bool writeDataBLE(String data)
        {
            bool res = false;
            if (this.execBLEService != null && this.execBleCharacteristic != null)
            {
                lock (this.bleWriteControl)
                {
                    if (data.Length <= HelperBlue.MAX_CHARACTERISTIC_LENGTH)
                    {
                        try
                        {
                            // A non-empty queue means pieces are still pending, so short data
                            // waits behind them to keep the order.
                            if (this.bleWriteQueue.Count > 0)
                            {
                                this.bleWriteQueue.Enqueue(data);
                            }
                            else
                            {
                                HelperZone.HelperGeneral.log("writing data characteristic : " + data);

                                //set write type for sending command
                                this.execBleCharacteristic.WriteType = GattWriteType.NoResponse;

                                if (this.execBleCharacteristic.SetValue(Encoding.UTF8.GetBytes(data)))
                                {
                                    if (this.execBLEGatt.WriteCharacteristic(this.execBleCharacteristic))
                                    {
                                        res = true;
                                    }
                                }

                                HelperZone.HelperGeneral.log("writing data characteristic after");

                                // The flag is set after the attempt whatever its outcome, and
                                // stays set until checkAndSendQueue clears it.
                                this.isWaitingSendDataToDevice = true;
                            }
                        }
                        catch (Exception errx)
                        {
                            HelperZone.HelperGeneral.log("writing data characteristic ERRO");
                            res = false;
                        }
                    }
                    else
                    {
                        // Long data is cut into pieces of MAX_CHARACTERISTIC_LENGTH characters
                        // with the remainder last; with a limit of 20, 45 characters give pieces
                        // of 20, 20 and 5. The loop stops once the remaining text is blank, so a
                        // remainder made only of whitespace is not sent.
                        String preBreak = data;
                        int pieceIndex = 0;
                        HelperZone.HelperGeneral.log("queueing sendData characteristic ALL : \"" + preBreak + "\"");

                        //add to queue
                        bool executeNow = true;
                        // executeNow is decided before enqueuing. When earlier pieces are pending,
                        // the new pieces only join the queue and the running chain carries on.
                        if (this.bleWriteQueue.Count > 0)
                        {
                            executeNow = false;
                        }
                        while (preBreak.Trim() != "")
                        {
                            //enqueue all
                            String dataPackage = preBreak;
                            if (dataPackage.Length > HelperBlue.MAX_CHARACTERISTIC_LENGTH)
                            {
                                dataPackage = preBreak.Substring(0, HelperBlue.MAX_CHARACTERISTIC_LENGTH);
                                preBreak = preBreak.Substring(HelperBlue.MAX_CHARACTERISTIC_LENGTH);
                            }
                            else
                            {
                                preBreak = "";
                            }

                            HelperZone.HelperGeneral.log("queueing sendData characteristic piece " + pieceIndex.ToString() + " : \"" + dataPackage + "\"");
                            this.bleWriteQueue.Enqueue(dataPackage);

                            pieceIndex++;
                        }

                        //execute queue
                        if (executeNow)
                        {
                            // Only the first piece is written here; the rest wait in the queue for
                            // checkAndSendQueue.
                            String dataPackage = this.bleWriteQueue.Dequeue();
                            try
                            {
                                HelperZone.HelperGeneral.log("writing senddata characteristic execBleCharacteristic=" + this.execBleCharacteristic.Uuid.ToString());
                                if (this.execBleCharacteristic.SetValue(dataPackage))
                                {
                                    if (this.execBLEGatt.WriteCharacteristic(this.execBleCharacteristic))
                                    {
                                        HelperZone.HelperGeneral.log("writing pieces characteristic OK : \"" + dataPackage + "\"");
                                        res = true;
                                    }
                                }

                                HelperZone.HelperGeneral.log("writing pieces characteristic");

                                this.isWaitingSendDataToDevice = true;
                            }
                            catch (Exception errx)
                            {
                                HelperZone.HelperGeneral.log("writing pieces characteristic ERRO");
                                res = false;
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Runs on its own thread after StartScan, and since it has no await it runs to the end on
        /// that thread. It polls until discoveredTargetBLEDevice changes the status or about 15 s
        /// pass, then stops the scan. A found device goes on to pairDevice; anything else, a
        /// timeout included, disconnects without the terminated event and raises
        /// bluetoothConnectionFailed.
        /// </summary>
        private async Task internalWaitFindDevice()
        {
            int counter = 0;
            while (this.ble_status == ControllerBlue.OPERATION_BLE_FINDING_DEVICE)
            {
                Thread.Sleep(100);
                counter += 100;
                if (counter > MAX_WAITING_TIME)
                {
                    HelperZone.HelperGeneral.log("test loop BREAK");
                    break;
                }
            }

            HelperZone.HelperGeneral.log("thread wait for finding device stopped");

            //no longer finding try to pair; a disconnect meanwhile has stopped the scan already
            if (blueScanner == null)
            {
                return;
            }
            blueScanner.StopScan(scanCall);

            // Idle with a device set means discoveredTargetBLEDevice accepted a device during the
            // wait.
            if (this.ble_status == OPERATION_BLE_IDLE && this.execBLEDev != null)
            {
                HelperZone.HelperGeneral.log("thread ble start pairing");
                this.pairDevice();
            }
            else
            {
                HelperZone.HelperGeneral.log("thread ble will not continue pairing process");

                //-----------------------

                this.disconnectCoreBluetooth(true);

                if (this.eventBlue != null)
                {
                    this.eventBlue.bluetoothConnectionFailed();
                }
            }
        }

        /// <summary>
        /// Polls while the characteristics search is under way. The loop ends when a pairing reply
        /// sets idle, when bleConnectionFailed or a rejected reply sets the failed status, or after
        /// about 15 s. Success needs idle plus device, service and characteristic all set, and only
        /// then does bleFullyConnected become true; otherwise the link is torn down and
        /// bluetoothConnectionFailed is raised.
        /// </summary>
        private async Task internalWaitConnectDevice()
        {
            int counter = 0;
            while (this.ble_status == ControllerBlue.OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS)
            {
                Thread.Sleep(100);
                counter += 100;
                if (counter > MAX_WAITING_TIME)
                {
                    break;
                }
            }

            HelperZone.HelperGeneral.log("thread wait for characteristics stopped");

            if (this.ble_status == OPERATION_BLE_IDLE && this.execBLEDev != null && 
                this.execBLEService != null && this.execBleCharacteristic != null)
            {
                HelperZone.HelperGeneral.log("thread ble connection completed");

                this.bleFullyConnected = true;
                if (this.eventBlue != null)
                {
                    this.eventBlue.bluetoothUpAndRunning();
                }
            }
            else
            {
                HelperZone.HelperGeneral.log("thread ble connection fnial error");

                //-----------------------

                this.disconnectCoreBluetooth(true);

                if (this.eventBlue != null)
                {
                    this.eventBlue.bluetoothConnectionFailed();
                }
            }
        }

        /// <summary>
        /// Raises bluetoothLabStartedEvent only when the reply brought the status back to idle. On
        /// a timeout no event is raised and ble_status keeps the starting value, so the reader
        /// keeps skipping chunks.
        /// </summary>
        private async Task internalWaitStartingLabActivity()
        {
            int counter = 0;
            while (this.ble_status == ControllerBlue.OPERATION_BLE_STARTING_LAB_ACTIVITY)
            {
                Thread.Sleep(100);
                counter += 100;
                if (counter > MAX_WAITING_TIME)
                {
                    break;
                }
            }

            if (this.ble_status == ControllerBlue.OPERATION_BLE_IDLE)
            {
                // This reports labActivityStarted, as the device's reply set it.
                eventBlue.bluetoothLabStartedEvent(this.labActivityStarted);
            }
        }

        /// <summary>
        /// Same pattern for stopping: bluetoothLabStoppedEvent is raised only once the stop reply
        /// has set idle.
        /// </summary>
        private async Task internalWaitStoppingLabActivity()
        {
            int counter = 0;
            while (this.ble_status == ControllerBlue.OPERATION_BLE_STOPPING_LAB_ACTIVITY)
            {
                Thread.Sleep(100);
                counter += 100;
                if (counter > MAX_WAITING_TIME)
                {
                    break;
                }
            }

            if (this.ble_status == ControllerBlue.OPERATION_BLE_IDLE)
            {
                eventBlue.bluetoothLabStoppedEvent();
            }
        }

        //======--- !! SYNC PROCESS !! ===========================
        private void pairDevice()
        {
            HelperZone.HelperGeneral.log("thread start pairing device A");

            if (this.ble_status == OPERATION_BLE_IDLE && this.execBLEDev != null)
            {
                lock (this.lockControl)
                {
                    this.ble_status = OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS;
                    this.execBLEService = null;
                    this.execBleCharacteristic = null;
                }

                readerBufferData = "";
                Thread blePairingTrd = new Thread(() =>
                {
                    this.internalWaitConnectDevice();
                });
                blePairingTrd.Start();

                this.execBLEDev = bluetoothAdapter.GetRemoteDevice(this.execBLEDev.Address);
                this.execBLEGatt = this.execBLEDev.ConnectGatt(refMainAct, false, connectCall);
                this.execBLEGatt.RequestConnectionPriority(GattConnectionPriority.High);
                HelperZone.HelperGeneral.log("thread start pairing device B");
            }
        }
        //======--- !! SYNC PROCESS !! ===========================

        public void discoveredTargetBLEDevice(BluetoothDevice device)
        {
            //======--- !! SYNC PROCESS !! ===========================
            lock (this.lockControl)
            {
                if (this.ble_status == OPERATION_BLE_FINDING_DEVICE && this.execBLEDev == null)
                {
                    HelperZone.HelperGeneral.log("discovered a device : " + device.Name);
                    this.ble_status = OPERATION_BLE_IDLE;
                    this.execBLEDev = device;
                }
            }
            //======--- !! SYNC PROCESS !! ===========================
        }

        /// <summary>
        /// Has an effect only during the characteristics search. There the failed status ends
        /// internalWaitConnectDevice's loop, which then disconnects and raises
        /// bluetoothConnectionFailed; at other stages the call is ignored.
        /// </summary>
        public void bleConnectionFailed()
        {
            //======--- !! SYNC PROCESS !! ===========================
            lock (this.lockControl)
            {
                if (this.ble_status == OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS)
                {
                    HelperZone.HelperGeneral.log("ble connection failed");
                    this.ble_status = OPERATION_BLE_FAILED_ERROR;
                }
            }
            //======--- !! SYNC PROCESS !! ===========================
        }
        /// <summary>
        /// Takes the first service and characteristic reported during the search and ignores
        /// repeats. It enables notifications on the characteristic and sends the pairing message
        /// with targetDeviceID. The status stays at the search value until bleReceivedNewData reads
        /// the device's pairing reply.
        /// </summary>
        public void bleConnectionServCharComplete(BluetoothGattService serv, BluetoothGattCharacteristic chr)
        {
            //======--- !! SYNC PROCESS !! ===========================
            lock (this.lockControl)
            {
                if (this.ble_status == OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS 
                    && this.execBLEService == null && this.execBleCharacteristic == null)
                {
                    HelperZone.HelperGeneral.log("ble connection completed");

                    this.execBLEService = serv;
                    this.execBleCharacteristic = chr;

                    this.execBLEGatt.SetCharacteristicNotification(execBleCharacteristic, true);
                    String pairData = HelperBlue.BLUE_DELIMITER_FRONT + HelperBlue.BLUE_DELIMITER_PARTS + 
                        HelperBlue.BLUE_CONTROL_CODE_PAIRING + HelperBlue.BLUE_MSG_SEPARATOR 
                            + this.targetDeviceID + HelperBlue.BLUE_DELIMITER_PARTS + HelperBlue.BLUE_DELIMITER_BACK;

                    // writeDataBLE takes bleWriteControl while lockControl is held here, so the
                    // two locks nest in this order.
                    writeDataBLE(pairData);
                }
            }
            //======--- !! SYNC PROCESS !! ===========================
        }

        /// <summary>
        /// A frame is valid when it starts with the front delimiter plus parts marker, ends with
        /// the parts marker plus back delimiter, and what remains splits on
        /// HelperBlue.BLUE_INTERNAL_MSG_DELIMITER_PARTS_IN_CHAR into exactly two pieces, returned
        /// as code and value. Replace removes these marker pairs wherever they occur, not only at
        /// the ends. On failure parsedData is null.
        /// </summary>
        private bool isDataFormatValid(String data, out String[] parsedData)
        {
            bool res = false;
            parsedData = null;
            if (data.StartsWith(HelperBlue.BLUE_DELIMITER_FRONT + HelperBlue.BLUE_DELIMITER_PARTS) && 
                data.EndsWith(HelperBlue.BLUE_DELIMITER_PARTS + HelperBlue.BLUE_DELIMITER_BACK))
            {
                String[] parts = data.Replace(HelperBlue.BLUE_DELIMITER_FRONT + HelperBlue.BLUE_DELIMITER_PARTS, "")
                    .Replace(HelperBlue.BLUE_DELIMITER_PARTS + HelperBlue.BLUE_DELIMITER_BACK, "").
                    Split(HelperBlue.BLUE_INTERNAL_MSG_DELIMITER_PARTS_IN_CHAR);
                if (parts.Length == 2)
                {
                    res = true;
                    parsedData = parts;
                }
            }
            return res;
        }

        /// <summary>
        /// Routes each notification by ble_status. During the characteristics search it is read as
        /// the pairing reply, and during a lab start or stop as that command's reply. Otherwise it
        /// goes to the reader queue unless a send is still in progress. Nothing happens before the
        /// service and characteristic are known.
        /// </summary>
        public async void bleReceivedNewData(String data)
        {
            if (this.execBLEService != null && this.execBleCharacteristic != null)
            {
                if (this.ble_status == OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS)
                {
                    String[] pairingReply;
                    // A frame that fails validation leaves the status unchanged, so the wait runs
                    // on until a valid reply or the timeout; a valid frame with any other code
                    // fails pairing.
                    if (this.isDataFormatValid(data, out pairingReply) && pairingReply != null
                        && pairingReply.Length == 2)
                    {
                        if (pairingReply[0] == HelperBlue.BLUE_CONTROL_CODE_PAIRING)
                        {
                            if (pairingReply[1] == HelperBlue.BLUE_MSG_OPS_SUCCESS)
                            {
                                HelperZone.HelperGeneral.log("ble received data entry start up SUCCESS");
                                this.ble_status = OPERATION_BLE_IDLE;
                            }
                            else
                            {
                                HelperZone.HelperGeneral.log("ble received data entry start up FAILED");
                                this.ble_status = OPERATION_BLE_FAILED_ERROR;
                            }
                        }
                        else
                        {
                            this.ble_status = OPERATION_BLE_FAILED_ERROR;
                        }
                    }
                }
                // The reply to a lab start or stop brings the status back to idle, so the wait
                // raises its event and the reader parses again; a start reply sets whether the lab
                // runs.
                else if (this.ble_status == OPERATION_BLE_STARTING_LAB_ACTIVITY || this.ble_status == OPERATION_BLE_STOPPING_LAB_ACTIVITY)
                {
                    String[] labReply;
                    if (this.isDataFormatValid(data, out labReply) && labReply != null && labReply.Length == 2)
                    {
                        if (this.ble_status == OPERATION_BLE_STARTING_LAB_ACTIVITY && labReply[0] == HelperBlue.BLUE_CONTROL_CODE_START_LAB_ACTIVITY)
                        {
                            this.labActivityStarted = labReply[1] == HelperBlue.BLUE_MSG_OPS_SUCCESS;
                            this.ble_status = OPERATION_BLE_IDLE;
                        }
                        else if (this.ble_status == OPERATION_BLE_STOPPING_LAB_ACTIVITY && labReply[0] == HelperBlue.BLUE_CONTROL_CODE_STOP_LAB_ACTIVITY)
                        {
                            this.labActivityStarted = labReply[1] != HelperBlue.BLUE_MSG_OPS_SUCCESS;
                            this.ble_status = OPERATION_BLE_IDLE;
                        }
                    }
                }
                else if (!this.isWaitingSendDataToDevice)
                {
                    HelperZone.HelperGeneral.log("BLE received pure data:" + data);
                    // The chunk is queued for PerformReaderRun, which checks for idle again before
                    // decoding.
                    await this.readerRequestData.EnqueueAsync(data);

                    HelperZone.HelperGeneral.log("ble received data entry reguler B");
                }
            }
        }

        /// <summary>
        /// Requests service discovery only during the characteristics search. The check and the
        /// call run under lockControl, so they do not interleave with the locked status changes.
        /// </summary>
        public void bleStartDiscoveryCommand()
        {
            lock (this.lockControl)
            {
                if (this.ble_status == OPERATION_BLE_FINDING_SERVICE_CHARACTERISTICS)
                {
                    HelperZone.HelperGeneral.log("ble start discovery command");
                    this.execBLEGatt.DiscoverServices();
                }
            }
        }
        public bool inWaitingSendDataToDevice()
        {
            return this.isWaitingSendDataToDevice;
        }

    }
}
