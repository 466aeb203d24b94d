/*
 * Acts as the base type and factory for advertisement data elements. TryBuild reads a type code
 * and hands the same stream to the matching subclass constructor, which reads that element's own
 * fields, so repeated calls walk through the elements one by one. It returns false when the type
 * read fails or the code is None, and a caller can treat either case as the end.
 */
using System;
using DalroTec.BarrisCentral.Utilities;

namespace DalroTec.DorbeviaCentral.BleTypes
{
    public class GenericDataElement
    {
        const int DataTypeFixedBitCount = 5;
        /// <summary>
        /// Declaration order sets the numeric codes, from None = 0 to BatteryStatus = 6, so
        /// inserting or reordering members changes how elements decode.
        /// </summary>
        public enum DataTypeEnum
        {
            None,
            Flags,
            LoggingData,
            Environmental,
            Accelerometer,
            Luminosity,
            BatteryStatus,
        }


        public DataTypeEnum Type;

        public static bool TryBuild(BitStream stream, out GenericDataElement dataElement)
        {
            ulong dataType;
            if(stream.TryReadVariableValue(DataTypeFixedBitCount, out dataType))
            {
                DataTypeEnum dataTypeEnum = (DataTypeEnum)dataType;
                // Code 0 ends the sequence: the out value is null and the result is false, the
                // same as a failed read.
                if(dataTypeEnum == DataTypeEnum.None)
                {
                    dataElement = null;
                    return false;
                }
                else if(dataTypeEnum == DataTypeEnum.Flags)
                {
                    dataElement = new FlagDataElement(stream);
                }
                else if(dataTypeEnum == DataTypeEnum.LoggingData)
                {
                    dataElement = new LoggingDataElement(stream);
                }
                else if (dataTypeEnum == DataTypeEnum.Environmental)
                {
                    dataElement = new EnvironmentalDataElement(stream);
                }
                else if (dataTypeEnum == DataTypeEnum.Accelerometer)
                {
                    dataElement = new AccelerometerDataElement(stream);
                }
                else if (dataTypeEnum == DataTypeEnum.Luminosity)
                {
                    // The Luminosity constructor always throws NotSupportedException, so that
                    // exception propagates out of TryBuild.
                    dataElement = new LuminosityDataElement(stream);
                }
                else if (dataTypeEnum == DataTypeEnum.BatteryStatus)
                {
                    dataElement = new BatteryStatusDataElement(stream);
                }
                else
                {
                    // Codes 7 and above that fit the read throw instead of returning false, which
                    // stops the decode at that point.
                    throw new ArgumentException($"Bad DataType: {dataType}");
                }
                return true;
            }

            dataElement = null;
            return false;
        }
    }
}
