/*
 * Supplies the default Bluetooth service and characteristic UUIDs, keys, timeouts and SDK version
 * through ILXTrackerConstants. Nearly every member is a getter returning a fixed string or number;
 * the only stored state is the two ECDH private keys, which SetAuthCommandECDHPrivateKey sets
 * together. The UUID list and the two timeouts are virtual, so a subclass can replace them and
 * keep the rest. UUIDs appear in both upper and lower case, which matters to any code comparing
 * them as strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalroTec
{
    public class LXTrackerDefaultConstants : ILXTrackerConstants
    {
        public LXTrackerDefaultConstants() 
        {
        }
        /// <summary>
        /// Builds a new list on each read, so a caller can change it without affecting later reads;
        /// the order is LX_0, OTA, LX_2, NORTENOR.
        /// </summary>
        public virtual IList<string> ELTERA_LOT_UUID
        {
            get
            {
                var serviceuuid = new List<string>();
                serviceuuid.Add(ELTERA_LOT_UUID_LX_0);
                serviceuuid.Add(ELTERA_LOT_UUID_OTA);
                serviceuuid.Add(ELTERA_LOT_UUID_LX_2);
                serviceuuid.Add(ELTERA_LOT_UUID_NORTENOR);
                return serviceuuid;
            }
        }

        /// <summary>
        /// The three DFU values share one 128-bit base and differ only in the first group: 0100,
        /// 0200 and 0300.
        /// </summary>
        public string ZANGOR_DFU_SERVICE_UUID { get { return "00000100-53ce-340b-291e-7a402cdf7af2"; } }
        public string ZANGOR_DFU_CONTROL_CBC { get { return "00000200-53ce-340b-291e-7a402cdf7af2"; } }
        public string ZANGOR_DFU_DATA_CBC { get { return "00000300-53ce-340b-291e-7a402cdf7af2"; } }

        /// <summary>
        /// LX_0, LX_2 and NORTENOR are 16-bit values on the Bluetooth base UUID; OTA is a custom
        /// 128-bit UUID that shares its tail with the two OTA write characteristics below.
        /// </summary>
        public string ELTERA_LOT_UUID_LX_0 { get { return "0000FE00-0000-1000-8000-00805F9B34FB"; } }
        public string ELTERA_LOT_UUID_OTA { get { return "00006287-3C17-D293-8E48-14FE2E4DA212"; } }
        public string ELTERA_LOT_UUID_LX_2 { get { return "0000FDD4-0000-1000-8000-00805F9B34FB"; } }
        public string ELTERA_LOT_UUID_NORTENOR { get { return "0000FDA4-0000-1000-8000-00805F9B34FB"; } }

        public string ELTERA_LOT_PROJECT_KEY { get{ return "YOUR_LOT_PROJECT_KEY"; }}
        public string ELTERA_LOT_DEVICE_KEY { get{ return "YOUR_LOT_DEVICE_KEY"; }}
        public string LX_DEVICE_KEY { get { return "YOUR_LX_DEVICE_KEY"; } }

        public string ELTERA_LOT_OTA_KEY { get{ return "YOUR_LOT_OTA_KEY"; } }

        /// <summary>
        /// These characteristic UUIDs are upper case, while STATUS_CBC, CATM1_STATUS_STACK_CBC and
        /// AUTH_COMMAND_CBC are lower case, so matching them against platform UUID strings needs a
        /// case-insensitive compare.
        /// </summary>
        public string ELTERA_LOT_AUTH_CBC { get{ return "0FE6255C-B21B-6F9D-1B09-2496BECA9DC3"; }}
        public string ELTERA_LOT_SECURECOMMAND_CBC { get{ return "53508A84-9A02-3DE1-8290-5601E01E4BA5"; } }

        public string ELTERA_LOT_BUZZERTUNE_CBC{ get{ return "B9A3BB8F-008A-4F03-FF19-CF3E69C1FDE8"; } }
        public string ELTERA_LOT_BUZZERPERIOD_CBC { get { return "299A6DEC-DA1F-E85E-25B1-29AB7769C21A"; } }
        public string ELTERA_LOT_BUZZERPLAYCOUNT_CBC { get{ return "A20C8F15-02D3-9113-EF55-69E6EBE8441C"; } }
        public string ELTERA_LOT_BUZZERPLAYDURATION_CBC { get { return "84B463DF-5C89-E2FC-D834-55CE4FEAA43E"; } }

        public string ELTERA_LOT_BUTTONPRESS_CBC{ get{ return "638322B8-03A5-C3B5-A903-7D1B234D431E"; } }
        public string ELTERA_LOT_TOTALAWAKEDURATION_CBC { get { return "61818723-44A2-E34F-23FB-597B8F1D50B8"; } }
        public string ELTERA_LOT_CONNECTIONCOUNT_CBC{ get { return "7A19F2CB-82E4-61EE-4BE9-5AAB12C735B2"; } }
        public string ELTERA_LOT_TOTALCONNECTDURATION_CBC{ get { return "5108935B-AF6B-F91F-3592-7E5F766981CB"; } }

        /// <summary>
        /// Both differ from ELTERA_LOT_UUID_OTA only in the second byte of the first group: 62 for
        /// the service, 63 and 64 here.
        /// </summary>
        public string ELTERA_LOT_OTA_WRITE_CBC { get{ return "00006387-3C17-D293-8E48-14FE2E4DA212"; } }
        public string ELTERA_LOT_OTA_WRITE_WITHRESPONSE_CBC { get{ return "00006487-3C17-D293-8E48-14FE2E4DA212"; } }

        public string ELTERA_LOT_WIFI_SCAN_CBC { get { return "5A52BB23-8329-3915-E0F1-A1939457544A"; } }
        public string ELTERA_LOT_ACTION_STATE_CBC { get{ return "01C7DBBC-02BC-58AA-53FD-564CFF8EA5E1"; } }
        /// <summary>
        /// CATM1_NORTENOR_WIFI_SCAN_CBC further down uses this same UUID in lowercase. Compare the
        /// two case-insensitively.
        /// </summary>
        public string ELTERA_LOT_SAFE_CONFIG_CBC { get{ return "935ABDDB-C129-F44B-E64E-27514758CC56"; } }
        public string ELTERA_LOT_BARRIS_GET_PARAM_CBC { get{ return "9BB84F45-9B4F-55E2-048B-8210BBF6F618";}}
        public string ELTERA_LOT_WIFI_PROGRAM_CBC { get { return "2F454116-E5F0-9830-48BF-159A1C98B341"; } }

        /// <summary>
        /// Standard Bluetooth assignments: 180A is Device Information, with 2A26 firmware revision,
        /// 2A25 serial number, 2A27 hardware revision and 2A24 model number.
        /// </summary>
        public string DEVICE_INFO_SVC_UUID { get{ return "0000180A-0000-1000-8000-00805F9B34FB"; } }
        public string FIRMWARE_REVISION_CBC_UUID { get{ return "00002A26-0000-1000-8000-00805F9B34FB"; } }
        public string DEVICE_INFO_SERIAL_CBC { get { return "00002A25-0000-1000-8000-00805F9B34FB"; } }
        public string DEVICE_INFO_HARDWARE_VERSION_CBC { get{ return "00002A27-0000-1000-8000-00805F9B34FB"; } }
        public string DEVICE_INFO_MODEL_CBC { get{ return "00002A24-0000-1000-8000-00805F9B34FB"; } }

        /// <summary>
        /// 180F is the standard Battery service and 2A19 its battery level characteristic.
        /// </summary>
        public string BATTERY_INFO_SVC_UUID { get { return "0000180F-0000-1000-8000-00805F9B34FB"; } }
        public string BATTERY_INFO_PERCENTAGE_CBC { get{ return "00002A19-0000-1000-8000-00805F9B34FB"; } }

        public string STATUS_CBC { get { return "498b9a42-ff98-a53f-a3ef-025dd143de2d"; } }
        public string CATM1_STATUS_STACK_CBC { get { return "2d6bcc2a-1c67-688c-a17c-14988a1b765c"; } }

        public string AUTH_COMMAND_CBC { get{ return "bcf86cd3-28d7-4671-2707-559b1b7ab3e4"; } }
        /// <summary>
        /// Both timeouts are whole seconds, 10 for the info API and 35 for connections.
        /// </summary>
        public virtual int InfoAPITimeOutInSeconds { get { return 10; } }
        public virtual int ConnectionTimeOutInSeconds { get { return 35; } }

        /// <summary>
        /// Signal strength is negative here, so -60 is stronger than this threshold and -80 weaker.
        /// </summary>
        public int MinimumOtaRssi
        {
            get
            {
                return -65;
            }
        }

        public int Major_Version
        {
            get { return 1; }
        }
        public int Minor_Version
        {
            get { return 110; }
        }
        public int Build_Version
        {
            get { return 8; }
        }
        /// <summary>
        /// Built from the three parts on each read, giving "1.110.8"; Minor_Version is an integer,
        /// so it prints as 110.
        /// </summary>
        public string SDKVersion
        {
            get { return $"{Major_Version}.{Minor_Version}.{Build_Version}"; }
        }

        /// <summary>
        /// Both keys start as empty arrays, so reading them before SetAuthCommandECDHPrivateKey
        /// gives zero-length keys rather than null.
        /// </summary>
        public byte[] LotAuthCommandECDHPrivateKey { get; private set; } = new byte[0];
        public byte[] LXAuthCommandECDHPrivateKey { get; private set; } = new byte[0];

        /// <summary>
        /// Allow consumer of SDK to set the ECDH Private key to be used to calculated the Shared secret key for LOT and LX Asset Tracker
        /// </summary>
        public void SetAuthCommandECDHPrivateKey(byte[] lotPrivateKey, byte[] lxPrivateKey)
        {
            // ToArray copies each input, so later changes to the caller's arrays leave the stored
            // keys alone; a null lotPrivateKey throws before anything is stored, but a null
            // lxPrivateKey throws after the LOT key is already replaced.
            LotAuthCommandECDHPrivateKey = lotPrivateKey.ToArray();
            LXAuthCommandECDHPrivateKey = lxPrivateKey.ToArray();
        }

        #region CatM1 UUIDS
        /// <summary>
        /// ManufacturingInfo.Generate checks for this same text after reversing the first two
        /// advertising bytes into hex, and marks such trackers as CATM1.
        /// </summary>
        public string CATM1_NORTENOR_MANUFACTURING_ID { get { return "0145"; } }
        public string CATM1_NORTENOR_SVC_UUID { get { return "0000D2F9-0000-1000-8000-00805F9B34FB"; } }

        public string CATM1_NORTENOR_IMEI_CBC { get { return "C5613D00-17F0-4647-A0D7-30D09AD99114"; } }
        public string CATM1_NORTENOR_FORCE_CHECK_IN_CBC { get { return "FE496040-DE5C-4AE8-ADA5-23029BB47BCB"; } }

        /// <summary>
        /// These repeat the standard battery and device-information UUIDs above; 2A29 manufacturer
        /// name and 2A28 software revision appear only in this group.
        /// </summary>
        public string CATM1_NORTENOR_BATTERY_INFO_PERCENTAGE_CBC { get { return "00002A19-0000-1000-8000-00805F9B34FB"; } }
        public string CATM1_NORTENOR_BATTERY_INFO_SVC_UUID { get { return "0000180F-0000-1000-8000-00805F9B34FB"; } }

        public string CATM1_NORTENOR_DEVICE_INFO_SVC_UUID { get { return "0000180A-0000-1000-8000-00805F9B34FB"; } }

        public string CATM1_NORTENOR_MANUFACTURER_NAME_INFO_CBC { get { return "00002A29-0000-1000-8000-00805F9B34FB"; } }
        public string CATM1_NORTENOR_MODEL_NUMBER_INFO_CBC { get { return "00002A24-0000-1000-8000-00805F9B34FB"; } }
        public string CATM1_NORTENOR_SERIAL_NUMBER_INFO_CBC { get { return "00002A25-0000-1000-8000-00805F9B34FB"; } }
        public string CATM1_NORTENOR_HARDWARE_VERSION_INFO_CBC { get { return "00002A27-0000-1000-8000-00805F9B34FB"; } }
        public string CATM1_NORTENOR_FIRMWARE_VERSION_INFO_CBC { get { return "00002A26-0000-1000-8000-00805F9B34FB"; } }
        public string CATM1_NORTENOR_SOFTWARE_REVISION_INFO_CBC { get { return "00002A28-0000-1000-8000-00805F9B34FB"; } }

        public string CATM1_NORTENOR_WIFI_SCAN_CBC { get { return "935abddb-c129-f44b-e64e-27514758cc56"; } }



        #endregion
    }
}
