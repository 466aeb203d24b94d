/*
 * Drives a hybrid Bluetooth and WiFi tracker over several characteristics, and runs each request
 * as an I/O sequence through IOScheduler.RunIoSequence so that its writes, reads and notification
 * waits stay together. Replies that arrive as notifications reach
 * NativeImplement_DidReadValueFromTracker, which offers each one to three handlers. Two of those
 * handlers complete the TaskCompletionSource fields that WiFiScan and GetSafeZones publish before
 * writing their command, and the third raises HybridTackerStateChanged. Most settings go through
 * SafeConfigCBCAPITemplate, which sends a command byte with optional parameters and accepts only a
 * reply that echoes that byte with a success status. Mode, arming and configuration changes are
 * short chains of one-byte actions, and the token upload is split into start, data and CRC frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Guid = System.Guid;

using DalroTec;
using Jallarel.IOScheduling;

namespace Jallarel
{
    // Custom Barris behaviour
    public class HybridTrackerCBCs : BluetoothTrackerCBCs, ILXHybridTrackerInfoService
    {

        /// <summary>
        /// String commands for the WiFi scan characteristic. They pass through the ToByteArray
        /// extension before writing, while the byte opcodes below are placed directly into request
        /// arrays.
        /// </summary>
        private const string WIFI_SCAN_COMMAND = "00";
        private const string SAFE_SCAN_COMMAND = "01";
        private const string HOME_SCAN_COMMAND = "02";


        // Home config
        // Get SSID (get this command without SSID and PSK, value is in response)
        // Set SSID ([0 1 SSID(max 32byte)])
        // Set Password ( [2 1 password(max63btye)])
        // Validate Home WiFi (single send of 3)
        // Set token ([4 len(two byte) token])
        // Daily checkin (single command of 5)
        private const byte HOME_GET_COMMAND = 0x00;
        /// <summary>
        /// These opcodes go in the first byte of a safe config request, and
        /// SafeConfigCBCAPITemplate expects the same byte echoed in the first byte of the reply.
        /// </summary>
        private const byte HOME_SET_SSID_COMMAND = 0x01;
        private const byte HOME_SET_PSK_COMMAND = 0x02;
        private const byte HOME_VALIDATE_COMMAND = 0x03;
        private const byte HOME_SET_TOKEN = 0x04;
        private const byte HOME_DAILY_CHECKIN = 0x05;
        private const byte HOME_GET_TOKEN = 0x07;

        // Cloud endpoint config
        private const byte CLOUD_ENDPOINT_GET_HOST = 0x60;
        /// <summary>
        /// Each set opcode is its get opcode plus one. The getters decode UTF-8 text from reply
        /// byte 2 onward, and the setters send the value as the dash-separated hex text that
        /// BitConverter.ToString makes from its UTF-8 bytes.
        /// </summary>
        private const byte CLOUD_ENDPOINT_SET_HOST = 0x61;
        private const byte CLOUD_ENDPOINT_GET_DAILY_PATH = 0x62;
        private const byte CLOUD_ENDPOINT_SET_DAILY_PATH = 0x63;
        private const byte CLOUD_ENDPOINT_GET_OTA_CHECK_PATH = 0x64;
        private const byte CLOUD_ENDPOINT_SET_OTA_CHECK_PATH = 0x65;
        private const byte CLOUD_ENDPOINT_GET_BULK_UPLOAD_CHECK_PATH = 0x66;
        private const byte CLOUD_ENDPOINT_SET_BULK_UPLOAD_CHECK_PATH = 0x67;
        private const byte CLOUD_ENDPOINT_GET_TOKEN_REFRESH_PATH = 0x68;
        private const byte CLOUD_ENDPOINT_SET_TOKEN_REFRESH_PATH = 0x69;

        // Zone config
        // Zone get ([0x10] [0x00 or 1 or 2] page 0 return up to 10)
        // Zone Clear ([0x11])
        // Zone Add ([0x12  zone mac])
        // Zone remove ([0x13 zone mac])
        private const byte ZONE_GET_COMMAND = 0x10;
        /// <summary>
        /// Only ZONE_GET_COMMAND is answered through a series of notifications collected by
        /// GetSafeZoneNotify. Clear, add and remove go through SafeConfigCBCAPITemplate and succeed
        /// only when the reply echoes the opcode with a success status.
        /// </summary>
        private const byte ZONE_CLEAR_COMMAND = 0x11;
        private const byte ZONE_ADD_COMMAND = 0x12;
        private const byte ZONE_REMOVE_COMMAND = 0x13;


        // Pausing config
        // opcodes to control the pause duration that the tracker stops BLE and WiFi activity for,
        // e.g. during a high demand activity such as Over-the-air update
        private const byte PAUSE_GET_DURATION = 0x30;
        /// <summary>
        /// The set request carries the four bytes of an int from BitConverter.GetBytes, and the get
        /// reply is read back as four bytes starting at offset 2, after the echo and status bytes.
        /// </summary>
        private const byte PAUSE_SET_DURATION = 0x31;

        
        // Passive Scan config
        // opcodes to control the how often (in seconds) to periodically listen for all nearby WiFi signals for security assessment (wardriving) 
        // regardless of active known safe/home SSID&WEPwds
        // (zero is disabled)
        private const byte PASSIVE_SCAN_GET_DURATION = 0x32;
        private const byte PASSIVE_SCAN_SET_DURATION = 0x33;

        // Error flags config
        private const byte ERROR_FLAGS_GET = 0x40;
        private const byte ERROR_FLAGS_CLEAR = 0x41;
        
        // Safe Config CBC api Status code
        private const byte API_STATUS_SUCCESS = 0x00;
        /// <summary>
        /// Status codes appear in the second byte of a safe config reply. SafeConfigCBCAPITemplate
        /// compares that byte with API_STATUS_SUCCESS, and GetJWTToked compares it with
        /// API_STATUS_TOKEN_NOT_SET.
        /// </summary>
        private const byte API_STATUS_FAILURE = 0x01;
        private const byte API_STATUS_TIME_OUT = 0x02;
        private const byte API_STATUS_INVALID_LENGTH = 0x03;
        private const byte API_STATUS_TOKEN_NOT_SET = 0x04;
        private const byte API_STATUS_LIST_COMPLETE = 0xFF;

        // Get Barris Parameters
        private const byte BARRIS_GET_ESP_VERSION = 0x01;
        /// <summary>
        /// These opcodes are written on the get-param characteristic. Their replies carry no echo
        /// or status bytes and are decoded from byte 0, unlike safe config replies.
        /// </summary>
        private const byte BARRIS_GET_ESP_MAC = 0x02;
        private const byte BARRIS_GET_RAIL_VOLTAGE = 0x04;
        private const byte BARRIS_GET_CHARGE_STATE = 0x05;
        private const byte BARRIS_GET_ACCELEROMETER_TEST = 0x06;
        private const byte BARRIS_GET_BATTER_VOLTAGE = 0x07;

        /// <summary>
        /// AddSafeDevice sends this opcode on the safe config characteristic, not on the get-param
        /// characteristic used by the parameter opcodes above.
        /// </summary>
        private const byte BARRIS_ADD_SAFE_DEVICE = 0x22;

        // WiFi Comms program
        private const byte WIFI_PROGRAM_RESET = 0x00;
        /// <summary>
        /// WiFiProgramStart and WiFiProgramReset write these as single bytes on the WiFi program
        /// characteristic.
        /// </summary>
        private const byte WIFI_PROGRAM_START = 0x01;

        // Multi MultiPartBlock Characteristic Byte Constants
        // Each send should be in multiples of 16 bytes. (DataOffset is 2bytes)
        private const byte MULTI_PART_BLOCK_CHUNCK_SIZE = 16;
        /// <summary>
        /// SetHomeWiFiToken sizes each data frame as the largest multiple of 16 that fits
        /// MaxCharacteristicWriteLength, minus this overhead, and then adds a three-byte frame
        /// header.
        /// </summary>
        private const byte MULTI_PART_BLOCK_OVERHEAD_SIZE = 11;


        // Command
        byte[] MULTI_PART_SAFE_COMMAND = new byte[] { 0xff, 0xff };
        // 0F means OTA update
        string WIFI_BACKUP_OTA_COMMAND = "0F00";

        /// <summary>
        /// Pending start report of a WiFi scan. WiFiScan sets it before writing the scan command,
        /// and WiFiScanNotify completes it when the tracker reports success.
        /// </summary>
        TaskCompletionSource<bool> _wifiScanCompletedNotification = null;

        /// <summary>
        /// Gate for HybridTackerStateChanged. It changes only when the native notification call in
        /// EnableHybridTackerStateNotify succeeds.
        /// </summary>
        bool _hybridTackerStateNotify = false;

        public HybridTrackerCBCs(ILXTrackerBasicService service) : base(service) { }

        /// <summary>
        /// Pending result of GetSafeZones. GetSafeZoneNotify completes it with the list below when
        /// the two-byte end-of-list reply arrives.
        /// </summary>
        TaskCompletionSource<IList<string>> _getSafeZoneResult = null;

        /// <summary>
        /// Zone entries are appended here as their notifications arrive. GetSafeZones replaces this
        /// list for each request, so a second request made while one is pending takes over both
        /// fields.
        /// </summary>
        IList<string> _getSafeZoneList = null;

        protected override void NativeImplement_DidReadValueFromTracker(string uuid, byte[] data)
        {
            // The base class handles each value first. Each handler then checks the characteristic
            // UUID itself, so all three see every value and ignore the ones that are not for them.
            base.NativeImplement_DidReadValueFromTracker(uuid, data);
            WiFiScanNotify(uuid, data);
            SetHybridTackerStateNotify(uuid, data);
            GetSafeZoneNotify(uuid, data);
        }

        private void WiFiScanNotify(string uuid, byte[] byteArr)
        {

            // Both UUID strings are parsed as Guids, so the match does not depend on letter case
            // or on whether braces are present.
            if (Guid.Parse(uuid).Equals(Guid.Parse(_nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_SCAN_CBC)))
            {

                // A source that has already completed is dropped here rather than completed again,
                // because a second SetResult would throw. The notification that finds it has no
                // other effect.
                if (_wifiScanCompletedNotification != null && _wifiScanCompletedNotification.Task.Status == TaskStatus.RanToCompletion)
                {
                    _wifiScanCompletedNotification = null;
                    return;
                }

                if (byteArr != null && _wifiScanCompletedNotification != null)
                {
                    // Only a single 0x00 byte completes the wait. Any other value on this
                    // characteristic while a scan is pending leaves WiFiScan waiting until its
                    // timeout.
                    if (byteArr.Length == 1 && byteArr[0] == 0x00)
                    {
                        // Success
                        // Bytes cout = 1
                        // 0x00 Scan Success
                        _wifiScanCompletedNotification.SetResult(true);
                        return;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Returns null if notifications cannot be enabled, the start write fails or a result read
        /// gets no answer (e.g. the link dropped). Throws
        /// TimeoutException if the tracker never reports that the scan started within
        /// ConnectionTimeOutInSeconds.
        /// </summary>
        public async Task<IList<WiFiGateway>> WiFiScan(ILXTracker tracker)
        {

            // Notifications have to be enabled before the command is written, so that the success
            // report can reach WiFiScanNotify.
            bool res = _nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, _nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_SCAN_CBC, true);
            if (!res)
            {
                return null;
            }

            // The source is published before the write so that a report arriving while the write
            // is still in progress finds it. The method awaits this local copy, which stays valid
            // after the field is cleared.
            TaskCompletionSource<bool> wifiScanCompletionSource = new TaskCompletionSource<bool>();
            _wifiScanCompletedNotification = wifiScanCompletionSource;


            var wifiScanResults = new List<WiFiGateway>();

            return await IOScheduler.RunIoSequence(
                async (io) =>
                {
                    // If the write fails, the pending source is withdrawn so that a late report
                    // has nothing to complete.
                    res = await io.WriteAPITemplate(
                        tracker,
                        _nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_SCAN_CBC,
                        WIFI_SCAN_COMMAND.ToByteArray(),
                        1,
                        _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                        true);
                    if (!res)
                    {
                        _wifiScanCompletedNotification = null;
                        return null;
                    }

                    // Timeout mechanism with proper exception handling
                    int timeoutSeconds = _nativeImplement.ConstantsConfig.ConnectionTimeOutInSeconds;
                    // The wait for the start report uses ConnectionTimeOutInSeconds, while the
                    // writes and reads in this sequence use InfoAPITimeOutInSeconds.
                    Task timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeoutSeconds));
                    Task completedTask = await Task.WhenAny(wifiScanCompletionSource.Task, timeoutTask);
                    
                    // Check if timeout occurred
                    if (completedTask == timeoutTask)
                    {
                        throw new TimeoutException($"WiFi scan did not complete within the {timeoutSeconds} second timeout period");
                    }
                    
                    // Reading Result does not block here, because WhenAny returned the scan task
                    // only after it finished.
                    res = wifiScanCompletionSource.Task.Result;
                    _wifiScanCompletedNotification = null;
                    
                    if (!res)
                    {
                        return null;
                    }

                    // Results are read one gateway per read until the tracker sends the single
                    // byte 0xFF. A null read (no answer, or the link dropped) ends the scan with
                    // null.
                    while (true)
                    {
                        byte[] notiBytes = await io.ReadBytesAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_SCAN_CBC, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                        if (notiBytes != null)
                        {
                            if (notiBytes.Length == 1 && notiBytes[0] == 0xFF)
                            {
                                break;
                            }
                            // Entries that WiFiGateway.InitWithBytes cannot build come back as
                            // null. They are skipped, and reading continues with the next one.
                            var item = WiFiGateway.InitWithBytes(notiBytes);
                            if (item != null)
                            {
                                wifiScanResults.Add(item);
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }

                    return wifiScanResults;
                }
            );
        }

        public async Task<SafeScanResult> SafeScan(ILXTracker tracker)
        {


            return await IOScheduler.RunIoSequence(
                async (io) =>
                {
                    var notiBytes = await io.WriteWithNotifyAPITemplate(
                    tracker,
                    _nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_SCAN_CBC,
                    SAFE_SCAN_COMMAND.ToByteArray(),
                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                    true,
                    null);

                    // The safe scan command waits for one notification on the WiFi scan
                    // characteristic. Only a one-byte reply is cast directly to SafeScanResult; no
                    // reply or any other length gives None.
                    if (notiBytes != null && notiBytes.Length == 1)
                    {
                        return (SafeScanResult)notiBytes[0];
                    }

                    return SafeScanResult.None;
                });

        }

        public async Task<SafeScanResult> HomeScan(ILXTracker tracker)
        {


            return await IOScheduler.RunIoSequence(
                async (io) =>
                {
                    var notiBytes = await io.WriteWithNotifyAPITemplate(
                    tracker,
                    _nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_SCAN_CBC,
                    HOME_SCAN_COMMAND.ToByteArray(),
                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                    true);

                    // Decoded the same way as SafeScan: a single reply byte becomes the
                    // SafeScanResult, and anything else becomes None.
                    if (notiBytes != null && notiBytes.Length == 1)
                    {
                        return (SafeScanResult)notiBytes[0];
                    }

                    return SafeScanResult.None;
                });

        }

        public Task<bool> SetTrackerAction(ILXTracker tracker, HybridTrackerAction action)
        {


            // An action is the enum value as one byte, written to the action state characteristic.
            // The returned task carries the result of that single write.
            var param = new byte[] { (byte)action };

            return IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteAPITemplate(
                    tracker,
                    _nativeImplement.ConstantsConfig.ELTERA_LOT_ACTION_STATE_CBC,
                    param,
                    1,
                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                    true);

                });
        }

        public async Task<HybridTrackerState> GetTrackerState(ILXTracker tracker)
        {
            

            byte[] data = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.ReadBytesAPITemplate(
                    tracker,
                    _nativeImplement.ConstantsConfig.ELTERA_LOT_ACTION_STATE_CBC,
                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                });

           
      
            // The state comes from one read of the action state characteristic. A read that gets
            // no answer hands null to InitFromByteArray.
            return HybridTrackerState.InitFromByteArray(data);
        }



        public event Action<HybridTrackerState> HybridTackerStateChanged;

        public bool EnableHybridTackerStateNotify(ILXTracker tracker, bool enable)
        {
            // The flag changes only when the native call succeeds. After a failed disable, state
            // events therefore keep being raised.
            if (!_nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, _nativeImplement.ConstantsConfig.ELTERA_LOT_ACTION_STATE_CBC, enable))
            {
                return false;
            }
            _hybridTackerStateNotify = enable;
            return true;
        }

        private void SetHybridTackerStateNotify(string uuid, byte[] byteArr)
        {

            if (HybridTackerStateChanged != null && _hybridTackerStateNotify)
            {
                // Only single-byte values on the action state characteristic become a state event,
                // and only while there are subscribers and the gate is on.
                if (Guid.Parse(uuid).Equals(Guid.Parse(_nativeImplement.ConstantsConfig.ELTERA_LOT_ACTION_STATE_CBC))
                    && byteArr != null && byteArr.Length == 1)
                {
                    HybridTackerStateChanged(HybridTrackerState.InitFromByteArray(byteArr));
                }
            }
        }




        // Mode switch
        public async Task<TrackerMode> GetMode(ILXTracker tracker)
        {
            var state = await GetTrackerState(tracker);
            // A tracker reporting Error mode makes GetMode throw here instead of returning a
            // mapped mode.
            if (state.Mode == HybridTrackerMode.Error)
            {
                throw new Exception("Get mode failed");
            }
            switch (state.Mode)
            {
                // Tracker modes map onto the shared TrackerMode as follows: LimitedZone to AlwaysHome,
                // Roaming to Roaming, and Configuration, Error or Factory to NotConfigured.
                case HybridTrackerMode.LimitedZone:
                    return TrackerMode.AlwaysHome;
                case HybridTrackerMode.Roaming:
                    return TrackerMode.Roaming;
                case HybridTrackerMode.Configuration:
                    return TrackerMode.NotConfigured;
                // Any mode that is not listed raises ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
                case HybridTrackerMode.Error:
                case HybridTrackerMode.Factory:
                    return TrackerMode.NotConfigured;
            }
                
        }

        /// <summary>
        /// The tracker is always sent Reconfigure first, and the target action only after that.
        /// NotConfigured stops after Reconfigure. AlwaysHome then sends LimitedZone, and Roaming then
        /// sends Roaming. If Reconfigure fails, nothing else is sent.
        /// </summary>
        public async Task<bool> SetMode(ILXTracker tracker, TrackerMode mode)
        {
            bool res = await SetTrackerAction(
                            tracker,
                            HybridTrackerAction.Reconfigure);
            if (!res)
            {
                return false;
            }

            if (mode == TrackerMode.AlwaysHome)
            {
                return await SetTrackerAction(
                            tracker,
                            HybridTrackerAction.LimitedZone);
            }
            else if (mode == TrackerMode.Roaming)
            {
                return await SetTrackerAction(
                            tracker,
                            HybridTrackerAction.Roaming);
            }
            // Any mode other than AlwaysHome and Roaming returns true after the Reconfigure step
            // alone.
            return true;

            
        }


        public async Task<bool> GetArmed(ILXTracker tracker)
        {
            var state = await GetTrackerState(tracker);
            // Armed is judged from the State field alone; mode and sub-state are not checked.
            return state.State == HybridTrackerStates.Armed;
        }

        /// <summary>
        /// Arming takes two steps: Roaming, then Configured. If Roaming fails, Configured is not
        /// sent. Disarming is a single Reconfigure.
        /// </summary>
        public async Task<bool> SetArmed(ILXTracker tracker, bool armed)
        {
            if (!armed)
            {
                return await SetTrackerAction(
                            tracker,
                            HybridTrackerAction.Reconfigure);
            }

            bool res = await SetTrackerAction(
                            tracker,
                            HybridTrackerAction.Roaming);
            if (!res)
            {
                return false;
            }
            return await SetTrackerAction(
                                    tracker,
                                    HybridTrackerAction.Configured);

        }

        public async Task<bool> GetConfigured(ILXTracker tracker)
        {
            var state = await GetTrackerState(tracker);
            // Any sub-state other than None counts as configured.
            return state.SubState != HybridTrackerSubState.None;
        }


        public async Task<bool> SetConfigured(ILXTracker tracker, bool configured)
        {
            if (!configured)
            {
                // Unconfiguring sends the same Reconfigure action that SetArmed uses to disarm and
                // that SetMode always sends first.
                return await SetTrackerAction(
                            tracker,
                            HybridTrackerAction.Reconfigure);
            }

            return await SetTrackerAction(
                                    tracker,
                                    HybridTrackerAction.Configured);

        }

        public Task<bool> Pause(ILXTracker tracker)
        {
            // Pausing is a single Pause action. Its length is the duration set through
            // PAUSE_SET_DURATION.
            return SetTrackerAction(
                            tracker,
                            HybridTrackerAction.Pause);
        }

        public Task<bool> Unpause(ILXTracker tracker)
        {
            // Unpausing sends the TimeOut action; no other action is used to end a pause here.
            return SetTrackerAction(
                                    tracker,
                                    HybridTrackerAction.TimeOut);

        }


        protected async Task<T> SafeConfigCBCAPITemplate<T>(
          ILXTracker tracker,
          byte command,
          string parameters,
          Func<byte[], T> handleResult)
        {

            // The request is the command byte followed by the bytes that ToByteArray gives for
            // parameters, so a null or empty string sends the command byte alone. For example,
            // ZONE_CLEAR_COMMAND with null becomes the one-byte request {0x11}.
            byte[] commandBytes = null;
            if (String.IsNullOrEmpty(parameters))
            {
                commandBytes = new byte[] { command };
            }
            else
            {
                var buffer = parameters.ToByteArray();
                commandBytes = new byte[buffer.Length + 1];
                commandBytes[0] = command;
                Array.Copy(buffer, 0, commandBytes, 1, buffer.Length);                
            }


            // The write waits for a notification reply on the safe config characteristic. Every
            // failed or rejected exchange returns default(T) rather than throwing, which is false,
            // null or zero for the callers in this class.
            var res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                     tracker,
                                     _nativeImplement.ConstantsConfig.ELTERA_LOT_SAFE_CONFIG_CBC,
                                     commandBytes,
                                     _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                });

            // No reply in time, or one too short for command and status, gives default(T) too.
            if (res == null || res.Length < 2)
            {
                return default(T);
            }

            // The token read skips the status check so that its handler can see non-success
            // statuses such as API_STATUS_TOKEN_NOT_SET. It still requires the echoed command.
            if (command == HOME_GET_TOKEN && res[0] == command)
            {
                return handleResult(res);
            }

            // All other commands need byte 0 to echo the command and byte 1 to hold
            // API_STATUS_SUCCESS before handleResult runs. Otherwise the caller gets default(T).
            if (res[0] != command || res[1] != API_STATUS_SUCCESS)
            {
                return default(T);
            }
            return handleResult(res);
        }

        public Task<string> GetHomeWiFiSSID(ILXTracker tracker)
        {

            return SafeConfigCBCAPITemplate<string>(
                tracker,
                HOME_GET_COMMAND,
                null,
                (res) =>
                {
                    // The text starts after the echo and status bytes. A reply of exactly two
                    // bytes gives an empty string, not null.
                    return System.Text.Encoding.UTF8.GetString(res, 2, res.Length - 2);
                });
        }

        bool CheckBoolResultFromSafeConfig(byte[] res)
        {
            // Reads only the status byte. Callers have to pass a reply of at least two bytes,
            // which the template and ValidateHomeWiFi check before calling it.
            return res[1] == API_STATUS_SUCCESS;
        }


        public async Task<bool> SetHomeWiFi(ILXTracker tracker, string SSID, string password)
        {
            // Set SSID ([0 1 SSID(max 32byte)])
            // Set Password ( [2 1 password(max63btye)])



            var res = await SafeConfigCBCAPITemplate(
                tracker,
                HOME_SET_SSID_COMMAND,
                BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(SSID)),
                CheckBoolResultFromSafeConfig);

            // The password is sent only if the SSID was accepted. If the SSID step fails, the
            // method returns false without sending the password.
            if (!res)
            {
                return false;
            }


            res = await SafeConfigCBCAPITemplate(
                tracker,
                HOME_SET_PSK_COMMAND,
                BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(password)),
                CheckBoolResultFromSafeConfig);


            return res;
        }

        public async Task<bool> ValidateHomeWiFi(ILXTracker tracker)
        {
            // Validate Home WiFi (single send of 3)

            byte command = HOME_VALIDATE_COMMAND;
            Func<byte[], bool> handleResult = CheckBoolResultFromSafeConfig;

            byte[] commandBytes = new byte[] { command };


            // This is the same exchange as SafeConfigCBCAPITemplate, but with a fixed 70-second
            // wait instead of InfoAPITimeOutInSeconds.
            var res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                     tracker,
                                     _nativeImplement.ConstantsConfig.ELTERA_LOT_SAFE_CONFIG_CBC,
                                     commandBytes,
                        /*validate HomeWiFi has to be X seconds*/ 70);
                });

            // The validation succeeds only when the reply echoes HOME_VALIDATE_COMMAND with a
            // success status. No reply, a short reply or any other status gives false.
            if (res == null || res.Length < 2 || res[0] != command || res[1] != API_STATUS_SUCCESS)
            {
                return false;
            }
            return handleResult(res);


        }

        private void GetSafeZoneNotify(string uuid, byte[] byteArr)
        {

            if (Guid.Parse(uuid).Equals(Guid.Parse(_nativeImplement.ConstantsConfig.ELTERA_LOT_SAFE_CONFIG_CBC)))
            {

                if (_getSafeZoneResult != null && _getSafeZoneResult.Task.Status == TaskStatus.RanToCompletion)
                {
                    _getSafeZoneResult = null;
                    return;
                }

                // Only values whose first byte is ZONE_GET_COMMAND, arriving while a request is
                // pending, count toward the zone list.
                if (byteArr != null && _getSafeZoneResult != null && byteArr[0] == ZONE_GET_COMMAND)
                {
                    // A two-byte reply (command and status) ends the list and hands the gathered
                    // entries to the waiting GetSafeZones.
                    if (byteArr.Length == 2)
                    {
                        _getSafeZoneResult.SetResult(_getSafeZoneList);
                        return;
                    }
                    else
                    {
                        // Any longer reply is one zone: the six bytes from offset 2, after command
                        // and status, rendered with DisplayByteArray.
                        byte[] valueBytes = new byte[6];
                        Array.Copy(byteArr, 2, valueBytes, 0, 6);
                        _getSafeZoneList.Add(valueBytes.DisplayByteArray());
                    }
                }
            }
            return;
        }

        public async Task<IList<string>> GetSafeZones(ILXTracker tracker)
        {
            // Zone get ([0x10] [0x00 or 1 or 2] page 0 return up to 10)
            bool res = _nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, _nativeImplement.ConstantsConfig.ELTERA_LOT_SAFE_CONFIG_CBC, true);
            if (!res)
            {
                return null;
            }

            // Both fields are replaced before the write, so that entries arriving as soon as the
            // command lands go into this request's list.
            _getSafeZoneResult = new TaskCompletionSource<IList<string>>();
            _getSafeZoneList = new List<string>();

            res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    
                    return io.WriteAPITemplate(
                                     tracker,
                                     _nativeImplement.ConstantsConfig.ELTERA_LOT_SAFE_CONFIG_CBC,
                                     new byte[] { ZONE_GET_COMMAND },
                                     1,
                        _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                });


            if (!res)
            {
                // After a failed write, both fields are cleared so that GetSafeZoneNotify ignores
                // any late replies.
                _getSafeZoneResult = null;
                _getSafeZoneList = null;
                return null;
            }

            // Resolves only when GetSafeZoneNotify sees the two-byte end reply. If that does not
            // come within InfoAPITimeOutInSeconds (-1: no limit), the result is null.
            var zoneTask = _getSafeZoneResult.Task;
            int timeoutSeconds = _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds;
            if (timeoutSeconds != -1 && await Task.WhenAny(zoneTask, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))) != zoneTask)
            {
                _getSafeZoneResult = null;
                _getSafeZoneList = null;
                return null;
            }
            return await zoneTask;
        }



        public Task<bool> AddSafeZone(ILXTracker tracker, string BSSID)
        {
            // The only format checks are a dash somewhere and a total length of 17, as in
            // "00-11-22-33-44-55". The text is then passed unchanged as the parameter string.
            if (!BSSID.Contains("-"))
            {
                throw new Exception("BSSID must be format like 00-11-22-33-44-55");
            }

            if (BSSID.Length != 17)
            {
                throw new Exception("BSSID must be format like 00-11-22-33-44-55");
            }

            return SafeConfigCBCAPITemplate(
                tracker,
                ZONE_ADD_COMMAND,
                BSSID,
                CheckBoolResultFromSafeConfig);
        }

        public Task<bool> RemoveSafeZone(ILXTracker tracker, string BSSID)
        {
            // Uses the same checks and parameter form as AddSafeZone, with the remove opcode.
            if (!BSSID.Contains("-"))
            {
                throw new Exception("BSSID must be format like 00-11-22-33-44-55");
            }

            if (BSSID.Length != 17)
            {
                throw new Exception("BSSID must be format like 00-11-22-33-44-55");
            }

            return SafeConfigCBCAPITemplate(
                tracker,
                ZONE_REMOVE_COMMAND,
                BSSID,
                CheckBoolResultFromSafeConfig);
        }

        public Task<bool> ClearSafeZone(ILXTracker tracker)
        {
            // Clearing sends the opcode with no parameter bytes and needs a success status in the
            // reply.
            return SafeConfigCBCAPITemplate(
                tracker,
                ZONE_CLEAR_COMMAND,
                null,
                CheckBoolResultFromSafeConfig);
        }



        public async Task<bool> SetHomeWiFiToken(ILXTracker tracker, string token)
        {
            // Set token ([4 len token]), (will take multiple write from iOS)
            // If there is CRC checking FMD will return error response

            string tokenStr = BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(token));
            // The token is first written as dash-separated hex of its UTF-8 bytes by
            // BitConverter.ToString and then converted with ToByteArray. The resulting length is
            // what goes into the header.
            byte[] tokenBytes = tokenStr.ToByteArray();          


            // The buffer is HOME_SET_TOKEN, then the token byte count as two little-endian bytes,
            // then the token bytes. A 300-byte token gives a 303-byte buffer whose bytes 1 and 2
            // are 0x2C and 0x01.
            byte[] buffer = new byte[tokenBytes.Length + 3];
            buffer[0] = HOME_SET_TOKEN;
            buffer[1] = (byte)(tokenBytes.Length & 0x00FF);//low byte
            buffer[2] = (byte)(tokenBytes.Length >> 8);//high byte
            Array.Copy(tokenBytes, 0, buffer, 3, tokenBytes.Length);

            // The start frame is a single zero byte. Its result gates the data frames that follow.
            byte[] payloadBytes = new byte[1];

            // Set start 
            var result = await AuthCommandFuncTemplate(
                                            tracker,
                                            MULTI_PART_SAFE_COMMAND,
                                            _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                                            payloadBytes);           

            // Each frame is followed by a 100 ms pause before the next one is sent.
            await Task.Delay(100);


            // Set n parts of data

            int maxBlocks = NativeImplement.MaxCharacteristicWriteLength / MULTI_PART_BLOCK_CHUNCK_SIZE;
            // Worked example: with a MaxCharacteristicWriteLength of 185, maxBlocks is 11, and
            // each data frame carries up to 176 - 11 = 165 buffer bytes plus its three-byte
            // header.
            Int32 multiPartBlockSize = (maxBlocks * MULTI_PART_BLOCK_CHUNCK_SIZE) - MULTI_PART_BLOCK_OVERHEAD_SIZE;
            int offset = 0;

            // The loop stops at the first failed frame, and no CRC frame follows a failure, so the
            // method then returns false.
            while (result && offset < buffer.Length)
            {
                int copysize;
                // The last chunk takes whatever is left. For a 303-byte buffer and 165-byte
                // chunks, the frames carry offsets 0 and 165 with 165 and 138 bytes.
                if (offset + multiPartBlockSize > buffer.Length)
                {
                    copysize = buffer.Length - offset;
                }
                else
                {
                    copysize = multiPartBlockSize;
                }

                payloadBytes = new byte[copysize + 3];

                // Data frame header: 0x01, then the chunk's offset in the buffer as two
                // little-endian bytes.
                payloadBytes[0] = 0x01;
                payloadBytes[1] = (byte)(offset & 0x00FF);//low byte
                payloadBytes[2] = (byte)(offset >> 8);//high byte


                Array.Copy(buffer, offset, payloadBytes, 3, copysize);
                offset += copysize;

                result = await AuthCommandFuncTemplate(
                                            tracker,
                                            MULTI_PART_SAFE_COMMAND,
                                            _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                                            payloadBytes);                

                await Task.Delay(100);
            }

            if (result)
            {
                // Set CRC

                UInt16 crc = buffer.Crc_Do_Block_u8();
                int length = buffer.Length;

                payloadBytes = new byte[5];
                payloadBytes[0] = 0x02;

                payloadBytes[1] = (byte)(crc & 0x00FF);//low byte
                payloadBytes[2] = (byte)(crc >> 8);//high byte

                payloadBytes[3] = (byte)(length & 0x00FF);//low byte
                payloadBytes[4] = (byte)(length >> 8);//high byte

                result = await AuthCommandFuncTemplate(
                                            tracker,
                                            MULTI_PART_SAFE_COMMAND,
                                            _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                                            payloadBytes);
                
                await Task.Delay(100);

            }


            return result;
        }

        public Task<bool> SetJWTToken(ILXTracker tracker, string token)
        {
            // Same upload as SetHomeWiFiToken: start frame, data frames and CRC frame on the
            // multi-part command.
            return SetHomeWiFiToken(tracker, token);
        }

        public Task<JWTTokenDetails> GetJWTToked(ILXTracker tracker)
        {
            return SafeConfigCBCAPITemplate(
                 tracker,
                 HOME_GET_TOKEN,
                 null,
                 (res) =>
                 {
                     JWTTokenDetails tokenDetails = new JWTTokenDetails();
                     // Replies longer than seven bytes carry the length in bytes 2 and 3 and the
                     // token from byte 4. Only four token bytes are kept, shown as dashed hex by
                     // BitConverter.ToString.
                     if (res.Length > 7)
                     {
                         tokenDetails.Length = (res.Skip(2).Take(2)).ToArray().GetIntValue(2);
                         byte[] tokenBytes = { res[4], res[5], res[6], res[7] };
                         // Just get first 4 bytes
                         tokenDetails.Token = BitConverter.ToString(tokenBytes);
                     }
                     else
                     {
                         tokenDetails.Length = 0;
                         // Shorter replies reach this point because the template skips the status
                         // check for this command. The status byte then decides between "Not Set"
                         // and "Error".
                         tokenDetails.Token = res[1] == API_STATUS_TOKEN_NOT_SET ? "Not Set" : "Error";
                     }
                     


                     return tokenDetails;
                 });
        }

        public Task<bool> RunDailyCheckin(ILXTracker tracker)
        {
            

            // The reply only has to echo the command with a success status; the handler ignores
            // any payload.
            return SafeConfigCBCAPITemplate(
                               tracker,
                               HOME_DAILY_CHECKIN,
                               null,
                               (res) =>
                               {
                                   return true;
                               });
        }

        // Pause Config
        public Task<int> GetPauseDurationInSeconds(ILXTracker tracker)
        {

            return SafeConfigCBCAPITemplate(
                tracker,
                PAUSE_GET_DURATION,
                null,
                (res) =>
                {
                    // The value is whatever GetIntValue makes of the bytes after command and
                    // status, read with a width of 4.
                    return (res.Skip(2)).ToArray().GetIntValue(4);
                });
        }
        public Task<bool> SetPauseDurationInSeconds(ILXTracker tracker, int duration)
        {
            // BitConverter.GetBytes gives the int's four bytes in machine byte order,
            // little-endian on common platforms. DisplayByteArray then renders them as the
            // parameter text.
            return SafeConfigCBCAPITemplate(
                tracker,
                PAUSE_SET_DURATION,
                BitConverter.GetBytes(duration).DisplayByteArray(),
                CheckBoolResultFromSafeConfig);
        }

        // Passive Scan Config  
        public Task<int> GetPassiveScanPeriodInSeconds(ILXTracker tracker)
        {
            return SafeConfigCBCAPITemplate(
                tracker,
                PASSIVE_SCAN_GET_DURATION,
                null,
                (res) =>
                {
                    // Decoded the same way as the pause duration: four bytes read from offset 2.
                    return (res.Skip(2)).ToArray().GetIntValue(4);
                });
        }

        public Task<bool> SetPassiveScanPeriodInSeconds(ILXTracker tracker, int duration)
        {
            // Encoded the same way as the pause duration setter.
            return SafeConfigCBCAPITemplate(
                tracker,
                PASSIVE_SCAN_SET_DURATION,
                BitConverter.GetBytes(duration).DisplayByteArray(),
                CheckBoolResultFromSafeConfig);
        }



        public async Task<IList<SafeDevice>> GetSafeDevices(ILXTracker tracker)
        {
            return new List<SafeDevice>();

        }

        public Task<bool> AddSafeDevice(ILXTracker tracker, SafeDevice device)
        {
            // Uses the same MAC format check as AddSafeZone, and the MAC text goes unchanged to
            // the safe config characteristic.
            if (!device.MAC.Contains("-"))
            {
                throw new Exception("Device MAC must be format like 00-11-22-33-44-55");
            }

            if (device.MAC.Length != 17)
            {
                throw new Exception("Device MAC must be format like 00-11-22-33-44-55");
            }

            return SafeConfigCBCAPITemplate(
                tracker,
                BARRIS_ADD_SAFE_DEVICE,
                device.MAC,
                CheckBoolResultFromSafeConfig);
        }

        public async Task<IList<WiFiLocation>> GetLocationHistory(ILXTracker tracker)
        {
            return new List<WiFiLocation>();
        }


        public override Task<TrackerErrorFlags> GetErrorFlags(ILXTracker tracker)
        {
            return SafeConfigCBCAPITemplate(
                tracker,
                ERROR_FLAGS_GET,
                null,
                (res) =>
                {
                    // Only the first payload byte, after command and status, is cast to
                    // TrackerErrorFlags.
                    return (TrackerErrorFlags)res[2];
                }
                );

        }

        public override Task<bool> ClearErrorFlags(ILXTracker tracker)
        {
            // The clear request carries the single parameter byte 0xFF, rendered with
            // DisplayByteArray like the other byte parameters.
            var set = new byte[] { 0xFF };
            return SafeConfigCBCAPITemplate(
                tracker,
                ERROR_FLAGS_CLEAR,
                set.DisplayByteArray(),
                CheckBoolResultFromSafeConfig);
        }

        public Task<bool> ClearLocationhistory(ILXTracker tracker)
        {
            return Task.FromResult(false);
        }

        public async Task<int> GetBatteryVoltage(ILXTracker tracker)
        {

            // Get-param replies are raw values, so unlike the safe config path no echo or status
            // byte is checked.
            byte[] res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_BARRIS_GET_PARAM_CBC,
                                    new byte[] { BARRIS_GET_BATTER_VOLTAGE },
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);

                });


            // The raw bytes are joined as hex digits and then parsed as a decimal number. {0x12,
            // 0x34} gives "1234", which becomes 1234. A byte holding a hex letter makes the parse
            // fail, and -1 is returned, as it is when no reply comes.
            if (res == null)
            {
                return -1;
            }
            var hexString = BitConverter.ToString(res).Replace("-", "");

            int voltage;
            // An empty reply gives an empty string, and a value above Int32.MaxValue fails too,
            // for example five bytes 99-99-99-99-99. Both fail the parse and give -1.
            if (Int32.TryParse(hexString, out voltage))
            {
                return voltage;
            }

            return -1;
        }
        public async Task<int> GetRailVoltage(ILXTracker tracker)
        {
            
            byte[] res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_BARRIS_GET_PARAM_CBC,
                                    new byte[] { BARRIS_GET_RAIL_VOLTAGE },
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);

                });


            // Parsed the same way as the battery voltage: {0x03, 0x30} gives 330. A hex letter in
            // any byte gives -1, and so does no reply.
            if (res == null)
            {
                return -1;
            }
            var hexString = BitConverter.ToString(res).Replace("-", "");

            int voltage;
            // A reply long enough to parse above Int32.MaxValue also falls through to -1.
            if (Int32.TryParse(hexString, out voltage))
            {
                return voltage;
            }

            return -1;
        }

        public async Task<ChargeState> GetChargeStatus(ILXTracker tracker)
        {


            byte[] res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_BARRIS_GET_PARAM_CBC,
                                    new byte[] { BARRIS_GET_CHARGE_STATE },
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                });


            // The first reply byte is cast directly to ChargeState. No reply throws TimeoutException.
            if (res == null || res.Length == 0)
            {
                throw new TimeoutException("The tracker did not answer the charge state read");
            }
            return (ChargeState)res[0];
        }

        public async Task<bool> AccelerometerSelfTest(ILXTracker tracker)
        {

            byte[] res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_BARRIS_GET_PARAM_CBC,
                                    new byte[] { BARRIS_GET_ACCELEROMETER_TEST },
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                });



            // 0x00 in the first reply byte means the self-test passed. No reply means it failed.
            return res != null && res.Length > 0 && res[0] == 0x00;

        }

        public async Task<string> GetESPVersion(ILXTracker tracker)
        {

            byte[] res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_BARRIS_GET_PARAM_CBC,
                                    new byte[] { BARRIS_GET_ESP_VERSION },
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                });



            // Two to four reply bytes are shown as decimal parts joined by dots, so {1, 4, 2}
            // gives "v1.4.2". Other lengths, or no reply, give the fixed text "Wrong ESP Version".
            if (res == null || res.Length < 2 || res.Length > 4)
            {
                return "Wrong ESP Version";
            }


            return "v" + string.Join(".", res);


        }


        public async Task<string> GetESPMacAddress(ILXTracker tracker)
        {

            byte[] res = await IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteWithNotifyAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_BARRIS_GET_PARAM_CBC,
                                    new byte[] { BARRIS_GET_ESP_MAC },
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                });


            if (res == null)
            {
                return null;
            }


            // No reply gives null. Otherwise the whole reply is rendered with DisplayByteArray,
            // without any length check.
            return res.DisplayByteArray();

        }

        public Task<bool> WiFiProgramStart(ILXTracker tracker)
        {

            return IOScheduler.RunIoSequence(
                (io) =>
                {
                    // Start and reset are one-byte writes on the WiFi program characteristic, and
                    // no reply content is decoded.
                    return io.WriteAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_PROGRAM_CBC,
                                    new byte[] { WIFI_PROGRAM_START },
                                    1,
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                                    true);
                });
        }
        public Task<bool> WiFiProgramReset(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence(
                (io) =>
                {
                    return io.WriteAPITemplate(
                                    tracker,
                                    _nativeImplement.ConstantsConfig.ELTERA_LOT_WIFI_PROGRAM_CBC,
                                    new byte[] { WIFI_PROGRAM_RESET },
                                    1,
                                    _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                                    true);
                });
        }

        public Task<bool> PerformESPOta(ILXTracker tracker)
        {

            // The ESP update is started as a tracker action on the action state characteristic,
            // not through the WiFi program characteristic.
            return SetTrackerAction(
                tracker,
                HybridTrackerAction.EspOTA);
        }


        public Task<bool> PerformBackupOTA(ILXTracker tracker)
        {
            // The backup update goes through AuthCommandFuncTemplate with the string command and
            // no payload bytes.
            return AuthCommandFuncTemplate(
                tracker,
                WIFI_BACKUP_OTA_COMMAND,
                _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                null);
        }

        // Cloud endpoint configuration methods

        /// <summary>
        /// Get the cloud endpoint hostname
        /// </summary>
        public Task<string> GetCloudEndpointHostname(ILXTracker tracker)
        {

            return SafeConfigCBCAPITemplate<string>(
                tracker,
                CLOUD_ENDPOINT_GET_HOST,
                null,
                (res) =>
                {
                    // Like the other text getters, this decodes UTF-8 from reply byte 2 onward,
                    // after the echo and status bytes.
                    return System.Text.Encoding.UTF8.GetString(res, 2, res.Length - 2);
                });
        }

        /// <summary>
        /// Set the cloud endpoint hostname
        /// </summary>
        public Task<bool> SetCloudEndpointHostname(ILXTracker tracker, string hostname)
        {
           
            // The hostname is sent as dash-separated hex of its UTF-8 bytes, as in SetHomeWiFi. A
            // null hostname throws from GetBytes before anything is sent.
            return SafeConfigCBCAPITemplate(
                tracker,
                CLOUD_ENDPOINT_SET_HOST,
                BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(hostname)),
                CheckBoolResultFromSafeConfig);
        }

        /// <summary>
        /// Get the daily checkin endpoint path
        /// </summary>
        public Task<string> GetDailyEndpointPath(ILXTracker tracker)
        {
           
            return SafeConfigCBCAPITemplate<string>(
                tracker,
                CLOUD_ENDPOINT_GET_DAILY_PATH,
                null,
                (res) =>
                {
                    return System.Text.Encoding.UTF8.GetString(res, 2, res.Length - 2);
                });
        }

        /// <summary>
        /// Set the daily checkin endpoint path
        /// </summary>
        public Task<bool> SetDailyEndpointPath(ILXTracker tracker, string endpointPath)
        {
            
            // The endpoint paths use the same encoding as the hostname, and each setter returns
            // true only when the reply echoes its opcode with a success status.
            return SafeConfigCBCAPITemplate(
                tracker,
                CLOUD_ENDPOINT_SET_DAILY_PATH,
                BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(endpointPath)),
                CheckBoolResultFromSafeConfig);
        }

        /// <summary>
        /// Get the firmware OTA check endpoint path
        /// </summary>
        public Task<string> GetFirmwareOtaCheckEndpointPath(ILXTracker tracker)
        {
            
            return SafeConfigCBCAPITemplate<string>(
                tracker,
                CLOUD_ENDPOINT_GET_OTA_CHECK_PATH,
                null,
                (res) =>
                {
                    return System.Text.Encoding.UTF8.GetString(res, 2, res.Length - 2);
                });
        }

        /// <summary>
        /// Set the firmware OTA check endpoint path
        /// </summary>
        public Task<bool> SetFirmwareOtaCheckEndpointPath(ILXTracker tracker, string endpointPath)
        {
            
            return SafeConfigCBCAPITemplate(
                tracker,
                CLOUD_ENDPOINT_SET_OTA_CHECK_PATH,
                BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(endpointPath)),
                CheckBoolResultFromSafeConfig);
        }

        /// <summary>
        /// Get the bulk upload check endpoint path
        /// </summary>
        public Task<string> GetBulkUploadCheckEndpointPath(ILXTracker tracker)
        {
           
            return SafeConfigCBCAPITemplate<string>(
                tracker,
                CLOUD_ENDPOINT_GET_BULK_UPLOAD_CHECK_PATH,
                null,
                (res) =>
                {
                    return System.Text.Encoding.UTF8.GetString(res, 2, res.Length - 2);
                });
        }

        /// <summary>
        /// Set the bulk upload check endpoint path
        /// </summary>
        public Task<bool> SetBulkUploadCheckEndpointPath(ILXTracker tracker, string endpointPath)
        {
            
            return SafeConfigCBCAPITemplate(
                tracker,
                CLOUD_ENDPOINT_SET_BULK_UPLOAD_CHECK_PATH,
                BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(endpointPath)),
                CheckBoolResultFromSafeConfig);
        }

        /// <summary>
        /// Get the token refresh endpoint path
        /// </summary>
        public Task<string> GetTokenRefreshEndpointPath(ILXTracker tracker)
        {

            return SafeConfigCBCAPITemplate<string>(
                tracker,
                CLOUD_ENDPOINT_GET_TOKEN_REFRESH_PATH,
                null,
                (res) =>
                {
                    return System.Text.Encoding.UTF8.GetString(res, 2, res.Length - 2);
                });
        }

        /// <summary>
        /// Set the token refresh endpoint path
        /// </summary>
        public Task<bool> SetTokenRefreshEndpointPath(ILXTracker tracker, string endpointPath)
        {
            
            return SafeConfigCBCAPITemplate(
                tracker,
                CLOUD_ENDPOINT_SET_TOKEN_REFRESH_PATH,
                BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(endpointPath)),
                CheckBoolResultFromSafeConfig);
        }


        /// <summary>
        /// Performs a factory reset using the provided JWT token MD5 hash (requires BLE communications in lost mode with written JWT token to firmware)
        /// </summary>
        /// <param name="jwtTokenMd5Hash">MD5 hash of the device JWT token (16 bytes)</param>
        /// <returns>True if the factory reset command was successfully sent</returns>
        public async Task<bool> PerformLostModeFactoryReset(ILXTracker tracker, byte[] jwtTokenMd5Hash)
        {
            // A null hash throws NullReferenceException at this check instead of the
            // ArgumentException below.
            if (jwtTokenMd5Hash.Length != 16)
            {
                throw new ArgumentException("MD5 hash must be exactly 16 bytes long", nameof(jwtTokenMd5Hash));
            }

            // The 16-byte hash is the payload of the reset command. Unlike PerformBackupOTA, this
            // call also passes false as a final argument.
            var result = await AuthCommandFuncTemplate(
                tracker,
                RESET_COMMAND.ToByteArray(),
                _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
                jwtTokenMd5Hash,
                false);
            // There is a 100 ms pause after the command, as after each token frame, before the
            // result is returned.
            await Task.Delay(100);
            return result;
        }

    }
}
