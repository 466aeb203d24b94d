/*
 * Exposes a tracker's vendor characteristics (button presses, buzzer settings, usage counters,
 * device and battery information) and its authenticated commands on top of the base Bluetooth
 * layer. Every read and write goes through IOScheduler.RunIoSequence, and work with several steps
 * is placed inside one sequence callback. Incoming characteristic values reach
 * NativeImplement_DidReadValueFromTracker and are filtered into button-press and buzzer-tune
 * notifications. The suppress flags mute those notifications while this class's own reads or
 * writes on the same characteristics are running. Authenticated commands read a 4-byte token,
 * append the command, its parameters and a CRC, encrypt the result with the key chosen by tracker
 * type, and write it to the secure-command characteristic.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Concurrent;
using Object = Java.Lang.Object;
using System.Net.NetworkInformation;
using DalroTec;
using Java.Lang;
using Plugin.CurrentActivity;
using Jallarel.IOScheduling;

namespace Jallarel
{
    public class BluetoothTrackerCBCs : BaseBluetoothCBCs, ILXBluetoothTrackerInfoService
    {
        /// <summary>
        /// Command indices that are concatenated after the token in AuthCommandTempelate; each is
        /// four characters long.
        /// </summary>
        protected const string GOTO_OTA_COMMAND = "0100";
        protected const string RESET_COMMAND = "0200";
        protected const string GOTO_SHIP_COMMAND = "0300";
        protected const string REGULATORY_TEST_COMMAND = "0500";
        /// <summary>
        /// Set together with _buttonPressSubTracker by EnableButtonPressNotify, and only after the
        /// native notification call succeeds.
        /// </summary>
        private bool _buttonPressNotify = false;
        /// <summary>
        /// True only while GetButtonPressCount is running, so a value arriving for the button-press
        /// characteristic in that window is not reported as a notification.
        /// </summary>
        private bool _buttonPressSurpressNotify = false;
        /// <summary>
        /// The single tracker whose ButtonPresses is updated when a button-press value arrives;
        /// enabling notify for another tracker replaces it, and disabling sets it to null.
        /// </summary>
        private ILXTracker _buttonPressSubTracker;
        /// <summary>
        /// True while GetBuzzerTune or SetBuzzerTune is running; it mutes the tune callback in the
        /// same way _buttonPressSurpressNotify mutes button-press updates.
        /// </summary>
        private bool _buzzerTuneSurpressNotify = false;
        /// <summary>
        /// Tune callback installed by SetBuzzerTuneNotifyCallBack; null means tune values are not
        /// forwarded.
        /// </summary>
        private Action<int> _buzzerTuneNotify;

        public BluetoothTrackerCBCs(ILXTrackerBasicService service) : base(service)
        {
        }

        protected override void NativeImplement_DidReadValueFromTracker(string uuid, byte[] data)
        {
            // Base handling runs first, then the two notification filters. SetButtonPressnotify
            // reverses matching data in place, and it runs last, after the other handlers have
            // been given the bytes.
            base.NativeImplement_DidReadValueFromTracker(uuid, data);
            SetBuzzerTuneNotify(uuid, data);
            SetButtonPressnotify(uuid, data);
        }
        /// <summary>
        /// Write completions are ignored here, and the base handler is not called for them.
        /// </summary>
        protected override void NativeImplement_DidWriteValueFromTracker(string uuid, byte[] data)
        {
        }

        /// <summary>
        /// Each of these wrappers puts one call into its own IO sequence. Operations with several
        /// steps place all of their steps inside a single RunIoSequence callback, as the methods
        /// below do.
        /// </summary>
        [Obsolete("_ioScheduler should be used directly instead as it insures longer running opperations don't get interference from overlapped calls.")]
        protected Task<byte[]> ReadBytesAPITemplate(ILXTracker tracker, string CBCUUID, int timeOutInSecond, string SVCUUID = null)
        {
            return IOScheduler.RunIoSequence<byte[]>(io => io.ReadBytesAPITemplate(tracker, CBCUUID, timeOutInSecond, SVCUUID));
        }

        [Obsolete("_ioScheduler should be used directly instead as it insures longer running opperations don't get interference from overlapped calls.")]
        protected Task<int> ReadIntAPITemplate(ILXTracker tracker, string CBCUUID, int dataLength, int timeOutInSecond)
        {
            return IOScheduler.RunIoSequence<int>(io => io.ReadIntAPITemplate(tracker, CBCUUID, dataLength, timeOutInSecond));
        }

        [Obsolete("_ioScheduler should be used directly instead as it insures longer running opperations don't get interference from overlapped calls.")]
        protected Task<bool> WriteAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int length, int timeOutInSecond, bool withResponse = true)
        {
            return IOScheduler.RunIoSequence<bool>(io => io.WriteAPITemplate(tracker, CBCUUID, data, length, timeOutInSecond, withResponse));
        }

        [Obsolete]
        protected Task<byte[]> WriteWithNotifyAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int timeOutInSecond, bool withResponse = true)
        {
            return IOScheduler.RunIoSequence<byte[]>(io => io.WriteWithNotifyAPITemplate(tracker, CBCUUID, data, timeOutInSecond, withResponse));
        }


        public Task<int> GetButtonPressCount(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence<int>(async io =>
            {
                // Set before the read starts and cleared in finally, so notifications resume even
                // if the read times out or throws.
                _buttonPressSurpressNotify = true;
                try
                {
                    // The count is read as a 4-byte integer.
                    return await io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUTTONPRESS_CBC, 4, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                }
                finally
                {
                    _buttonPressSurpressNotify = false;
                }
            });
        }

        public Task<int> GetBuzzerTune(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence<int>(async io =>
            {
                try
                {
                    // The tune is a one-byte value; while the flag is set, a tune value arriving
                    // through the read callback does not reach _buzzerTuneNotify.
                    _buzzerTuneSurpressNotify = true;
                    return await io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERTUNE_CBC, 1, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                }
                finally
                {
                    _buzzerTuneSurpressNotify = false;
                }
            });
        }

        public Task<bool> SetBuzzerTune(ILXTracker tracker, int tune)
        {
            return IOScheduler.RunIoSequence<bool>(async io =>
            {
                try
                {
                    _buzzerTuneSurpressNotify = true;
                    // BitConverter.GetBytes yields four bytes in platform order, and the length
                    // argument 1 matches the one-byte read in GetBuzzerTune. On a little-endian
                    // platform, tune 3 gives 03 00 00 00.
                    return await io.WriteAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERTUNE_CBC, BitConverter.GetBytes(tune), 1, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, true);
                }
                finally
                {
                    _buzzerTuneSurpressNotify = false;
                }
            });
        }

        public Task<int> GetBuzzerPeriod(ILXTracker tracker)
        {
            // The period is read as a 2-byte integer; SetBuzzerPeriod writes with the same length.
            return IOScheduler.RunIoSequence<int>(io => io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERPERIOD_CBC, 2, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
        }

        public Task<bool> SetBuzzerPeriod(ILXTracker tracker, int period)
        {
            return IOScheduler.RunIoSequence<bool>(io => io.WriteAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERPERIOD_CBC, BitConverter.GetBytes(period), 2, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, true));
        }

        /// <summary>
        /// Writes the period and then the tune, each in its own IO sequence. A negative period
        /// returns false without writing anything, and a failed period write stops before the tune
        /// is written.
        /// </summary>
        public async Task<bool> SetPlayBuzzer(ILXTracker tracker, int tune, int period)
        {
            if (period >= 0)
            {
                var isPeriodSet = await SetBuzzerPeriod(tracker, period);
                if (!isPeriodSet)
                    return false;

                // Fixed pause between the period write and the tune write.
                await Task.Delay(500);

                return await SetBuzzerTune(tracker, tune);
            }

            return false;
        }

        /// <summary>
        /// These statistics reads each use a 4-byte integer and do not suppress notifications,
        /// because neither notify filter in this class watches their characteristics.
        /// </summary>
        public Task<int> GetBuzzerPlayCount(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence<int>(io => io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERPLAYCOUNT_CBC, 4, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
        }

        public Task<int> GetBuzzerPlayDuration(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence<int>(io => io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERPLAYDURATION_CBC, 4, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
        }

        public Task<int> GetTotalAwakeDuration(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence<int>(io => io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_TOTALAWAKEDURATION_CBC, 4, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
        }

        public Task<int> GetConnectionCount(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence<int>(io => io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_CONNECTIONCOUNT_CBC, 4, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
        }

        public Task<int> GetTotalConnectionDuration(ILXTracker tracker)
        {
            return IOScheduler.RunIoSequence<int>(io => io.ReadIntAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_TOTALCONNECTDURATION_CBC, 4, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
        }

        /// <summary>
        /// Returns false when no AuthHelper is configured, when the challenge is not exactly 16
        /// bytes, or when no response arrives. Otherwise it returns the outcome of
        /// CheckLOTCResponse.
        /// </summary>
        public async Task<bool> AuthenticateTracker(ILXTracker tracker)
        {
            if (_nativeImplement.AuthHelper == null)
                return false;

            var projectKey = _nativeImplement.ConstantsConfig.ELTERA_LOT_PROJECT_KEY;
            var deviceKey = _nativeImplement.ConstantsConfig.ELTERA_LOT_DEVICE_KEY;

            // The project key is the same for every tracker, but LX devices have their response
            // checked against LX_DEVICE_KEY instead of the default device key.
            if (tracker.IsLxDevice())
            {
                deviceKey = _nativeImplement.ConstantsConfig.LX_DEVICE_KEY;
            }

            byte[] encryptByes = _nativeImplement.AuthHelper.GeneralLoTCBytes(projectKey.ToByteArray());

            if (encryptByes.Length != 16)
                return false;

            // The challenge is written and its notified response is awaited within one IO
            // sequence; a null result means no response.
            var result = await IOScheduler.RunIoSequence<byte[]>(io =>
                io.WriteWithNotifyAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_AUTH_CBC, encryptByes, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, true));
                
            if (result == null)
                return false;

            return _nativeImplement.AuthHelper.CheckLOTCResponse(result, deviceKey.ToByteArray());
        }

        /// <summary>
        /// Runs only when notify is enabled, no GetButtonPressCount is in progress, the UUID
        /// matches the button-press characteristic by Guid value (so letter case does not matter),
        /// and data is present.
        /// </summary>
        void SetButtonPressnotify(string uuid, byte[] byteArr)
        {
            if (_buttonPressSurpressNotify)
            {
                return;
            }
            if (_buttonPressNotify)
            {
                
                if (Guid.Parse(uuid).Equals(Guid.Parse(_nativeImplement.ConstantsConfig.ELTERA_LOT_BUTTONPRESS_CBC)))
                {
                    if(byteArr != null)
                    {
                        // The bytes arrive least significant first; reversing them in place lets
                        // the hex string be parsed most significant first. Example: 05 01 00 00
                        // becomes "00000105", which is 261.
                        Array.Reverse(byteArr);
                        string buttPressStr = BitConverter.ToString(byteArr).Replace("-", "");
                        _buttonPressSubTracker.ButtonPresses = Convert.ToInt32(buttPressStr, 16);
                        _nativeImplement.ButtonPressUpdateFromAdv?.Invoke(_buttonPressSubTracker);
                    }
                }
            }
        }
        /// <summary>
        /// Notify state changes only if the native enable call succeeds, so a failure leaves the
        /// previous tracker and flag in place.
        /// </summary>
        public bool EnableButtonPressNotify(ILXTracker tracker, bool enable)
        {
            if (!_nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUTTONPRESS_CBC, enable))
                return false;
            _buttonPressNotify = enable;
            _buttonPressSubTracker = enable ? tracker : null;
            return true;
        }

        public bool SetButtonPressNotifyCallBack(ILXTracker tracker, bool enable, Action<int> callBack)
        {
            return false;
        }

        /// <summary>
        /// Forwards only the first byte of a matching tune value, widened to int; [07] is reported
        /// as 7. The value is dropped when the callback is null or a tune read or write is in
        /// progress.
        /// </summary>
        void SetBuzzerTuneNotify(string uuid, byte[] byteArr)
        {
            if(_buzzerTuneSurpressNotify)
            {
                return;
            }
            if(_buzzerTuneNotify != null)
            {
                if (Guid.Parse(uuid).Equals(Guid.Parse(_nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERTUNE_CBC)))
                {
                    if (byteArr != null)
                    {
                       _buzzerTuneNotify(Convert.ToInt16(byteArr[0]));
                    }
                }
            }
        }

        /// <summary>
        /// As with button presses, the callback is stored only when the native enable call
        /// succeeds, and disabling clears it.
        /// </summary>
        public bool SetBuzzerTuneNotifyCallBack(ILXTracker tracker, bool enable, Action<int> callBack)
        {
            if (!_nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERTUNE_CBC, enable))
                return false;
            _buzzerTuneNotify = enable ? callBack : null;
            return true;
        }

        /// <summary>
        /// Trackers that implement ITrackerDeviceInformationChache serve later calls from their
        /// cache. Other trackers are read every time.
        /// </summary>
        public async Task<DeviceInformation> GetDeviceInformation(ILXTracker tracker)
        {
            var deviceInfoCache = tracker as ITrackerDeviceInformationChache;
            if (deviceInfoCache?.CachedDeviceInformation != null)
                return deviceInfoCache.CachedDeviceInformation;

            var deviceInformation = await IOScheduler.RunIoSequence<DeviceInformation>(async io =>
            {
                // Serial and hardware version are read within one IO sequence. A missing value
                // becomes "N/A" instead of failing the whole call.
                var serial = await io.ReadBytesAPITemplate(tracker, _nativeImplement.ConstantsConfig.DEVICE_INFO_SERIAL_CBC, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, _nativeImplement.ConstantsConfig.DEVICE_INFO_SVC_UUID);
                var serialNumber = serial != null ? Encoding.UTF8.GetString(serial, 0, serial.Length) : "N/A";

                var hardwareVersion = await io.ReadBytesAPITemplate(tracker, _nativeImplement.ConstantsConfig.DEVICE_INFO_HARDWARE_VERSION_CBC, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, _nativeImplement.ConstantsConfig.DEVICE_INFO_SVC_UUID);
                var hardwareVersionValue = hardwareVersion != null ? Encoding.UTF8.GetString(hardwareVersion, 0, hardwareVersion.Length) : "N/A";

                return new DeviceInformation(hardwareVersionValue, serialNumber);
            });

            // A result holding "N/A" is cached as well, so later calls return it without reading
            // again.
            if (deviceInfoCache!=null)
                deviceInfoCache.CachedDeviceInformation = deviceInformation;
            return deviceInformation;
        }

        /// <summary>
        /// Follows the same caching pattern as GetDeviceInformation. The battery percentage is
        /// decoded as UTF-8 text, not as a number.
        /// </summary>
        public async Task<BatteryInformation> GetBatteryInformation(ILXTracker tracker)
        {
            var deviceInfoCache = tracker as ITrackerDeviceInformationChache;
            if (deviceInfoCache?.CachedBatteryInformation != null)
                return deviceInfoCache.CachedBatteryInformation;

            var batteryInformation = await IOScheduler.RunIoSequence<BatteryInformation>(async io =>
            {
                var batValue = await io.ReadBytesAPITemplate(tracker, _nativeImplement.ConstantsConfig.BATTERY_INFO_PERCENTAGE_CBC, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, _nativeImplement.ConstantsConfig.BATTERY_INFO_SVC_UUID);
                var batteryPercentageACPU = batValue != null ? Encoding.UTF8.GetString(batValue, 0, batValue.Length) : "N/A";
                return new BatteryInformation(batteryPercentageACPU);
            });

            if (deviceInfoCache != null)
                deviceInfoCache.CachedBatteryInformation = batteryInformation;
            return batteryInformation;
        }

        /// <summary>
        /// Read on every call with no caching; returns null when the read yields no bytes.
        /// </summary>
        public async Task<string> GetFirmwareRevision(ILXTracker tracker)
        {
            var firmwareRevision = await IOScheduler.RunIoSequence<byte[]>(io =>
                io.ReadBytesAPITemplate(tracker, _nativeImplement.ConstantsConfig.FIRMWARE_REVISION_CBC_UUID, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, _nativeImplement.ConstantsConfig.DEVICE_INFO_SVC_UUID));
            if (firmwareRevision == null)
                return null;
            return Encoding.UTF8.GetString(firmwareRevision, 0, firmwareRevision.Length);
        }

        public async Task<short> GetPatchVersion(ILXTracker tracker)
        {
            return await ReadInt16StatusValue(tracker, StatusType.DevicePropPatchVersion);
        }

        public async Task<string> GetAuthenticatedToken(ILXTracker tracker)
        {
            byte[] tokenByte = await IOScheduler.RunIoSequence<byte[]>(io =>
                io.ReadBytesAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_SECURECOMMAND_CBC, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
            // The token must be exactly 4 bytes. It is returned as 8 uppercase hex characters, for
            // example 1A 2B 3C 4D gives "1A2B3C4D", which is the length AuthCommandFuncTemplate
            // checks for.
            if (tokenByte == null || tokenByte.Length != 4)
                return null;
            return BitConverter.ToString(tokenByte).Replace("-", "");
        }

        /// <summary>
        /// String form: the token, the command index and the parameters are concatenated, a CRC of
        /// their bytes is appended, and the whole string is encrypted. Unlike the byte form, the
        /// CRC covers only that content, with no padding.
        /// </summary>
        string AuthCommandTempelate(string token, string commandIndex, string commandParameters, bool isLxDevice)
        {
            // Missing parameters become sixteen '0' characters, so the command string keeps a
            // fixed length.
            if (string.IsNullOrEmpty(commandParameters))
                commandParameters = "0000000000000000";
            var commandStr = token + commandIndex + commandParameters;
            var crcInputByte = commandStr.ToByteArray();
            ushort crcVal = crcInputByte.Crc_Do_Block_u8();
            var crcValStr = BytesHelper.ToLittleEndian(crcVal, 2);
            commandStr += crcValStr;

            string deviceKey = isLxDevice ? _nativeImplement.ConstantsConfig.LX_DEVICE_KEY : _nativeImplement.ConstantsConfig.ELTERA_LOT_DEVICE_KEY;

            byte[] encryptByes = _nativeImplement.AuthHelper.AES256.Encrypt(commandStr.ToByteArray(),  deviceKey.ToByteArray());
            // The encrypted bytes are returned as hex text with two characters per byte. The
            // 32-character check in AuthCommandFuncTemplate therefore means exactly 16 encrypted
            // bytes.
            return BitConverter.ToString(encryptByes).Replace("-", "");
        }

        /// <summary>
        /// Byte form: the content plus a 2-byte CRC is zero-padded to a multiple of 16. The CRC
        /// covers everything except the last two bytes, padding included, and is stored low byte
        /// then high byte at the end. Example: 8+2+8+2 = 20 is padded to 32, with the CRC at
        /// offsets 30 and 31. Null parameters count as empty.
        /// </summary>
        byte[] AuthCommandTempelate(byte[] token, byte[] command, byte[] commandParameters, bool isLxDevice)
        {
            commandParameters = commandParameters ?? new byte[0];
            var allLength = token.Length + command.Length + commandParameters.Length + 2;

            if (allLength % 16 != 0)
                allLength += 16 - (allLength % 16);

            var byteStr = new byte[allLength];
            Array.Copy(token, byteStr, token.Length);
            Array.Copy(command, 0, byteStr, token.Length, command.Length);
            Array.Copy(commandParameters, 0, byteStr, token.Length + command.Length, commandParameters.Length);
            var crcInput = new byte[byteStr.Length - 2];
            Array.Copy(byteStr, crcInput, byteStr.Length - 2);
            ushort crcVal = crcInput.Crc_Do_Block_u8();
            byteStr[byteStr.Length - 1] = (byte)(crcVal >> 8);
            byteStr[byteStr.Length - 2] = (byte)(crcVal & 0xff);

            string deviceKey = isLxDevice ? _nativeImplement.ConstantsConfig.LX_DEVICE_KEY : _nativeImplement.ConstantsConfig.ELTERA_LOT_DEVICE_KEY;

            return _nativeImplement.AuthHelper.AES256.Encrypt(byteStr, deviceKey.ToByteArray());
        }

        /// <summary>
        /// Returns false without any I/O when the tracker is disconnected. If no token is supplied,
        /// one is read first in a separate IO sequence. The encrypted command is then written to
        /// the secure-command characteristic.
        /// </summary>
        protected async Task<bool> AuthCommandFuncTemplate(ILXTracker tracker, string command, int timeOutInSecond, string commandParameters = null, bool withResponse = false, string token = null)
        {
            if (tracker.Connected)
            {
                if (string.IsNullOrEmpty(token))
                    token = await GetAuthenticatedToken(tracker);

                // Only an 8-character token, the hex form of the 4-byte token, is accepted.
                if (string.IsNullOrEmpty(token) || token.Length != 8)
                    return false;

                var encryptedCommand = AuthCommandTempelate(token, command, commandParameters, tracker.IsLxDevice());
                if (encryptedCommand.Length != 32)
                    return false;

                // The 32-character hex text is converted back to bytes for the write.
                var input = encryptedCommand.ToByteArray();
                
                return await IOScheduler.RunIoSequence<bool>(io =>
                    io.WriteAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_SECURECOMMAND_CBC, input, input.Length, timeOutInSecond, withResponse));
            }
            return false;
        }

        /// <summary>
        /// Byte form of the command path. Padding can make the encrypted block any multiple of 16
        /// bytes, so only that multiple is checked, not a fixed 32.
        /// </summary>
        protected async Task<bool> AuthCommandFuncTemplate(ILXTracker tracker, byte[] command, int timeOutInSecond, byte[] commandParameters = null, bool withResponse = false, string token = null)
        {
            if (tracker.Connected)
            {
                if (string.IsNullOrEmpty(token))
                    token = await GetAuthenticatedToken(tracker);

                if (string.IsNullOrEmpty(token) || token.Length != 8)
                    return false;

                var tokenBytes = token.ToByteArray();

                var encryptedCommand = AuthCommandTempelate(tokenBytes, command, commandParameters, tracker.IsLxDevice());
                if (encryptedCommand.Length % 16 != 0)
                    return false;

                return await IOScheduler.RunIoSequence<bool>(io =>
                    io.WriteAPITemplate(tracker, _nativeImplement.ConstantsConfig.ELTERA_LOT_SECURECOMMAND_CBC, encryptedCommand, encryptedCommand.Length, timeOutInSecond, withResponse));
            }
            return false;
        }

        /// <summary>
        /// The RSSI check can throw PreOtaChecksFailedException before any token read or command
        /// write. The exception reaches the caller instead of becoming false.
        /// </summary>
        public async Task<bool> GoToOTAMode(ILXTracker tracker, string token)
        {
            await EnsurePreOtaChecksPass(tracker);
            return await AuthCommandFuncTemplate(tracker, GOTO_OTA_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, null, false, token);
        }

        public async Task<bool> GoToOTAMode(ILXTracker tracker)
        {
            await EnsurePreOtaChecksPass(tracker);
            return await AuthCommandFuncTemplate(tracker, GOTO_OTA_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, null, false, null);
        }

        public async Task<bool> PerformFactoryReset(ILXTracker tracker, string token)
        {
            // The command result is captured first, so the pause afterwards does not change the
            // returned value.
            var result = await AuthCommandFuncTemplate(tracker, RESET_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, null, false, token);
            // The command's result is returned after a short pause.
            await Task.Delay(100);
            return result;
        }

        public async Task<bool> PerformFactoryReset(ILXTracker tracker)
        {
            var result = await AuthCommandFuncTemplate(tracker, RESET_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, null, false, null);
            // The return value is the outcome of the command write; the pause only delays
            // returning it.
            await Task.Delay(500);
            return result;
        }

        public async Task<bool> GotoShippingMode(ILXTracker tracker, string token)
        {
            var result = await AuthCommandFuncTemplate(tracker, GOTO_SHIP_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, null, false, token);
            await Task.Delay(500);
            return result;
        }

        public async Task<bool> GotoShippingMode(ILXTracker tracker)
        {
            var result = await AuthCommandFuncTemplate(tracker, GOTO_SHIP_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, null, false, null);
            await Task.Delay(100);
            return result;
        }

        /// <summary>
        /// The parameter is the little-endian duration, then "0" and the channel's decimal value,
        /// then six zero characters. A channel value of 2 contributes "02".
        /// </summary>
        public Task<bool> StartRegulatoryTesting(ILXTracker tracker, string token, int duration, RegulatoryTestingChannel channel)
        {
            string channelByte = ((byte)channel).ToString();
            string commandParameter = BytesHelper.ToLittleEndian(duration, 4) + "0" + channelByte + "000000";
            return AuthCommandFuncTemplate(tracker, REGULATORY_TEST_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, commandParameter, false, token);
        }

        public Task<bool> StartRegulatoryTesting(ILXTracker tracker, int duration, RegulatoryTestingChannel channel)
        {
            string channelByte = ((byte)channel).ToString();
            string commandParameter = BytesHelper.ToLittleEndian(duration, 4) + "0" + channelByte + "000000";
            return AuthCommandFuncTemplate(tracker, REGULATORY_TEST_COMMAND, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds, commandParameter, false);
        }


        protected async Task EnsurePreOtaChecksPass(ILXTracker tracker)
        {
            // A lower RSSI means a weaker signal. If the minimum were -80, an Rssi of -85 throws
            // while -75 passes.
            if (tracker.Rssi < _nativeImplement.ConstantsConfig.MinimumOtaRssi)
                throw new PreOtaChecksFailedException($"Device RRSI {tracker.Rssi} which is below the minimum {_nativeImplement.ConstantsConfig.MinimumOtaRssi} required to perform an OTA");
        }

        /// <summary>
        /// This class always reports no error flags. The method is virtual, so derived classes can
        /// supply real values.
        /// </summary>
        public virtual Task<TrackerErrorFlags> GetErrorFlags(ILXTracker tracker)
        {
            return Task.FromResult<TrackerErrorFlags>(TrackerErrorFlags.None);
        }


        /// <summary>
        /// Reports success without contacting the tracker; derived classes can override it.
        /// </summary>
        public virtual Task<bool> ClearErrorFlags(ILXTracker tracker)
        {
            return Task.FromResult<bool>(true);
        }


    }
}
