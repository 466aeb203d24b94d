using System;
using System.Text;

namespace DalroTec
{
	/// <summary>
	/// One Wi-Fi scan record from the tracker.
	/// </summary>
	public class WiFiGateway
	{
		public int Index { get; set; }
		public string BSSID { get; set; }
		public string SSID { get; set; }
		public int Channel { get; set; }
		public bool IsSecure { get; set; }
		public bool IsUsed { get; set; }
		public int Rssi { get; set; }

		/// <summary>
		/// Throws if bytes is null. Input shorter than 9 bytes returns null.
		/// </summary>
		public static WiFiGateway InitWithBytes(byte[] bytes)
		{
			WiFiGateway wifi = new WiFiGateway();
			if (bytes.Length < 9)
				return null;


			// 1st byte  is number
			// 2 ... 7 bytes - BSSID
			// 8 byte - channel
			// 9 byte - RSSI

			// 129 aa bb cc dd ee ff 33 91
			byte[] numBytes = { bytes[0] };
			wifi.Index = BytesHelper.GetIntValue(numBytes, 1);
			byte[] bssid = new byte[6];
			Array.Copy(bytes, 1, bssid, 0, 6);
			wifi.BSSID = BytesHelper.DisplayByteArray(bssid);

			// Byte 7 is packed: channel in bits 0 to 3, the secure flag in bits 4 and 5, and the
			// in-use flag in bits 6 and 7.
			wifi.Channel = Convert.ToInt16(bytes[7] & 0x0F);
			wifi.IsSecure = Convert.ToInt16((bytes[7] >> 4) & 0x03) != 0;
			wifi.IsUsed = Convert.ToInt16((bytes[7] >> 6)) != 0;
			// The RSSI byte is signed: a raw value of 0x91 is -111, as in the Nortenor parser.
			wifi.Rssi = Convert.ToInt16(bytes[8]) - 0x100;
			// Any bytes after the RSSI are the SSID. A 9-byte record yields an empty SSID.
			wifi.SSID = Encoding.UTF8.GetString(bytes, 9, bytes.Length - 9);
			return wifi;
		}

		/// <summary>
		/// Records arrive in chunks: odd indexes carry the BSSID data and even indexes carry only
		/// the SSID. A caller has to merge the pairs.
		/// </summary>
		public static WiFiGateway InitWithBytesForNortenor(byte[] bytes)
		{
			WiFiGateway wifi = new WiFiGateway();
			// An odd chunk reads up to bytes[8], so it needs 9 bytes.
			if (bytes.Length < 8 || (bytes[0] % 2 == 1 && bytes.Length < 9))
				return null;


			// 1st byte  is number
			// 2 ... 7 bytes - BSSID
			// 8 byte - channel
			// 9 byte - RSSI

			// *********************Firstly check it its odd or even number
			byte[] numBytes = { bytes[0] };
			wifi.Index = BytesHelper.GetIntValue(numBytes, 1);
			if (wifi.Index % 2 == 1) // Odd chuck is not containing SSID
			{
				// 129 aa bb cc dd ee ff 33 91
				byte[] bssid = new byte[6];
				Array.Copy(bytes, 1, bssid, 0, 6);
				wifi.BSSID = BytesHelper.DisplayByteArray(bssid);

				wifi.Channel = Convert.ToInt16(bytes[7] & 0x0F);
				wifi.IsSecure = Convert.ToInt16((bytes[7] >> 4) & 0x03) != 0;
				wifi.IsUsed = Convert.ToInt16((bytes[7] >> 6)) != 0;
				// A raw value of 0x91 becomes -111 here.
				wifi.Rssi = Convert.ToInt16(bytes[8]) - 0x100;
				wifi.SSID = Encoding.UTF8.GetString(bytes, 9, bytes.Length - 9);
			}
			else // Even chunk containing only SSID , no need to parse other details
			{
				wifi.SSID = Encoding.UTF8.GetString(bytes, 1, bytes.Length - 1);
			}

			return wifi;
		}
	}
}
