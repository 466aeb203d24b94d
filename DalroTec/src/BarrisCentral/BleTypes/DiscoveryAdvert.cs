/*
 * Parses a discovery advert from a stream already past the header and revision. Fixed fields come
 * first: user event count, address, battery and a variable-length device type. After them, tagged
 * optional fields fill LX_UID, Flags or Version until a None tag or the end of data; a field whose
 * tag never appears stays null.
 */
using System;
using System.Net;
using DalroTec.BarrisCentral.Utilities;

namespace DalroTec.BarrisCentral.BleTypes
{
	public class DiscoveryAdvert : LxBleAdvert
	{
		private const int UserEventBitCount = 3;
		private const int DeviceTypeFixedBitCount = 6;
		private const int DiscoveryTypeFixedBitCount = 3;
		private const int VersionMajorFixedBitCount = 3;
		private const int VersionNonMajorFixedBitCount = 5;

		public enum DiscoveryType
		{
			None,
			Flags,
			LX_UID,
			Version,
		}

		public int UserEventCount;
		public DeviceTypeEnum DeviceType;
		public string LX_UID;
		public FlagsEnum? Flags;
		public string Version;

		public DiscoveryAdvert(BitStream stream)
		{
			Revision = RevisionEnum.LX_Discovery;
			UserEventCount = (int)stream.ReadValue(UserEventBitCount);
			BleAddress = HexParser.BytesToAddress(stream.ReadBlock(BleAddressBitCount), true);
			// The 4-bit raw level is scaled against its maximum of 15: raw 15 gives 100, raw 6
			// gives 40.
			BatteryLevel = (float)(stream.ReadValue(BatteryLevelBitCount) * 100) / ((1 << BatteryLevelBitCount) - 1);
			DeviceType = (DeviceTypeEnum)stream.ReadVariableValue(DeviceTypeFixedBitCount);

			// A tag value outside the named cases matches no branch, so the next tag is read
			// straight after it.
			while (stream.TryReadVariableValue(DiscoveryTypeFixedBitCount, out ulong discoveryType))
			{
				if ((DiscoveryType)discoveryType == DiscoveryType.None)
				{
					break;
				}
				else if ((DiscoveryType)discoveryType == DiscoveryType.LX_UID)
				{
					// Reads 64 bits, reverses their byte order on a little-endian host, then
					// formats them as 16 uppercase hex digits.
					LX_UID = (IPAddress.HostToNetworkOrder((long)stream.ReadValue(8*8)).ToString("X16"));
				}
				else if ((DiscoveryType)discoveryType == DiscoveryType.Flags)
				{
					Flags = (FlagsEnum)stream.ReadValue(8);
				}
				else if ((DiscoveryType)discoveryType == DiscoveryType.Version)
				{
					Version = stream.ReadVariableValue(VersionMajorFixedBitCount) + "";
					// Each present element is appended after a dot: major 1, then elements 2 and
					// 5, gives "1.2.5".
					while (stream.TryReadBitListVariableValue(VersionNonMajorFixedBitCount, out ulong? version) && version != null)
					{
						Version += $".{version}";
					}
				}
			}
		}
	}
}
