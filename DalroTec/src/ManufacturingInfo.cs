/*
 * Parses a tracker's manufacturer advertising bytes into battery, button, MAC, version, type and
 * error fields. Generate takes one of two shapes: an 8-byte payload starting 0x5D 0x00 yields only
 * the OTA flag and old MAC, while any payload of 10 or more bytes is decoded in full. Anything
 * else, including null, returns null.
 */
using System;
using System.Linq;

namespace DalroTec
{
	public class ManufacturingInfo
	{
		public int BatteryLevel { get; set; }
		public int ButtonPresses { get; set; }
		public string MacAddress { get; set; }
		public string Version { get; set; }
		public bool IsOTAMode { get; set; }
		public string OldMacAddress { get; set; }
		/// <summary>
		/// Type of tracker.
		/// </summary>
		public TrackerType TrackerType { get; set; }
		public TrackerErrorFlags ErrorFlags { get; set; }
		public byte[] AdvertisingData { get; set; }

		public static ManufacturingInfo Generate(byte[] bytesArray)
		{
			if (bytesArray == null)
				return null;

			if (bytesArray.Length == 8 && bytesArray[0] == 0x5D && bytesArray[1] == 0x00)
			{
				byte[] macAddr = new byte[6];
				Array.Copy(bytesArray, 2, macAddr, 0, 6);
				string oldMacAddr = BitConverter.ToString(macAddr).Replace("-", ":");

				return new ManufacturingInfo
				{
					IsOTAMode = true,
					OldMacAddress = oldMacAddr
				};
			}
			else if (bytesArray.Length >= 10)
			{
				// Byte 2 packs the version in its low five bits and the type in its top three:
				// 0x43 gives "v3" and type 2.
				string version = $"v{Convert.ToInt16(bytesArray[2] & 0x1F)}";
				var type = (TrackerType) (byte)(bytesArray[2] >> 5);

				byte[] manId = new byte[2];
				Array.Copy(bytesArray, 0, manId, 0, 2);                 // 0x5D01	
				Array.Reverse(manId);
				var id = BitConverter.ToString(manId).Replace("-", string.Empty);
				// The first two bytes are reversed before hex formatting, so bytes 45 01 become
				// "0145" and force CATM1 whatever byte 2 said.
				if (id == "0145")
				{
					type = TrackerType.CATM1;
				}
				else if (!Enum.GetValues(typeof(TrackerType)).Cast<TrackerType>().Contains(type))
				{
					type = TrackerType.BluetoothTracker;
				}
				byte[] macAddr = new byte[6];
				Array.Copy(bytesArray, 3, macAddr, 0, 6);
				Array.Reverse(macAddr);
				string strMacAddr = BitConverter.ToString(macAddr).Replace("-", ":");
				// Byte 9 holds button presses in bits 1 to 3 and battery in its top four bits:
				// 0xA6 gives 3 presses and battery 10, on a 0 to 15 scale.
				int buttonPresses = Convert.ToInt16((bytesArray[9] >> 1) & 0x07);
				int battery = Convert.ToInt16(bytesArray[9] >> 4);       // 100 /16 = 06,25 r = 4  bin4bits(4) =1000;
				var advertisingData = new byte[bytesArray.Length];
				Array.Copy(bytesArray, advertisingData, bytesArray.Length);
				// An 11th byte, when present, supplies the error flags; a 10-byte payload gets
				// none set.
				TrackerErrorFlags trackerErrFlags = (TrackerErrorFlags)(byte) (bytesArray.Length >= 11 ? bytesArray[10] : 0x00);
				return new ManufacturingInfo
				{
					Version = version,
					BatteryLevel = battery,
					ButtonPresses = buttonPresses,
					MacAddress = strMacAddr,
					TrackerType = type,
					AdvertisingData = advertisingData,
					ErrorFlags = trackerErrFlags
				};
			}
			else return null;
		}


	}
}
