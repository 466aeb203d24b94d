/*
 * Consumes one bit and then always throws NotSupportedException, so no luminosity element is ever
 * built.
 */
using DalroTec.BarrisCentral.Utilities;
using System;

namespace DalroTec.DorbeviaCentral.BleTypes
{
    public class LuminosityDataElement : GenericDataElement
    {
        public LuminosityDataElement(BitStream stream)
        {
            Type = DataTypeEnum.Luminosity;

            stream.ReadValue(1);   // one unused bit

            throw new NotSupportedException("Luminosity data is not supported.");
        }
    }
}
