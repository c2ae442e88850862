/*
 * Shared constants for talking to a device over Bluetooth LE or a serial port: service and
 * characteristic UUIDs, message delimiters, status and message names, control codes, and USB
 * identification values. The one method, hashZBLE, turns a device-name byte sequence into an
 * integer, using BLE_NAME_MULTIPLIER and BLE_NAME_LOWER_SUBTRACTION.
 */
namespace HelperZone
{
    public class HelperBlue
    {
        //This is a string that identify ZgemmaSmart Zmarthd device on Edumarket.
        //Where this BLE_JALRATRA_DEVICE_NAME is a suffix. Current length of BLE_JALRATRA_DEVICE_NAME is 3.
        //There are 24 characters which are considered FREE or overhead for ZGemmaSmart device hash key
        //purpose. For reference purpose, currently ZMARTBOT device name on Edumarket is UnitE-3488750a,
        //UnitE-47f848d8, UnitE-3c074408 and UnitE-3f862570.
        //There is a collision between ZGemmaSmart hash key with these 4 names above. DO NOT USE those names
        //as your device name!!
        public static readonly int BLE_NAME_MULTIPLIER = 3;
        /// <summary>
        /// Used inside hashZBLE: after this subtraction the byte for '0' adds 0 and the byte for
        /// '9' adds 9, while bytes outside that range add larger or negative amounts.
        /// </summary>
        public static readonly int BLE_NAME_LOWER_SUBTRACTION = 48;

        public static readonly int REQUEST_ENABLE_BT_ANDROID = 3345677;
        public static readonly int REQUEST_ENABLE_GPS_ANDROID = 4456788;
        /// <summary>
        /// The UUIDs below follow the Bluetooth base UUID form, in which only the leading 16-bit
        /// part differs from one entry to the next.
        /// </summary>
        public static readonly string BLE_SERIAL_PORT_SERVICE = "0000dfb0-0000-1000-8000-00805f9b34fb";
        public static readonly string BLE_SERIAL_PORT_CHARACTERISTIC = "0000dfb1-0000-1000-8000-00805f9b34fb";
        //Conform with the Jalratra HD firmware
        public static readonly string BLE_COMMAND_CHARACTERISTIC = "0000dfb2-0000-1000-8000-00805f9b34fb";

