/*
 * Decodes one accelerometer element from a BitStream, reading fields in the order they are packed:
 * a 6-bit orientation code, a 5-bit magnitude code, a variable-length motion event count, two
 * 5-bit duration codes and one trailing bit. The orientation code becomes a unit-length direction
 * in x_g, y_g and z_g, which the magnitude then scales. Each read moves the stream forward, so
 * reordering or skipping a read shifts every later field. A null read leaves its field unset or
 * unscaled rather than failing.
 */
using DalroTec.BarrisCentral.Utilities;
using System;

namespace DalroTec.DorbeviaCentral.BleTypes
{
    public class AccelerometerDataElement : GenericDataElement
    {
        /// <summary>
        /// A 6-bit code gives 0–63: codes 0–5 lie on one axis, 6–29 split between two axes
        /// ("green"), and 30 and above spread over all three axes ("blue").
        /// </summary>
        private const int OrientationBitCount = 6;
        private const int MagnitudeBitCount = 5;                // this is array based, not sequential of fixed values

        /// <summary>
        /// Indexed by the 5-bit magnitude code, 0–31, which matches the 32 entries; each entry is
        /// divided by 1000 when it is applied, so code 1 scales the direction by 0.01578.
        /// </summary>
        private static readonly float[] MagnitudeLookup = new float[]
        {
            4.740f, 15.780f, 29.260f, 45.740f, 65.880f, 90.490f, 120.560f, 157.310f, 202.220f, 257.090f,
            324.150f, 406.100f, 506.230f, 628.600f, 778.140f, 960.860f, 1184.160f, 1457.030f, 1790.470f, 2197.940f,
            2695.860f, 3304.330f, 4047.870f, 4956.480f, 6066.810f, 7423.620f, 9081.650f, 11107.760f, 13583.660f, 16609.220f,
            20306.450f, 24824.460f
        };

        /// <summary>
        /// Passed to the variable-length reader that yields the motion event count.
        /// </summary>
        private const int MotionEventFixedBitCount = 18;

        private const int DurationBitCount = 5;
        /// <summary>
        /// Indexed by a 5-bit duration code, 0–31, and stored as seconds without scaling, so code 0
        /// gives 14.18 and code 31 gives 119971.25.
        /// </summary>
        private static readonly float[] DurationLookup = new float[]
        {
            14.180f, 47.650f, 89.290f, 141.100f, 205.570f, 285.800f, 385.630f, 509.840f, 664.410f, 856.740f,
            1096.050f, 1393.840f, 1764.380f, 2225.460f, 2799.180f, 3513.080f, 4401.390f, 5506.740f, 6882.150f, 8593.600f,
            10723.180f, 13373.070f, 16670.380f, 20773.290f, 25878.620f, 32231.280f, 40136.03f, 49972.07f, 62211.24f, 77440.69f,
            96391.000f, 119971.250f
        };



        /// <summary>
        /// Hold the direction from OrientationLookup multiplied by the magnitude; if the magnitude
        /// code is null or out of range, they keep the bare unit direction.
        /// </summary>
        public float x_g;
        public float y_g;
        public float z_g;
        /// <summary>
        /// Null when the matching read yields null; the two duration fields also stay null when the
        /// code falls outside the table.
        /// </summary>
        public int? MotionEventCount;
        public float? TimeInMotion_s;   // time in allowed onTime
        public float? TimeNoMotion_s;   // time in allowed onTime

        /// <summary>
        /// Green pairs satisfy 0.866025² + 0.5² = 1, and blue triples satisfy 0.773624² + 2 ×
        /// 0.448055² ≈ 1, so every orientation is a unit vector.
        /// </summary>
        const float GreenPrimary = 0.866025f;
        const float GreenSecondary = 0.5f;
        const float BluePrimary = 0.773624f;
        const float BlueSecondary = 0.448055f;  // trig slope to keep min max similar to others


