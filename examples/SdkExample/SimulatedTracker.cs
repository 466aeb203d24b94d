using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using AndroidStub;
using DalroTec;
using Jallarel;

namespace SdkExample
{
    /// <summary>
    /// A tracker within the phone's reach: its GATT table on the phone's stand-in device, and what
    /// its firmware does with the SDK's writes. It answers the authentication challenge, carries
    /// out token commands and answers status requests.
    /// </summary>
    public class SimulatedTracker
    {
        private readonly ILXTrackerConstants _c;
        private readonly byte[] _projectKey;
        private readonly byte[] _deviceKey;
        private byte[] _token = RandomNumberGenerator.GetBytes(4);

        public SimulatedTracker(string mac, string name, ILXTrackerConstants constants, string projectKey, string deviceKey)
        {
            _c = constants;
            _projectKey = projectKey.ToByteArray();
            _deviceKey = deviceKey.ToByteArray();
            var service = constants.ELTERA_LOT_UUID_LX_0;
            Device = Phone.AddBleDevice(mac, name)
                .Characteristic(service, constants.ELTERA_LOT_AUTH_CBC, notify: true)
                .Characteristic(service, constants.ELTERA_LOT_SECURECOMMAND_CBC, _token)
                .Characteristic(service, constants.STATUS_CBC, notify: true)
                .Characteristic(service, constants.ELTERA_LOT_BUZZERTUNE_CBC, new byte[1], notify: true)
                .Characteristic(service, constants.ELTERA_LOT_BUZZERPERIOD_CBC, new byte[2])
                .Characteristic(service, constants.ELTERA_LOT_BUZZERPLAYCOUNT_CBC, new byte[4])
                .Characteristic(service, constants.ELTERA_LOT_BUZZERPLAYDURATION_CBC, new byte[4])
                .Characteristic(service, constants.ELTERA_LOT_BUTTONPRESS_CBC, new byte[4], notify: true)
                .Characteristic(service, constants.ELTERA_LOT_TOTALAWAKEDURATION_CBC, new byte[4])
                .Characteristic(service, constants.ELTERA_LOT_CONNECTIONCOUNT_CBC, new byte[4])
                .Characteristic(service, constants.ELTERA_LOT_TOTALCONNECTDURATION_CBC, new byte[4])
                .Characteristic(constants.DEVICE_INFO_SVC_UUID, constants.DEVICE_INFO_SERIAL_CBC)
                .Characteristic(constants.DEVICE_INFO_SVC_UUID, constants.DEVICE_INFO_HARDWARE_VERSION_CBC)
                .Characteristic(constants.DEVICE_INFO_SVC_UUID, constants.FIRMWARE_REVISION_CBC_UUID)
                .Characteristic(constants.BATTERY_INFO_SVC_UUID, constants.BATTERY_INFO_PERCENTAGE_CBC);
            Device.OnWrite = Written;
        }

        public BleDevice Device { get; }

        /// <summary>Status values by type: the payload the tracker answers a status request with.</summary>
        public Dictionary<StatusType, byte[]> Status { get; } = new Dictionary<StatusType, byte[]>();

        /// <summary>Token commands carried out (command index as hex, e.g. "0100" for OTA mode).</summary>
        public List<string> Commands { get; } = new List<string>();

        /// <summary>The user presses the button: the count goes up and is notified.</summary>
        public void PressButton()
        {
            var count = BitConverter.ToInt32(Device.Value(_c.ELTERA_LOT_BUTTONPRESS_CBC), 0) + 1;
            Device.Notify(_c.ELTERA_LOT_BUTTONPRESS_CBC, BitConverter.GetBytes(count));
        }

        private void Written(string characteristic, byte[] data)
        {
            if (Is(characteristic, _c.ELTERA_LOT_AUTH_CBC))
            {
                // The challenge holds 14 random bytes; the reply carries them back with their CRC.
                var reply = Aes(_projectKey).DecryptEcb(data, PaddingMode.None);
                BitConverter.GetBytes(reply.Take(14).ToArray().Crc_Do_Block_u8()).CopyTo(reply, 14);
                Device.Notify(characteristic, Aes(_deviceKey).EncryptEcb(reply, PaddingMode.None));
            }
            else if (Is(characteristic, _c.ELTERA_LOT_SECURECOMMAND_CBC))
            {
                // token (4) + command (2) + parameters (8) + CRC of those (2, low byte first)
                var command = Aes(_deviceKey).DecryptEcb(data, PaddingMode.None);
                if (BitConverter.ToUInt16(command, 14) == command.Take(14).ToArray().Crc_Do_Block_u8()
                    && command.Take(4).SequenceEqual(_token))
                {
                    lock (Commands) Commands.Add(Convert.ToHexString(command, 4, 2));
                    _token = RandomNumberGenerator.GetBytes(4);
                    Device.SetValue(characteristic, _token);
                }
            }
            else if (Is(characteristic, _c.STATUS_CBC))
            {
                var type = (StatusType)data[0];
                var answer = Status.TryGetValue(type, out var payload)
                    ? new[] { data[0], (byte)StatusResult.Success }.Concat(payload)
                    : new[] { data[0], (byte)StatusResult.NonSpecificFailure };
                Device.Notify(characteristic, answer.ToArray());
            }
        }

        private static bool Is(string uuid, string other) => Guid.Parse(uuid) == Guid.Parse(other);

        private static Aes Aes(byte[] key)
        {
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = key;
            return aes;
        }
    }
}