        public static readonly string BLE_MODEL_NUMBER_CHARACTERISTIC = "00002a24-0000-1000-8000-00805f9b34fb";
        public static readonly int MAX_CHARACTERISTIC_LENGTH = 17;
        /// <summary>
        /// Unlike most values here it is not readonly, so code elsewhere can reassign it while the
        /// program runs.
        /// </summary>
        public static string BLE_JALRATRA_DEVICE_NAME = "zd-";
        /// <summary>
        /// Each _IN_CHAR array holds the same character as its string constant, in the form that
        /// string.Split takes. The arrays are static and mutable, so changing an element affects
        /// every split that uses it.
        /// </summary>
        public static char[] BLUE_DELIMITER_PARTS_IN_CHAR = new char[] { '|' };
        public static char[] BLUE_INTERNAL_MSG_DELIMITER_PARTS_IN_CHAR = new char[] { '#' };
        public static char[] BLUE_INTERNAL_MSG_BLUE_DELIMITER_BACK_IN_CHAR = new char[] { '@' };
        public static readonly string BLUE_DELIMITER_FRONT = "$";
        public static readonly string BLUE_DELIMITER_PARTS = "|";
        public static readonly string BLUE_DELIMITER_BACK = "@";
        public static readonly string BLUE_INTERNAL_MSG_DELIMITER_PARTS = "#";
        public static readonly int BLUE_SECTION_PIECES_COUNT = 3;
        public static readonly int BLUE_LARGE_OSCILOSCOPE_PROTOCOL_VERSION = 2;
        public static readonly string BLUE_LARGE_OSCILOSCOPE_DATA_STARTER = "~~~";
        /// <summary>
        /// The data and channel separators are the same '~' character, so splitting on either one
        /// gives identical pieces.
        /// </summary>
        public static readonly string BLUE_LARGE_OSCILOSCOPE_DATA_SEPARATOR = "~";
        public static readonly string BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR = "~";
        public static char[] BLUE_LARGE_OSCILOSCOPE_DATA_SEPARATOR_IN_CHAR =
            new char[] { '~' };
        public static char[] BLUE_LARGE_OSCILOSCOPE_CHANNEL_SEPARATOR_IN_CHAR =
            new char[] { '~' };
        /// <summary>
        /// There are two end-of-wave markers, one without and one with a trailing '~' separator.
        /// </summary>
        public static readonly string BLUE_LARGE_OSCILOSCOPE_END_OF_WAVE = "E!";
        public static readonly string BLUE_LARGE_OSCILOSCOPE_END_OF_WAVE_ALT_1 = "E!~";
        public static readonly int BLUE_SERIAL_PORT_BAUDRATE = 115200;
        public static readonly int BLUE_SERIAL_RTO = 8;
        public static readonly string BLUE_HELPER_RTO_SIGNAL = "blue_helper_rto";
        public static readonly string BLUE_HELPER_DATA_READ_SIGNAL = "blue_helper_data_read";
        public static readonly string BLUE_STATUS_IDLE_NOT_CONNECTED = "bluestat_not_connected";
        public static readonly string BLUE_STATUS_IDLE_NORMAL = "bluestat_idle_normal";
        public static readonly string BLUE_STATUS_WAIT_FIND = "bluestat_finding";
        public static readonly string BLUE_STATUS_WAIT_PAIRING = "bluestat_pairing";
        public static readonly string BLUE_STATUS_WAIT_STARTING = "bluestat_starting_lab";
        public static readonly string BLUE_STATUS_WAIT_ENDING = "bluestat_stopping_lab";
        public static readonly string BLUE_STATUS_WAIT_GET_ID = "bluestat_getting_id";
        public static readonly string BLUE_MSG_IDLE = "bluemsg_idle";
        public static readonly string BLUE_MSG_TO_DEVICE = "bluemsg_to_device";
        public static readonly string BLUE_MSG_FROM_DEVICE = "bluemsg_from_device";
        public static readonly string BLUE_MSG_CONTROL_FIND_DEVICE = "bluemsg_find_device";
        public static readonly string BLUE_MSG_CONTROL_PAIR_DEVICE = "bluemsg_pair_device";
        public static readonly string BLUE_MSG_CONTROL_START_DEVICE = "bluemsg_start_lab_device";
        public static readonly string BLUE_MSG_CONTROL_END_DEVICE = "bluemsg_stop_lab_device";
        public static readonly string BLUE_MSG_CONTROL_GET_ID_DEVICE = "bluemsg_get_id_device";
        public static readonly string BLUE_MSG_SEPARATOR = "#";
        public static readonly string BLUE_MSG_OPS_SUCCESS = "scs";
        public static readonly string BLUE_MSG_OPS_FAILED = "fld";
        public static readonly string BLUE_CONTROL_CODE_PAIRING = "12";
        public static readonly string BLUE_CONTROL_CODE_START_LAB_ACTIVITY = "1002";
        public static readonly string BLUE_CONTROL_CODE_STOP_LAB_ACTIVITY = "1003";
        public static readonly string BLUE_CONTROL_CODE_GET_HARDWARE_ID = "1004";
        //JALRATRA HD DETECTION BEGIN
        public static readonly string ZMARTHD_MANUFACTURER_NAME = "arduino";
        public static readonly string ZMARTHD_MANUFACTURER_WEBSITE = "www.arduino.cc";
        public static readonly string ZMARTHD_WINDOWS_PATTERN_NAME_PID = "vid:pid";
        public static readonly string ZMARTHD_SYSTEM_PRODUCT_ID = "0043";
        public static readonly string ZMARTHD_SYSTEM_VENDOR_ID = "2341";
        public static readonly string ZMARTHD_SYSTEM_PORT_NAME_PREFIX = "com";
        //JALRATRA HD DETECTION END
        public static readonly int MAX_BUFFER_BULK_DATA_SYSTEM = 100;
        public static readonly int MAX_TIME_DELAY_BULK_SENDING = 1000;
        /// <summary>
        /// Folds the bytes from left to right as hash = hash*3 + byte - 48, starting at 0. For
        /// example, the bytes of "12" (49, 50) give 0*3+1 = 1, then 1*3+2 = 5. An empty array
        /// returns 0, and a null array throws when the loop starts. Long inputs wrap around in int
        /// arithmetic unless the build uses checked arithmetic.
        /// </summary>
        public static int hashZBLE(byte[] charByte)
        {
            int hash = 0;
            foreach (byte bt in charByte)
            {
                hash = (hash * BLE_NAME_MULTIPLIER) + bt - BLE_NAME_LOWER_SUBTRACTION;
            }
            HelperGeneral.log("hash zble total=" + hash.ToString());
            return hash;
        }
    }
}
