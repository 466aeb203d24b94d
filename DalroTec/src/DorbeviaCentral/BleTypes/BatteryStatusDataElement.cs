/*
 * Decodes a battery element: two 9-bit voltage codes (battery, then rail), a variable-length
 * charge status and one trailing bit, all read in that order. Each voltage is 1 V plus the code in
 * 10 mV steps, so codes 0–511 cover 1.00–6.11 V.
 */
using DalroTec.BarrisCentral.Utilities;
using System;

namespace DalroTec.DorbeviaCentral.BleTypes
{
    public class BatteryStatusDataElement : GenericDataElement
    {
        private const int VoltageFixedBitCount = 9;
        private const int ChargeStatusBitCount = 3;

        public enum ChargeStatusEnum
        {
            NotCharging = 0,
            Charging = 1,
            Charged = 2,

            NoBattery = 3,
            Error = 7
        }

        public ChargeStatusEnum? ChargeStatus;
        public float? BatteryVoltage_V;
        public float? RailVoltage_V;
       

        public BatteryStatusDataElement(BitStream stream)
        {
            Type = DataTypeEnum.BatteryStatus;

            ulong? raw;

            raw = stream.ReadBitListFixedValue(VoltageFixedBitCount);
            if(raw != null)
            {
                // Example: a raw value of 270 gives 1.0 + 2.70 = 3.70 V.
                BatteryVoltage_V = 1.0f + (float)raw / 100.0f;
            }

            raw = stream.ReadBitListFixedValue(VoltageFixedBitCount);
            if (raw != null)
            {
                RailVoltage_V = 1.0f + (float)raw / 100.0f;
            }
            
            raw = stream.ReadBitListVariableValue(ChargeStatusBitCount);        // allow this to be variable
            if(raw != null)
            {
                // The cast does not check the value, so codes with no named member, such as 5, are
                // stored as plain numbers.
                ChargeStatus = (ChargeStatusEnum)raw;
            }


            stream.ReadValue(1);   // unused bits

        }
    }
}
