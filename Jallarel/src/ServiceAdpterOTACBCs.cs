using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalroTec;

namespace Jallarel
{
    /// <summary>
    /// Firmware update through the tracker's DFU service: the Realtek one (ELTERA_LOT_UUID_OTA) or
    /// the Zangor one, as tracker.OtaProfile says. Both take the same commands on their control
    /// point, each answered by a notification [0x10, opcode, status (1 = success), values...];
    /// the image goes in writes without response on the data characteristic.
    /// </summary>
    public class ServiceAdpterOTACBCs : ILXTrackerOTAService
    {
        const byte START_DFU = 0x01;
        const byte RECEIVE_FW_IMAGE = 0x02;
        const byte VALIDATE_FW = 0x03;
        const byte ACTIVE_IMAGE_AND_RESET = 0x04;
        const byte RESET_SYSTEM = 0x05;
        const byte REPORT_IMAGE_INFO = 0x06;
        const byte RESPONSE = 0x10;
        const byte STATUS_SUCCESS = 0x01;

        /// <summary>
        /// The firmware file starts with a 16-byte header, one AES block: offset, signature,
        /// image version and CRC16 (UInt16 each), image length and reserved (Int32 each).
        /// </summary>
        const int HEADER_LENGTH = 16;

        readonly ILXEnterpriseTrackerInfoService _enterpriseTrackerInfoService;
        ILXTrackerServiceWithDelegate _nativeImplement;
        TaskCompletionSource<byte[]> _controlReply;
        TaskCompletionSource<bool> _dataWritten;
        string _controlCbc;
        string _dataCbc;

        public ServiceAdpterOTACBCs(ILXEnterpriseTrackerInfoService enterpriseTrackerInfoService)
        {
            _enterpriseTrackerInfoService = enterpriseTrackerInfoService;
        }

        internal ILXTrackerServiceWithDelegate NativeImplement
        {
            get => _nativeImplement;
            set
            {
                if (_nativeImplement != null)
                {
                    _nativeImplement.DidReadValueFromTracker -= NativeImplement_DidReadValueFromTracker;
                    _nativeImplement.DidWriteValueFromTracker -= NativeImplement_DidWriteValueFromTracker;
                }
                _nativeImplement = value;
                if (_nativeImplement != null)
                {
                    _nativeImplement.DidReadValueFromTracker += NativeImplement_DidReadValueFromTracker;
                    _nativeImplement.DidWriteValueFromTracker += NativeImplement_DidWriteValueFromTracker;
                }
            }
        }

        public Action<ILXTracker, LXTrackerOTASteps, string> OnOTAUpdate { private get; set; }

        public Action<ILXTracker, LXTrackerOTASteps, string> OnOTAFail { private get; set; }

        public Action<int, int> OnSendingImageProgress { private get; set; }