        public AccelerometerDataElement(BitStream stream)
        {
            Type = DataTypeEnum.Accelerometer;

            ulong? raw;

            raw = stream.ReadBitListFixedValue(OrientationBitCount);
            // Runs before the magnitude read because it resets all three components, which would
            // wipe out any scaling done first.
            OrientationLookup(raw);

            raw = stream.ReadBitListFixedValue(MagnitudeBitCount);

            if(raw != null && (uint)raw < MagnitudeLookup.Length)
            {
                // Example: orientation 0 gives x_g = 1, and magnitude code 3 then gives x_g =
                // 45.740 / 1000 = 0.04574, with y_g and z_g staying zero.
                x_g *= MagnitudeLookup[(int)raw] / 1000.0f;
                y_g *= MagnitudeLookup[(int)raw] / 1000.0f;
                z_g *= MagnitudeLookup[(int)raw] / 1000.0f;
            }


            MotionEventCount = (int?)stream.ReadBitListVariableValue(MotionEventFixedBitCount);


            raw = stream.ReadBitListFixedValue(DurationBitCount);

            if(raw != null && raw < (ulong)DurationLookup.Length)
            {
                TimeInMotion_s = DurationLookup[(int)raw];
            }

            raw = stream.ReadBitListFixedValue(DurationBitCount);
            if (raw != null && raw < (ulong)DurationLookup.Length)
            {
                TimeNoMotion_s = DurationLookup[(int)raw];
            }


            // Consumes the trailing bit so that the next element starts at the right position.
            stream.ReadValue(1);   // unused bits

        }


        /// <summary>
        /// Turns a 6-bit orientation code into a unit direction; a null value fails every lifted
        /// comparison, so all three components stay zero.
        /// </summary>
        private void OrientationLookup(ulong? value)
        {

            x_g = 0.0f;
            y_g = 0.0f;
            z_g = 0.0f;

            if(value < 6)
            {
                // single values
                if (value < 2)
                {
                    // Even codes point along the positive axis and odd codes along the negative
                    // one, so code 1 gives x_g = -1.
                    x_g = value == (ulong)0 ? 1 : -1;
                }
                else if (value < 4)
                {
                    y_g = value == (ulong)2 ? 1 : -1;
                }
                else
                {
                    z_g = value == (ulong)4 ? 1 : -1;
                }
            }
            else if (value < 30)
            {
                // green gauges
                value = value - 6;
                // The offset value 0–23 falls into groups of four, and each group picks the
                // primary and secondary axes. Example: code 11 → 5 → primary x, secondary z; bit 0
                // is set and bit 1 is clear, so x = -0.866025 and z = 0.5.
                if (value < 4)
                {
                    OrientationGreenLookup((int)value, ref x_g, ref y_g);
                }
                else if (value < 8)
                {
                    OrientationGreenLookup((int)value, ref x_g, ref z_g);
                }
                else if (value < 12)
                {
                    OrientationGreenLookup((int)value, ref y_g, ref x_g);
                }
                else if (value < 16)
                {
                    OrientationGreenLookup((int)value, ref y_g, ref z_g);
                }
                else if (value < 20)
                {
                    OrientationGreenLookup((int)value, ref z_g, ref x_g);
                } 
                else
                {
                    OrientationGreenLookup((int)value, ref z_g, ref y_g);
                }    
            }
            else if (value != null)
            {
                // Offset values 0–7 make x the primary axis, 8–15 make y primary, and 16 or more
                // make z primary; bits 0, 1 and 2 then flip the signs of x, y and z.
                value = value - 30;
                if(value < 8)
                {
                    x_g = BluePrimary;
                    y_g = BlueSecondary;
                    z_g = BlueSecondary;
                }
                else if (value < 16)
                {
                    y_g = BluePrimary;
                    x_g = BlueSecondary;
                    z_g = BlueSecondary;
                }
                else
                {
                    z_g = BluePrimary;
                    x_g = BlueSecondary;
                    y_g = BlueSecondary;
                }

                // Example: code 39 → 9 (binary 1001) → y is primary, and bit 0 negates x, giving
                // (-0.448055, 0.773624, 0.448055).
                if((value & (ulong)1) == (ulong)1)
                {
                    x_g = -x_g;
                }

                if ((value & (ulong)2) == (ulong)2)
                {
                    y_g = -y_g;
                }

                if ((value & (ulong)4) == (ulong)4)
                {
                    z_g = -z_g;
                }

            }
        }



        /// <summary>
        /// Bit 0 sets the sign of the primary axis and bit 1 sets the sign of the secondary axis;
        /// the third axis keeps the zero from the reset in OrientationLookup.
        /// </summary>
        private void OrientationGreenLookup(int value, ref float primary, ref float secondary)
        {
            primary = ((value & 1) == 0 ? GreenPrimary : -GreenPrimary);
            secondary = ((value & 2) == 0 ? GreenSecondary : -GreenSecondary);
        }
    }
}
