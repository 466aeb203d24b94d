/*
 * Groups the identifiers and settings the library is configured with: UUID and other identifier
 * strings, key strings, two ECDH private keys for auth commands, timeouts, an RSSI limit and
 * version numbers. ILXTrackerBasicService.ConstantsConfig holds one instance and has a setter, so
 * a whole set can be swapped at once. Every property is read-only here, and only the two auth keys
 * have a way to change, through SetAuthCommandECDHPrivateKey.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DalroTec
{
    public interface ILXTrackerConstants
    {
        /// <summary>
        /// A list of UUID strings, kept alongside the single UUID properties below.
        /// </summary>
        IList<string> ELTERA_LOT_UUID { get; }

        string ZANGOR_DFU_SERVICE_UUID { get; }
        string ZANGOR_DFU_CONTROL_CBC { get; }

        string ZANGOR_DFU_DATA_CBC { get; }

        string ELTERA_LOT_UUID_LX_0 { get; }

        string ELTERA_LOT_UUID_OTA { get; }

        string ELTERA_LOT_UUID_LX_2 { get; }

        string ELTERA_LOT_UUID_NORTENOR { get; }

        string ELTERA_LOT_PROJECT_KEY { get; }

        string LX_DEVICE_KEY { get; }

        string ELTERA_LOT_DEVICE_KEY { get; }

        string ELTERA_LOT_OTA_KEY { get; }

        string ELTERA_LOT_AUTH_CBC { get; }

        string ELTERA_LOT_SECURECOMMAND_CBC { get; }

        string ELTERA_LOT_BUZZERTUNE_CBC { get; }

        string ELTERA_LOT_BUZZERPERIOD_CBC { get; }



        string ELTERA_LOT_BUZZERPLAYCOUNT_CBC { get; }

        string ELTERA_LOT_BUZZERPLAYDURATION_CBC { get; }

        string ELTERA_LOT_BUTTONPRESS_CBC { get; }


        string ELTERA_LOT_TOTALAWAKEDURATION_CBC { get; }

        string ELTERA_LOT_CONNECTIONCOUNT_CBC { get; }

        
        string ELTERA_LOT_TOTALCONNECTDURATION_CBC { get; }

        //OTA

        string ELTERA_LOT_OTA_WRITE_CBC { get; }

        string ELTERA_LOT_OTA_WRITE_WITHRESPONSE_CBC { get; }

        //Safty
        string ELTERA_LOT_WIFI_SCAN_CBC { get; }

        string ELTERA_LOT_ACTION_STATE_CBC { get; }


        //SafeZone
        string ELTERA_LOT_SAFE_CONFIG_CBC { get; }

        //Params
        string ELTERA_LOT_BARRIS_GET_PARAM_CBC { get; }

        // Nortenor Wi-Fi
        string ELTERA_LOT_WIFI_PROGRAM_CBC { get; }

        //DeviceInformation
        string DEVICE_INFO_SVC_UUID { get; }

        string FIRMWARE_REVISION_CBC_UUID { get; }

        string DEVICE_INFO_SERIAL_CBC { get; }

        string DEVICE_INFO_HARDWARE_VERSION_CBC { get; }

        string DEVICE_INFO_MODEL_CBC { get; }

        //Battery
        string BATTERY_INFO_SVC_UUID { get; }

        string BATTERY_INFO_PERCENTAGE_CBC { get; }

        string STATUS_CBC { get; }

        string CATM1_STATUS_STACK_CBC { get; }

        string AUTH_COMMAND_CBC { get; }

        /// <summary>
        /// Read-only here; both this key and the next are replaced together by
        /// SetAuthCommandECDHPrivateKey.
        /// </summary>
        byte[] LotAuthCommandECDHPrivateKey { get; }

        byte[] LXAuthCommandECDHPrivateKey { get; }

        /// <summary>
        /// Timeouts are whole seconds as an int; convert with TimeSpan.FromSeconds where a TimeSpan
        /// is needed.
        /// </summary>
        int InfoAPITimeOutInSeconds { get; }

        int ConnectionTimeOutInSeconds { get; }

        int MinimumOtaRssi { get; }

        /// <summary>
        /// Major, minor and build are separate ints, and SDKVersion gives a version as a string
        /// beside them.
        /// </summary>
        int Major_Version { get; }

        int Minor_Version { get; }

        int Build_Version { get; }

        string SDKVersion { get; }

        /// <summary>
        /// Takes both keys in one call, in the same order as the two getters above: lot first, then
        /// LX.
        /// </summary>
        void SetAuthCommandECDHPrivateKey(byte[] lotPrivateKey, byte[] lxPrivateKey);

        // Nortenor Catm1
        string CATM1_NORTENOR_SVC_UUID { get; }
        string CATM1_NORTENOR_IMEI_CBC { get; }

        string CATM1_NORTENOR_FORCE_CHECK_IN_CBC { get; }

        string CATM1_NORTENOR_BATTERY_INFO_PERCENTAGE_CBC { get; }

        string CATM1_NORTENOR_BATTERY_INFO_SVC_UUID { get; }

        string CATM1_NORTENOR_DEVICE_INFO_SVC_UUID { get; }       

        string CATM1_NORTENOR_MANUFACTURER_NAME_INFO_CBC { get; }      

        string CATM1_NORTENOR_MODEL_NUMBER_INFO_CBC { get; }       

        string CATM1_NORTENOR_SERIAL_NUMBER_INFO_CBC { get; }        

        string CATM1_NORTENOR_HARDWARE_VERSION_INFO_CBC { get; }
    
        string CATM1_NORTENOR_FIRMWARE_VERSION_INFO_CBC { get; }

        string CATM1_NORTENOR_SOFTWARE_REVISION_INFO_CBC { get; }

        string CATM1_NORTENOR_WIFI_SCAN_CBC { get; }
    }
}