        /// <summary>
        /// Runs the steps in order, reporting each one done through OnOTAUpdate. The first that
        /// fails is reported through OnOTAFail and ends the update with false. A signal weaker
        /// than MinimumOtaRssi throws PreOtaChecksFailedException before anything is sent.
        /// </summary>
        public async Task<bool> StartOTA(ILXTracker tracker, Stream fileStream)
        {
            var config = _nativeImplement.ConstantsConfig;
            if (tracker.Rssi < config.MinimumOtaRssi)
                throw new PreOtaChecksFailedException($"Device RSSI {tracker.Rssi} is below the minimum {config.MinimumOtaRssi} required to perform an OTA");

            var realtek = tracker.OtaProfile != OtaProfile.ZangorDfuProfile;
            var service = realtek ? config.ELTERA_LOT_UUID_OTA : config.ZANGOR_DFU_SERVICE_UUID;
            _controlCbc = realtek ? config.ELTERA_LOT_OTA_WRITE_WITHRESPONSE_CBC : config.ZANGOR_DFU_CONTROL_CBC;
            _dataCbc = realtek ? config.ELTERA_LOT_OTA_WRITE_CBC : config.ZANGOR_DFU_DATA_CBC;

            var step = LXTrackerOTASteps.LoadFirmwareFile;
            try
            {
                var file = LoadFirmwareFile(fileStream);
                OnOTAUpdate?.Invoke(tracker, step, file.ToString());

                step = LXTrackerOTASteps.GetImageInfo;
                if (!_nativeImplement.EnableNotification(tracker, service, _controlCbc, true))
                    throw new IOException("Notifications from the DFU control point could not be enabled");
                var signature = BitConverter.GetBytes((ushort)file.Signature);
                var reply = await SendControl(tracker, service, new[] { REPORT_IMAGE_INFO }.Concat(signature).ToArray(), true);
                var imageInfo = new ImageInfo { OriginalFWVersion = BitConverter.ToUInt16(reply, 3), ImageUpdateOffset = BitConverter.ToInt32(reply, 5) };
                OnOTAUpdate?.Invoke(tracker, step, imageInfo.ToString());

                // The Realtek service takes the header encrypted with the OTA key.
                step = LXTrackerOTASteps.StartDFU;
                var header = file.RawData.Take(HEADER_LENGTH).ToArray();
                if (realtek)
                    header = _nativeImplement.AuthHelper.AES256.Encrypt(header, config.ELTERA_LOT_OTA_KEY.ToByteArray());
                await SendControl(tracker, service, new[] { START_DFU }.Concat(header).ToArray(), true);
                OnOTAUpdate?.Invoke(tracker, step, "DFU started");

                // The tracker answers once the whole image has arrived.
                step = LXTrackerOTASteps.ReceiveFWImage;
                var image = file.RawData.Skip(HEADER_LENGTH).ToArray();
                var offset = Math.Min(imageInfo.ImageUpdateOffset, image.Length);
                var received = SendControl(tracker, service, new[] { RECEIVE_FW_IMAGE }.Concat(signature).Concat(BitConverter.GetBytes(offset)).ToArray(), true);
                while (offset < image.Length)
                {
                    var chunk = image.Skip(offset).Take(_nativeImplement.MaxCharacteristicWriteLength).ToArray();
                    await SendData(tracker, service, chunk);
                    offset += chunk.Length;
                    OnSendingImageProgress?.Invoke(offset, image.Length);
                }
                await received;
                OnOTAUpdate?.Invoke(tracker, step, $"{image.Length} bytes sent");

                step = LXTrackerOTASteps.ValidateFW;
                await SendControl(tracker, service, new[] { VALIDATE_FW }.Concat(signature).ToArray(), true);
                OnOTAUpdate?.Invoke(tracker, step, "Image valid");

                step = LXTrackerOTASteps.ActiveImageAndReset;
                await SendControl(tracker, service, new[] { ACTIVE_IMAGE_AND_RESET }, false);
                OnOTAUpdate?.Invoke(tracker, step, "Image activated, tracker resetting");
                return true;
            }
            catch (Exception e)
            {
                OnOTAFail?.Invoke(tracker, step, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The header values, with RawData holding the whole file. A file whose image length
        /// differs from the header's is refused.
        /// </summary>
        FirmwareFileInfo LoadFirmwareFile(Stream fileStream)
        {
            var data = new MemoryStream();
            fileStream.CopyTo(data);
            var raw = data.ToArray();
            if (raw.Length < HEADER_LENGTH)
                throw new InvalidDataException("The firmware file is shorter than its header");

            var file = new FirmwareFileInfo
            {
                Offset = BitConverter.ToUInt16(raw, 0),
                Signature = BitConverter.ToUInt16(raw, 2),
                ImageVersion = BitConverter.ToUInt16(raw, 4),
                CRC16 = BitConverter.ToUInt16(raw, 6),
                ImageLength = BitConverter.ToInt32(raw, 8),
                Reserved = BitConverter.ToInt32(raw, 12),
                RawData = raw
            };
            if (file.ImageLength != raw.Length - HEADER_LENGTH)
                throw new InvalidDataException($"The firmware file holds {raw.Length - HEADER_LENGTH} image bytes, its header says {file.ImageLength}");
            return file;
        }

        /// <summary>
        /// Writes a command to the control point and, when an answer is expected, waits for it and
        /// throws unless it reports success.
        /// </summary>
        async Task<byte[]> SendControl(ILXTracker tracker, string service, byte[] command, bool answered)
        {
            var reply = _controlReply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!_nativeImplement.WriteData(tracker, command, service, _controlCbc, true))
                throw new IOException($"Writing DFU command {command[0]} failed");
            if (!answered)
                return null;

            var value = await reply.Task.Timeout(TimeSpan.FromSeconds(_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds),
                $"No answer to DFU command {command[0]}");
            if (value.Length < 3 || value[0] != RESPONSE || value[1] != command[0] || value[2] != STATUS_SUCCESS)
                throw new InvalidOperationException($"DFU command {command[0]} failed: {BitConverter.ToString(value)}");
            return value;
        }

        async Task SendData(ILXTracker tracker, string service, byte[] chunk)
        {
            var written = _dataWritten = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!_nativeImplement.WriteData(tracker, chunk, service, _dataCbc, false))
                throw new IOException("Writing the image failed");
            await written.Task.Timeout(TimeSpan.FromSeconds(_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds), "Image write not confirmed");
        }

        void NativeImplement_DidReadValueFromTracker(string uuid, byte[] data)
        {
            if (_controlCbc != null && Guid.Parse(uuid) == Guid.Parse(_controlCbc))
                _controlReply?.TrySetResult(data);
        }

        void NativeImplement_DidWriteValueFromTracker(string uuid, byte[] data)
        {
            if (_dataCbc != null && Guid.Parse(uuid) == Guid.Parse(_dataCbc))
                _dataWritten?.TrySetResult(true);
        }

        /// <summary>
        /// Asks the DFU service to restart the tracker; true when the command was written.
        /// </summary>
        public bool ResetSystem(ILXTracker tracker)
        {
            var config = _nativeImplement.ConstantsConfig;
            var realtek = tracker.OtaProfile != OtaProfile.ZangorDfuProfile;
            return _nativeImplement.WriteData(tracker, new[] { RESET_SYSTEM },
                realtek ? config.ELTERA_LOT_UUID_OTA : config.ZANGOR_DFU_SERVICE_UUID,
                realtek ? config.ELTERA_LOT_OTA_WRITE_WITHRESPONSE_CBC : config.ZANGOR_DFU_CONTROL_CBC, true);
        }

        /// <summary>
        /// Dotted parts compare as numbers, a missing part counting as 0: "1.10" is newer than
        /// "1.9.5", and "1.2" equals "1.2.0".
        /// </summary>
        public bool IsNewerVersion(string currentVersion, string newVersion)
        {
            var current = VersionParts(currentVersion);
            var next = VersionParts(newVersion);
            for (int i = 0; i < Math.Max(current.Length, next.Length); i++)
            {
                var c = i < current.Length ? current[i] : 0;
                var n = i < next.Length ? next[i] : 0;
                if (c != n)
                    return n > c;
            }
            return false;
        }

        static int[] VersionParts(string version) =>
            version.Split('.').Select(part => int.TryParse(part, out var number) ? number : 0).ToArray();

        public void Dispose()
        {
            NativeImplement = null;
        }
    }
}
