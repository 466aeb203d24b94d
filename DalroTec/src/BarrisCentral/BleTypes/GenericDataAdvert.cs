/*
 * Decodes a generic-data advert: a 3-bit data index, the 48-bit address, a 4-bit battery level,
 * then data elements until no more can be built. The reads must stay in this order because each
 * one advances the same stream.
 */
using System.Collections.Generic;
using DalroTec.BarrisCentral.Utilities;
using DalroTec.DorbeviaCentral.BleTypes;

namespace DalroTec.BarrisCentral.BleTypes
{
	public class GenericDataAdvert : LxBleAdvert
	{
		private const int DataIndexBitCount = 3;

		public int DataIndex;
		public List<GenericDataElement> DataElements = new List<GenericDataElement>();

		public GenericDataAdvert(BitStream stream)
		{
			Revision = RevisionEnum.LX_GenericData;
			DataIndex = (int)stream.ReadValue(DataIndexBitCount);
			BleAddress = HexParser.BytesToAddress(stream.ReadBlock(BleAddressBitCount), true);
			// The 4-bit level is scaled to 0 to 100, so 15 gives 100.
			BatteryLevel = (float)(stream.ReadValue(BatteryLevelBitCount) * 100) / ((1 << BatteryLevelBitCount) - 1);

			// Collects elements until TryBuild fails or yields null.
			while (GenericDataElement.TryBuild(stream, out GenericDataElement dataElement) && dataElement != null)
			{
				DataElements.Add(dataElement);
			}
		}
	}
}
