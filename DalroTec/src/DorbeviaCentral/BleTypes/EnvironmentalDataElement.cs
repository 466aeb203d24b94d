/*
 * Decodes an environmental element by reading, in order, the current temperature, humidity, min
 * and max temperature offsets, pressure, air quality and one trailing bit. Min and max are stored
 * as offsets from the current temperature, so they stay null whenever the current temperature is
 * null. Each field stays null when its read yields null, but the read still happens, which keeps
 * later fields in their places.
 */
using DalroTec.BarrisCentral.Utilities;
using System;
using System.Linq;

namespace DalroTec.DorbeviaCentral.BleTypes
{
    public class EnvironmentalDataElement : GenericDataElement
    {
        public float? CurrentTemperature_C;
        public int? CurrentHumidity_rhp;
        public float? MinTemperature_C;
        public float? MaxTemperature_C;
        public double? AirPressure_kPa;
        public int? AirQuality_iaq;

        const int CurrentTemperatureBitCount = 10;
        const int HumidityBitCount = 7;
        const int MinMaxTemperatureFixedBitCount = 7;
        const int PressureFixedBitCount = 10;
        const int AirQualityBitCount = 7;

        /// <summary>
        /// Raw codes with special meaning: 1022 is stored as -100 °C and 1023 as 200 °C, in place
        /// of a decoded reading.
        /// </summary>
        const int TemperatureUnderflow = 1022;
        const int TemperatureOverflow = 1023;
        public EnvironmentalDataElement(BitStream stream)
        {
            Type = DataTypeEnum.Environmental;

            ulong? raw;

            raw = stream.ReadBitListFixedValue(CurrentTemperatureBitCount);

            if (raw != null)
            {
                if (raw == TemperatureUnderflow)
                {
                    CurrentTemperature_C = -100.0f;
                }
                else if(raw == TemperatureOverflow)
                {
                    CurrentTemperature_C = 200.0f;
                }
                else
                {
                    // Tenths of a degree offset by -30: a raw value of 523 gives 52.3 - 30 = 22.3
                    // °C, and ordinary codes 0–1021 cover -30.0 to 72.1 °C.
                    CurrentTemperature_C = (float)(raw) / 10.0f;
                    const float BaseTemperature = 30.0f;
                    CurrentTemperature_C = CurrentTemperature_C - BaseTemperature;
                }
            }

            // Stored directly as relative humidity with no scaling; seven bits allow 0–127.
            CurrentHumidity_rhp = (int?)stream.ReadBitListFixedValue(HumidityBitCount);


            raw = stream.ReadBitListVariableValue(MinMaxTemperatureFixedBitCount);
            if (CurrentTemperature_C != null && raw != null)
            {
                // Example: current 22.3 °C and a raw value of 15 give a minimum of 22.3 - 1.5 =
                // 20.8 °C; the maximum adds its offset in the same way.
                MinTemperature_C = CurrentTemperature_C - (float)(raw) / 10.0f;     // must add/subtract from current temperature
            }

            raw = stream.ReadBitListVariableValue(MinMaxTemperatureFixedBitCount);
            if (CurrentTemperature_C != null && raw != null)
            {
                MaxTemperature_C = CurrentTemperature_C + (float)(raw) / 10.0f;     // must add/subtract from current temperature
            }

            raw = stream.ReadBitListFixedValue(PressureFixedBitCount);
            if (raw != null)
            {
                const double BasePressure = 110.0f;
                // Pressure falls 0.02 kPa per step from 110: a raw value of 445 gives 110 - 8.9 =
                // 101.1 kPa, and 0–1023 covers 110 down to 89.54 kPa.
                AirPressure_kPa = BasePressure - ((double)raw * 0.02);
            }

            raw = stream.ReadBitListFixedValue(AirQualityBitCount);
            if (raw != null)
            {
                const ulong QualityResolution = 5;
                // Steps of 5, so seven bits give an index of 0–635.
                AirQuality_iaq = (int)((ulong)raw * QualityResolution);
            }

            stream.ReadValue(1);   // unused bits
        }
    }
}
