/*
 * Reads one full byte and stores it as advertisement flags, without checking it against the named
 * flag values.
 */
using DalroTec.BarrisCentral.Utilities;
using DalroTec.BarrisCentral.BleTypes;
using System;

namespace DalroTec.DorbeviaCentral.BleTypes
{
    public class FlagDataElement : GenericDataElement
    {
        public LxBleAdvert.FlagsEnum Flags;

        public FlagDataElement(BitStream stream)
        {
            Type = DataTypeEnum.Flags;

            Flags = (LxBleAdvert.FlagsEnum)stream.ReadValue(8);
        }

    }
}
