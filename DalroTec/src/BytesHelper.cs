using System;
using System.Text;

namespace DalroTec
{
    /// <summary>
    /// Hex text, little-endian integers and the CRC-16 used by the tracker commands.
    /// </summary>
    public static class BytesHelper
    {
        /// <summary>
        /// Hex text, plain ("0A1B") or dash-separated ("0A-1B"), to bytes.
        /// </summary>
        public static byte[] ToByteArray(this string hex)
        {
            return Convert.FromHexString(hex.Replace("-", string.Empty));
        }

        /// <summary>
        /// Bytes as dash-separated upper-case hex, for example "00-11-22".
        /// </summary>
        public static string DisplayByteArray(this byte[] bytes)
        {
            return BitConverter.ToString(bytes);
        }

        /// <summary>
        /// The little-endian value of the first nBytes bytes.
        /// </summary>
        public static int GetIntValue(this byte[] bytes, int nBytes)
        {
            int value = 0;
            for (int i = Math.Min(nBytes, bytes.Length) - 1; i >= 0; i--)
                value = (value << 8) | bytes[i];
            return value;
        }

        /// <summary>
        /// CRC-16/CCITT (polynomial 0x1021, initial value 0xFFFF) over the whole block.
        /// </summary>
        public static ushort Crc_Do_Block_u8(this byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// The low nBytes bytes of value as hex text, least significant byte first.
        /// </summary>
        public static string ToLittleEndian(long value, int nBytes)
        {
            var text = new StringBuilder();
            for (int i = 0; i < nBytes; i++)
                text.Append(((value >> (8 * i)) & 0xFF).ToString("X2"));
            return text.ToString();
        }
    }
}
