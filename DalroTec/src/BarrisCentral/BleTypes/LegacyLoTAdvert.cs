/*
 * Parses the legacy advert layout from a stream already past header and revision. The fixed fields
 * are read in wire order; the error flags, and after them the temperature, are read only while
 * bits remain.
 */
using DalroTec.BarrisCentral.Utilities;

namespace DalroTec.BarrisCentral.BleTypes
{
	public class LegacyLoTAdvert : LxBleAdvert
	{
		private const int DeviceTypeBitCountLegacy = 3;
		private const int NotifierBitCount = 1;
		private const int ButtonPressesBitCount = 3;
		private const int ErrorFlagsBitCount = 8;
		private const int CurrentTemperatureBitCountLegacy = 10;

		public DeviceTypeEnum DeviceType;
		public int ButtonPressCount;
		public byte? LegacyFlags;
		public float? LegacyTemperature_C;

		public LegacyLoTAdvert(bool noData, BitStream stream)
		{
			Revision = noData?RevisionEnum.LoT_NoData:RevisionEnum.LoT_TemperatureHumidity;
			DeviceType = (DeviceTypeEnum)stream.ReadValue(DeviceTypeBitCountLegacy);
			BleAddress = HexParser.BytesToAddress(stream.ReadBlock(BleAddressBitCount), true);
			// The notifier bit is read only to move the cursor past it.
			stream.ReadValue(NotifierBitCount);
			ButtonPressCount = (int)stream.ReadValue(ButtonPressesBitCount);
			BatteryLevel = (float)(stream.ReadValue(BatteryLevelBitCount) * 100) / ((1 << BatteryLevelBitCount) - 1);

			if (stream.TryReadValue(ErrorFlagsBitCount, out var flags))
			{
				LegacyFlags = (byte)flags;

				if (stream.TryReadValue(CurrentTemperatureBitCountLegacy, out var temperature))
				{
					// Raw units are tenths of a degree offset by 30: raw 550 gives 25.0, raw 0
					// gives -30.0.
					LegacyTemperature_C = (float)temperature / 10 - 30;
				}
			}

		}
	}
}
