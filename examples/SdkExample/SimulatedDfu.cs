using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using AndroidStub;
using DalroTec;

namespace SdkExample
{
    /// <summary>
    /// A tracker's DFU service, as its firmware runs it: the Realtek one, whose start command
    /// carries the image header encrypted with the OTA key, or the Zangor one. It answers the
    /// control point with [0x10, opcode, status], takes the image in data writes, checks it against
    /// the header's CRC16 and restarts on the new version when told to activate it.
    /// </summary>
    public class SimulatedDfu
    {
        private const byte Success = 0x01, CrcError = 0x05;

        private readonly BleDevice _device;
        private readonly byte[] _otaKey;
        private readonly string _control;
        private readonly string _data;
        private readonly List<byte> _image = new List<byte>();
        private byte[] _header = new byte[16];

        /// <summary>The Realtek service when an OTA key (hex) is given, else the Zangor one.</summary>
        public SimulatedDfu(BleDevice device, ILXTrackerConstants c, int version, string otaKey = null)
        {
            _device = device;
            _otaKey = otaKey?.ToByteArray();
            var service = otaKey != null ? c.ELTERA_LOT_UUID_OTA : c.ZANGOR_DFU_SERVICE_UUID;
            _control = otaKey != null ? c.ELTERA_LOT_OTA_WRITE_WITHRESPONSE_CBC : c.ZANGOR_DFU_CONTROL_CBC;
            _data = otaKey != null ? c.ELTERA_LOT_OTA_WRITE_CBC : c.ZANGOR_DFU_DATA_CBC;
            Version = version;
            device.Characteristic(service, _control, notify: true).Characteristic(service, _data);
            var written = device.OnWrite;
            device.OnWrite = (characteristic, value) =>
            {
                written?.Invoke(characteristic, value);
                Written(characteristic, value);
            };
        }

        /// <summary>The firmware version the tracker runs.</summary>
        public int Version { get; private set; }

        /// <summary>
        /// A firmware file: the 16-byte header (offset, signature, version, CRC16 of the image,
        /// image length, reserved) followed by the image.
        /// </summary>
        public static byte[] FirmwareFile(int version, byte[] image, int signature = 0x2A)
        {
            var header = new List<byte>();
            foreach (var field in new[] { 0, signature, version, image.Crc_Do_Block_u8() })
                header.AddRange(BitConverter.GetBytes((ushort)field));
            header.AddRange(BitConverter.GetBytes(image.Length));
            header.AddRange(new byte[4]);
            return header.Concat(image).ToArray();
        }

        private void Written(string characteristic, byte[] value)
        {
            if (Guid.Parse(characteristic) == Guid.Parse(_data))
            {
                _image.AddRange(value);
                if (_image.Count == BitConverter.ToInt32(_header, 8)) Answer(0x02, Success);
            }
            else if (Guid.Parse(characteristic) == Guid.Parse(_control))
            {
                switch (value[0])
                {
                    case 0x06: // image info: the running version and how much of the image is here
                        Answer(0x06, Success, BitConverter.GetBytes((ushort)Version).Concat(BitConverter.GetBytes(_image.Count)).ToArray());
                        break;
                    case 0x01: // start DFU with the header
                        _header = _otaKey == null ? value[1..] : Decrypt(value[1..]);
                        Answer(0x01, Success);
                        break;
                    case 0x02: // receive the image from the offset given
                        _image.RemoveRange(BitConverter.ToInt32(value, 3), _image.Count - BitConverter.ToInt32(value, 3));
                        break;
                    case 0x03: // validate
                        Answer(0x03, _image.ToArray().Crc_Do_Block_u8() == BitConverter.ToUInt16(_header, 6) ? Success : CrcError);
                        break;
                    case 0x04: // activate the image and reset
                        Version = BitConverter.ToUInt16(_header, 4);
                        _image.Clear();
                        _device.Disconnect();
                        break;
                    case 0x05: // reset
                        _device.Disconnect();
                        break;
                }
            }
        }

        private byte[] Decrypt(byte[] block)
        {
            using var aes = Aes.Create();
            aes.Key = _otaKey;
            return aes.DecryptEcb(block, PaddingMode.None);
        }

        private void Answer(byte opcode, byte status, byte[] values = null)
        {
            _device.Notify(_control, new byte[] { 0x10, opcode, status }.Concat(values ?? new byte[0]).ToArray());
        }
    }
}
