/*
 * Reads and writes the tracker's enterprise diagnostics. Most public members map one status type
 * to a typed value through a few private helpers: the raw payload, NUL-trimmed UTF-8 text, a
 * duration in seconds, a histogram with its unit, and a write that throws when refused. Cellular
 * values take their own path: the type byte is written to the CatM1 status stack and the notified
 * answer is decoded in a single IO sequence. Console commands first need session keys, derived by
 * ECDH with the tracker's public key and cached on trackers that offer a cache. Each command then
 * goes out as one encrypted, signed frame, and its notified reply is decrypted into lines.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DalroTec;

namespace Jallarel
{
    /// <summary>
    /// Enterprise diagnostics. Each value is a status read or write on the status characteristic
    /// ([type, result, payload]); the cellular module's values come the same way from the CatM1
    /// status stack, and console commands go encrypted to the auth command characteristic.
    /// Payload numbers are little-endian, durations whole seconds, and fractional values use the
    /// fixed-point form of ReadFixed5StatusValue.
    /// </summary>
    public class EnterpriseTrackerCBCs : BaseBluetoothCBCs, ILXEnterpriseTrackerInfoService
    {
        /// <summary>
        /// All status reads and writes, and the _nativeImplement and IOScheduler members used
        /// below, come from the base class, which receives the basic service here.
        /// </summary>
        public EnterpriseTrackerCBCs(ILXTrackerBasicService service) : base(service)
        {
        }

        /// <summary>
        /// Durations go through ReadDuration, which treats the unsigned status value as whole
        /// seconds, so a raw 90 reads as 00:01:30.
        /// </summary>
        public Task<TimeSpan> ReadRunTime(ILXTracker tracker) => ReadDuration(tracker, StatusType.StatsRunTime);
        public Task<int> ReadResetCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.StatsResetCount);
        public Task<int> ReadLifetimeBleConnectionCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.StatsBleConnectionCount);
        public Task<TimeSpan> ReadTimeSpentConnected(ILXTracker tracker) => ReadDuration(tracker, StatusType.StatsTimeSpentConnected);
        public Task<int> ReadLifetimeBleConnectionTimeoutCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.StatsBleConnectionTimeoutCount);
        public Task<TimeSpan> ReadLifetimeRemainAwakeTime(ILXTracker tracker) => ReadDuration(tracker, StatusType.StatsRemainAwakeTime);
        public Task<int> ReadLifetimeBleOtaCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.StatsBleOtaCount);
        public Task<int> ReadLifetimeNvSaveCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.StatsNvSaveCount);
        /// <summary>
        /// The MCU temperature comes in the fixed-point form and is returned in degrees Celsius, as
        /// a double.
        /// </summary>
        public Task<double> ReadBleMcuTemperatureDegreesC(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.StatsBleMcuTemperature);
        public Task<TimeSpan> ReadTimeInShippingMode(ILXTracker tracker) => ReadDuration(tracker, StatusType.StatsTimeInShippingMode);

        /// <summary>
        /// The eight reads are awaited one after another, so at most one is in flight. If any read
        /// throws, the exception ends the call and no partial stats are returned. The MCU
        /// temperature and the time in shipping mode are not part of this aggregate.
        /// </summary>
        public async Task<EnterpriseTrackerStats> ReadAllStats(ILXTracker tracker)
        {
            // Count holds the reset count.
            return new EnterpriseTrackerStats
            {
                RunTime = await ReadRunTime(tracker),
                Count = await ReadResetCount(tracker),
                LifetimeBleConnectionCount = await ReadLifetimeBleConnectionCount(tracker),
                TimeSpentConnected = await ReadTimeSpentConnected(tracker),
                LifetimeBleConnectionTimeoutCount = await ReadLifetimeBleConnectionTimeoutCount(tracker),
                LifetimeRemainAwakeTime = await ReadLifetimeRemainAwakeTime(tracker),
                LifetimeBleOtaCount = await ReadLifetimeBleOtaCount(tracker),
                LifetimeNvSaveCount = await ReadLifetimeNvSaveCount(tracker)
            };
        }

        /// <summary>
        /// Text values are decoded as UTF-8, and trailing NUL bytes are trimmed by Text.
        /// </summary>
        public Task<string> ReadSerialNumber(ILXTracker tracker) => ReadText(tracker, StatusType.DevicePropSerialNumber);

        /// <summary>
        /// Six bytes, least significant first, shown like the tracker's Mac ("AA:BB:CC:DD:EE:FF").
        /// </summary>
        public async Task<string> ReadBleAddress(ILXTracker tracker) =>
            string.Join(":", (await ReadPayload(tracker, StatusType.DevicePropBleAddress)).Reverse().Select(b => b.ToString("X2")));

        /// <summary>
        /// Version strings are read as free text and are not parsed here.
        /// </summary>
        public Task<string> ReadFirmwareVersion(ILXTracker tracker) => ReadText(tracker, StatusType.DevicePropFirmwareVersion);
        public Task<string> ReadHardwareVersion(ILXTracker tracker) => ReadText(tracker, StatusType.DevicePropHardwareVersion);
        public Task<string> ReadBootloaderVersion(ILXTracker tracker) => ReadText(tracker, StatusType.DevicePropBootloaderVersion);
        public Task<string> ReadDevicePropSoftDeviceVersion(ILXTracker tracker) => ReadText(tracker, StatusType.DevicePropSoftDeviceVersion);
        public Task<string> ReadModelNumber(ILXTracker tracker) => ReadText(tracker, StatusType.DevicePropModelNumber);

        /// <summary>
        /// Five sequential reads. The constructor takes hardware version, firmware version, BLE
        /// address and serial number in that order. The model number is read last and set as a
        /// property.
        /// </summary>
        public async Task<EnterpriseDeviceInformation> ReadAllDeviceInformation(ILXTracker tracker)
        {
            // The await expressions in the argument list run left to right, so the reads reach the
            // tracker in the order written.
            return new EnterpriseDeviceInformation(await ReadHardwareVersion(tracker), await ReadFirmwareVersion(tracker),
                await ReadBleAddress(tracker), await ReadSerialNumber(tracker))
            {
                ModelNumber = await ReadModelNumber(tracker)
            };
        }

        /// <summary>
        /// The mode is returned as the tracker's own text rather than mapped to an enum.
        /// </summary>
        public Task<string> ReadCurrentBleMcuMode(ILXTracker tracker) => ReadText(tracker, StatusType.DevicePropBleMcuMode);
        public Task<double> ReadBatteryVolts(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.BatteryVolts);
        public Task<double> ReadBatteryPercent(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.BatteryPercent);
        public Task<double> ReadRailVolts(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.BatteryRailVolts);
        /// <summary>
        /// The single status byte is cast directly to ChargeState, so a code with no matching
        /// member comes through as its plain number.
        /// </summary>
        public async Task<ChargeState> ReadChargeStatus(ILXTracker tracker) => (ChargeState)await ReadInt8StatusValue(tracker, StatusType.BatteryChargeStatus);
        /// <summary>
        /// The histogram is decoded by the base class; this call only labels it in millivolts.
        /// </summary>
        public Task<Histogram> ReadBatteryVoltageHistogram(ILXTracker tracker) => ReadHistogram(tracker, StatusType.BatteryVoltageHistogram, "mV");
        public Task<string> ReadBatteryChipId(ILXTracker tracker) => ReadText(tracker, StatusType.BatteryChipId);

        public Task<int> ReadSwipeCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.UiSwipeCount);
        public Task<int> ReadBuzzerTune(ILXTracker tracker) => ReadInt8StatusValue(tracker, StatusType.UiBuzzerTune);
        /// <summary>
        /// Only the low byte of tune is sent, so 300 goes out as 44. Write throws if the tracker
        /// does not report success.
        /// </summary>
        public Task WriteBuzzerTune(ILXTracker tracker, int tune) => Write(tracker, StatusType.UiBuzzerTune, new[] { (byte)tune });
        /// <summary>
        /// BitConverter gives four bytes in the host's byte order, which matches the tracker's
        /// little-endian payload on little-endian hosts: 30 seconds becomes 1E-00-00-00.
        /// </summary>
        public Task WriteBuzzerTuneDuration(ILXTracker tracker, int durationInSeconds) => Write(tracker, StatusType.UiBuzzerTuneDuration, BitConverter.GetBytes(durationInSeconds));
        public Task<int> ReadLifetimeTunePlayCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.UiTunePlayCount);
        public Task<TimeSpan> ReadLifetimeTunePlayDuration(ILXTracker tracker) => ReadDuration(tracker, StatusType.UiTunePlayDuration);

        /// <summary>
        /// The payload is [colour, pattern].
        /// </summary>
        public async Task<LedSetting> ReadLedSettings(ILXTracker tracker)
        {
            // The payload must hold at least two bytes; a shorter one throws
            // IndexOutOfRangeException.
            var payload = await ReadPayload(tracker, StatusType.UiLedSettings);
            return new LedSetting { Colour = payload[0], Pattern = payload[1] };
        }

        /// <summary>
        /// Writes [colour, pattern], followed by the duration as an Int32 when one is given.
        /// </summary>
        public async Task<bool> WriteLedSettings(ILXTracker tracker, LedSetting newSettings, int? durationSeconds = null)
        {
            // Colour and pattern are each cut to their low byte.
            var payload = new[] { (byte)newSettings.Colour, (byte)newSettings.Pattern };
            if (durationSeconds.HasValue)
            {
                // With a duration of 60 on a little-endian host, the payload becomes six bytes:
                // colour, pattern, 3C, 00, 00, 00.
                payload = payload.Concat(BitConverter.GetBytes(durationSeconds.Value)).ToArray();
            }

            // Unlike Write, a refused LED setting is reported as false instead of throwing.
            var result = await WriteStatusTypeValue(tracker, StatusType.UiLedSettings, payload);
            return result.Result == StatusResult.Success;
        }

        public Task<int> ReadLifetimeLedPatternPlayCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.UiLedPatternPlayCount);
        public Task<TimeSpan> ReadLifetimeLedPatternPlayDuration(ILXTracker tracker) => ReadDuration(tracker, StatusType.UiLedPatternPlayDuration);

        public Task<double> ReadCachedTemperatureDegreesC(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentTemperature);
        public Task<double> ReadMaximumTemperature(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentMaximumTemperature);
        public Task<double> ReadMinimumTemperature(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentMinimumTemperature);
        /// <summary>
        /// Same histogram path as the battery voltages, labelled in degrees Celsius.
        /// </summary>
        public Task<Histogram> ReadTemperatureHistogram(ILXTracker tracker) => ReadHistogram(tracker, StatusType.EnvironmentTemperatureHistogram, "°C");
        public Task<double> ReadCachedHumidity(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentHumidity);
        public Task<double> ReadMaxHumidity(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentMaximumHumidity);
        public Task<double> ReadMinHumidity(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentMinimumHumidity);
        /// <summary>
        /// Any non-zero byte counts as signed on.
        /// </summary>
        public async Task<bool> ReadTempAndHumiditySignOn(ILXTracker tracker) => await ReadInt8StatusValue(tracker, StatusType.EnvironmentSignOn) != 0;
        public Task<double> ReadAtmosphericPressure(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentAtmosphericPressure);
        public Task<double> ReadVocGasses(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentVocGasses);
        public Task<double> ReadLuminosity(ILXTracker tracker) => ReadFixed5StatusValue(tracker, StatusType.EnvironmentLuminosity);

        /// <summary>
        /// The self-test outcome is returned as the raw status code, without interpretation.
        /// </summary>
        public Task<int> AccelerometerSelfTest(ILXTracker tracker) => ReadInt8StatusValue(tracker, StatusType.AccelerometerSelfTest);
        public Task<int> ReadAccelerometerLifetimeInterruptCount(ILXTracker tracker) => ReadInt32StatusValue(tracker, StatusType.AccelerometerInterruptCount);
        public async Task<bool> ReadAccelerometerSignOn(ILXTracker tracker) => await ReadInt8StatusValue(tracker, StatusType.AccelerometerSignOn) != 0;

        /// <summary>
        /// Three Int16 values: X, Y, Z.
        /// </summary>
        public async Task<short[]> ReadAccelerometerXyz(ILXTracker tracker)
        {
            // X, Y and Z sit at byte offsets 0, 2 and 4, so the payload needs six bytes;
            // BitConverter throws on a shorter one.
            var payload = await ReadPayload(tracker, StatusType.AccelerometerXyz);
            return new[] { BitConverter.ToInt16(payload, 0), BitConverter.ToInt16(payload, 2), BitConverter.ToInt16(payload, 4) };
        }

        /// <summary>
        /// The 16-bit status value is widened to int without changing its value.
        /// </summary>
        public async Task<int> ReadAccelerometerRelativeTemperature(ILXTracker tracker) => await ReadInt16StatusValue(tracker, StatusType.AccelerometerRelativeTemperature);
        /// <summary>
        /// The cast to ushort reinterprets negative values, so -1 becomes 65535.
        /// </summary>
        public async Task<ushort> ReadSamplingPeriod(ILXTracker tracker) => (ushort)await ReadInt16StatusValue(tracker, StatusType.AccelerometerSamplingPeriod);
        /// <summary>
        /// A ushort gives two bytes in host byte order: a period of 100 goes out as 64-00 on a
        /// little-endian host.
        /// </summary>
        public Task WriteSamplingPeriod(ILXTracker tracker, ushort samplingPeriod) => Write(tracker, StatusType.AccelerometerSamplingPeriod, BitConverter.GetBytes(samplingPeriod));

        public Task<string> ReadWifiFirmwareVersion(ILXTracker tracker) => ReadText(tracker, StatusType.WifiFirmwareVersion);
        /// <summary>
        /// Unlike the BLE address, the Wi-Fi MAC keeps payload order and is shown dash-separated,
        /// for example "24-0A-C4-12-34-56".
        /// </summary>
        public async Task<string> ReadWifiMacAddress(ILXTracker tracker) => (await ReadPayload(tracker, StatusType.WifiMacAddress)).DisplayByteArray();
        public Task<string> ReadWifiEspSerialNumber(ILXTracker tracker) => ReadText(tracker, StatusType.WifiEspSerialNumber);
        public Task<string> ReadWifiEspBootloaderVersion(ILXTracker tracker) => ReadText(tracker, StatusType.WifiEspBootloaderVersion);
        /// <summary>
        /// A non-zero byte is read as a successful last scan.
        /// </summary>
        public async Task<bool> ReadWifiLastScanResult(ILXTracker tracker) => await ReadInt8StatusValue(tracker, StatusType.WifiLastScanResult) != 0;
        public Task<TimeSpan> ReadWifiOnTime(ILXTracker tracker) => ReadDuration(tracker, StatusType.WifiOnTime);

        public Task<string> ReadGpsSerialNumber(ILXTracker tracker) => ReadText(tracker, StatusType.GpsSerialNumber);
        public Task<string> ReadGpsFirmwareVersion(ILXTracker tracker) => ReadText(tracker, StatusType.GpsFirmwareVersion);
        public Task<string> ReadGpsHardwareVersion(ILXTracker tracker) => ReadText(tracker, StatusType.GpsHardwareVersion);
        /// <summary>
        /// The result byte is cast to GpsResult without a range check.
        /// </summary>
        public async Task<GpsResult> ReadGpsLastLockResult(ILXTracker tracker) => (GpsResult)await ReadInt8StatusValue(tracker, StatusType.GpsLastLockResult);

        /// <summary>
        /// Payload: result (1 byte), latitude and longitude (Int32, 1e-7 degrees), HDOP and
        /// satellite count (UInt16 each), then the times to first and to good fix (UInt16 seconds).
        /// </summary>
        public async Task<GpsLock> GetLastGpsLock(ILXTracker tracker)
        {
            // Fields sit at offsets 0, 1, 5, 9, 11, 13 and 15, so the payload needs 17 bytes. A
            // raw latitude of 515000000 becomes 51.5 degrees.
            var p = await ReadPayload(tracker, StatusType.GpsLastLock);
            return new GpsLock((GpsResult)p[0], BitConverter.ToInt32(p, 1) / 1e7, BitConverter.ToInt32(p, 5) / 1e7,
                BitConverter.ToUInt16(p, 9), BitConverter.ToUInt16(p, 11),
                TimeSpan.FromSeconds(BitConverter.ToUInt16(p, 13)), TimeSpan.FromSeconds(BitConverter.ToUInt16(p, 15)));
        }

        public Task<TimeSpan> ReadGpsOnTime(ILXTracker tracker) => ReadDuration(tracker, StatusType.GpsOnTime);

        /// <summary>
        /// Cellular text values are written to the CatM1 stack rather than read from the status
        /// characteristic, and are decoded with the same NUL-trimmed UTF-8 as the other text
        /// values.
        /// </summary>
        public async Task<string> ReadCellularManufacturer(ILXTracker tracker) => Text(await ReadCellular(tracker, StatusType.CellularManufacturer));
        public async Task<string> ReadCellularModule(ILXTracker tracker) => Text(await ReadCellular(tracker, StatusType.CellularModule));
        public async Task<string> ReadCellularFirmwareVersion(ILXTracker tracker) => Text(await ReadCellular(tracker, StatusType.CellularFirmwareVersion));
        public async Task<string> ReadCellularSimImsi(ILXTracker tracker) => Text(await ReadCellular(tracker, StatusType.CellularSimImsi));
        public async Task<string> ReadCellularIccid(ILXTracker tracker) => Text(await ReadCellular(tracker, StatusType.CellularIccid));
        public async Task<string> ReadCellularImei(ILXTracker tracker) => Text(await ReadCellular(tracker, StatusType.CellularImei));
        /// <summary>
        /// The first four payload bytes are taken little-endian: 10 0E 00 00 gives 0x0E10 = 3600
        /// seconds, one hour. A shorter payload uses the bytes it has, and an empty one gives zero.
        /// </summary>
        public async Task<TimeSpan> ReadCellularOnTime(ILXTracker tracker) => TimeSpan.FromSeconds((await ReadCellular(tracker, StatusType.CellularOnTime)).GetIntValue(4));
        /// <summary>
        /// The digests are shown as dash-separated hex in payload order.
        /// </summary>
        public async Task<string> ReadCellularX509CertMd5(ILXTracker tracker) => (await ReadCellular(tracker, StatusType.CellularX509CertMd5)).DisplayByteArray();
        public async Task<string> ReadCellularX509PrivateMd5(ILXTracker tracker) => (await ReadCellular(tracker, StatusType.CellularX509PrivateMd5)).DisplayByteArray();
        public async Task<string> ReadCellularX509RootCACertMd5(ILXTracker tracker) => (await ReadCellular(tracker, StatusType.CellularX509RootCACertMd5)).DisplayByteArray();
        /// <summary>
        /// Only the first payload byte is used; an empty payload throws IndexOutOfRangeException.
        /// </summary>
        public async Task<CellularUplinkResult> ReadCellularLastConnectionResult(ILXTracker tracker) => (CellularUplinkResult)(await ReadCellular(tracker, StatusType.CellularLastConnectionResult))[0];

        /// <summary>
        /// The enterprise information, kept in the tracker's device information cache like the
        /// basic service's.
        /// </summary>
        public async Task<DeviceInformation> GetDeviceInformation(ILXTracker tracker)
        {
            // Trackers that do not implement the cache interface give null here, so they are read
            // again on every call.
            var deviceInfoCache = tracker as ITrackerDeviceInformationChache;
            if (deviceInfoCache?.CachedDeviceInformation != null)
                return deviceInfoCache.CachedDeviceInformation;

            // Reached only when nothing is cached, and it costs five status reads.
            var deviceInformation = await ReadAllDeviceInformation(tracker);
            // The enterprise record is stored as the base DeviceInformation, so later calls return
            // it without touching the tracker.
            if (deviceInfoCache != null)
                deviceInfoCache.CachedDeviceInformation = deviceInformation;
            return deviceInformation;
        }

        /// <summary>
        /// The command goes as one auth command frame: AES-256 of [command code (UInt16), UTF-8
        /// text] zero-padded to whole blocks under the session's encrypt key, then the first 16
        /// bytes of its HMAC-SHA256 under the sign key. The tracker notifies the reply as
        /// [command code, UTF-8 output] encrypted the same way; its lines are returned.
        /// </summary>
        public async Task<string[]> SendConsoleCommand(ILXTracker tracker, string command)
        {
            // The keys are fetched before the frame is built. On a tracker with no cached keys,
            // that fetch reads the tracker's public key in its own IO sequence.
            var config = _nativeImplement.ConstantsConfig;
            var aes = _nativeImplement.AuthHelper.AES256;
            var (encryptKey, signKey) = await GetSessionKeys(tracker);

            var text = Encoding.UTF8.GetBytes(command);
            // The two-byte code plus the text is rounded up to whole 16-byte blocks: a 20-byte
            // command needs 22 bytes and gets 32, and an empty one gets 16. The unused tail stays
            // zero.
            var plain = new byte[(text.Length + 2 + 15) / 16 * 16];
            // The code is written in host byte order, which is the little-endian UInt16 on
            // little-endian hosts.
            BitConverter.GetBytes((ushort)AuthCommandEnum.ConsoleCommand).CopyTo(plain, 0);
            text.CopyTo(plain, 2);
            var cipher = aes.Encrypt(plain, encryptKey);
            // The frame is the ciphertext followed by a 16-byte truncated tag, for example 32 + 16
            // = 48 bytes. The tag is computed over the ciphertext, not the plain text.
            var frame = cipher.Concat(HMACSHA256.HashData(signKey, cipher).Take(16)).ToArray();

            // The write and the wait for its notification run as one IO sequence, so no other
            // sequence's traffic can fall between them.
            var reply = await IOScheduler.RunIoSequence(io =>
                io.WriteWithNotifyAPITemplate(tracker, config.AUTH_COMMAND_CBC, frame, config.InfoAPITimeOutInSeconds));
            // A null result from the notify template is the only case treated as no answer.
            if (reply == null)
                throw new TimeoutException("The tracker did not answer the console command");

            // The reply is decrypted under the same encrypt key. No tag on the reply is checked
            // here.
            var output = aes.Decrypt(reply, encryptKey);
            // The first two bytes, the echoed command code, are skipped, and the zero padding is
            // trimmed. The text is split on '\n' only, so "ok\nready" gives two lines and a "\r\n"
            // ending keeps its '\r'.
            return Encoding.UTF8.GetString(output, 2, output.Length - 2).TrimEnd('\0').Split('\n');
        }

        /// <summary>
        /// The tracker gives its P-256 public key (X then Y, 64 bytes) when the auth command
        /// characteristic is read. ECDH with the phone's private key for the tracker's kind (LX or
        /// LoT) gives the shared secret, and SHA-256 of the secret followed by 1 or 2 gives the
        /// encrypt and sign keys, cached on the tracker for later commands.
        /// </summary>
        async Task<(byte[], byte[])> GetSessionKeys(ILXTracker tracker)
        {
            // Only the encrypt key is tested. When it is cached, the sign key is returned from the
            // cache alongside it.
            var keyCache = tracker as ITrackerDeviceAuthSessionKeyCache;
            if (keyCache?.CachedCommandEncryptKey != null)
                return (keyCache.CachedCommandEncryptKey, keyCache.CachedCommandSignKey);

            var config = _nativeImplement.ConstantsConfig;
            // Reading the auth command characteristic yields the tracker's public key.
            var trackerKey = await IOScheduler.RunIoSequence(io =>
                io.ReadBytesAPITemplate(tracker, config.AUTH_COMMAND_CBC, config.InfoAPITimeOutInSeconds));
            // Exactly 64 bytes are accepted: an uncompressed P-256 point without a prefix byte.
            if (trackerKey == null || trackerKey.Length != 64)
                throw new InvalidOperationException("The tracker did not give its public key");

            var curve = ECCurve.NamedCurves.nistP256;
            // The phone's private scalar depends on whether the tracker is an LX device or a LoT
            // device; a wrong choice gives keys the tracker will not match.
            var privateKey = tracker.IsLxDevice() ? config.LXAuthCommandECDHPrivateKey : config.LotAuthCommandECDHPrivateKey;
            using var phone = ECDiffieHellman.Create(new ECParameters { Curve = curve, D = privateKey });
            // X is bytes 0 to 31 and Y is bytes 32 to 63 of the key read above.
            using var peer = ECDiffieHellman.Create(new ECParameters { Curve = curve, Q = new ECPoint { X = trackerKey[..32], Y = trackerKey[32..] } });
            // DeriveKeyFromHash returns SHA-256 of the shared secret followed by the appended
            // byte, so each key is 32 bytes, the size AES-256 and the HMAC key use here.
            var encryptKey = phone.DeriveKeyFromHash(peer.PublicKey, HashAlgorithmName.SHA256, null, new byte[] { 1 });
            var signKey = phone.DeriveKeyFromHash(peer.PublicKey, HashAlgorithmName.SHA256, null, new byte[] { 2 });
            // Without a cache the exchange runs again before every console command.
            keyCache?.CacheKeys(encryptKey, signKey);
            return (encryptKey, signKey);
        }

        /// <summary>
        /// The payload of the decoded status read, whatever its result code.
        /// </summary>
        async Task<byte[]> ReadPayload(ILXTracker tracker, StatusType type) => (await ReadStatusTypeValue(tracker, type)).Payload;

        async Task<string> ReadText(ILXTracker tracker, StatusType type) => Text(await ReadPayload(tracker, type));

        /// <summary>
        /// The unsigned value is taken as whole seconds.
        /// </summary>
        async Task<TimeSpan> ReadDuration(ILXTracker tracker, StatusType type) => TimeSpan.FromSeconds(await ReadUIntStatusValue(tracker, type));

        /// <summary>
        /// The histogram comes from the base class and only its Unit is set here, on the same
        /// object that is returned.
        /// </summary>
        async Task<Histogram> ReadHistogram(ILXTracker tracker, StatusType type, string unit)
        {
            var histogram = await ReadStatusHistogram(tracker, type);
            histogram.Unit = unit;
            return histogram;
        }

        /// <summary>
        /// Used for writes whose callers expect no result: any status other than Success becomes an
        /// exception naming the status type and the result.
        /// </summary>
        async Task Write(ILXTracker tracker, StatusType type, byte[] payload)
        {
            var result = await WriteStatusTypeValue(tracker, type, payload);
            if (result.Result != StatusResult.Success)
                throw new InvalidOperationException($"The tracker refused {type}: {result.Result}");
        }

        /// <summary>
        /// The cellular module's values: [type] written to the CatM1 status stack, which notifies
        /// [type, result, payload] as the status characteristic does.
        /// </summary>
        async Task<byte[]> ReadCellular(ILXTracker tracker, StatusType type)
        {
            // The status type is sent as a single byte, so the type's value must fit in 0 to 255.
            var config = _nativeImplement.ConstantsConfig;
            var value = await IOScheduler.RunIoSequence(io =>
                io.WriteWithNotifyAPITemplate(tracker, config.CATM1_STATUS_STACK_CBC, new[] { (byte)type }, config.InfoAPITimeOutInSeconds));
            // A missing notification or an undecodable one gives DecodeFailureResult's payload
            // instead of throwing, so callers receive bytes either way.
            return value != null && StatusReadResult.TryDecodeRawValue(value, out var result) ? result.Payload : StatusReadResult.DecodeFailureResult.Payload;
        }

        /// <summary>
        /// Trailing NULs are trimmed, so a fixed-width, zero-filled field reads as its text alone.
        /// </summary>
        static string Text(byte[] payload) => Encoding.UTF8.GetString(payload).TrimEnd('\0');
    }
}
