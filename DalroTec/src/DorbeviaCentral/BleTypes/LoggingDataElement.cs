/*
 * Decodes a logging element: total and unsent log counts, each read with the variable-length
 * reader, followed by two single bits.
 */
using DalroTec.BarrisCentral.Utilities;
using System;

namespace DalroTec.DorbeviaCentral.BleTypes
{
    public class LoggingDataElement : GenericDataElement
    {
        private const int LogCountFixedBitCount = 18;

        public int? TotalLogCount;
        public int? UnsentLogCount;

        public LoggingDataElement(BitStream stream)
        {
            Type = DataTypeEnum.LoggingData;

            TotalLogCount = (int?)stream.ReadBitListVariableValue(LogCountFixedBitCount);
            UnsentLogCount = (int?)stream.ReadBitListVariableValue(LogCountFixedBitCount);

            // A set first bit signals extended data, which throws at once; the stream is then left
            // just past that bit, and the second bit is never read.
            if(stream.ReadValue(1) > 0)
            {
                throw new NotSupportedException("Extended logging data is not supported.");
            }
            stream.ReadValue(1);
        }

    }

}
