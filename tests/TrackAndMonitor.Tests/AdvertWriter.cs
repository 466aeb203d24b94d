using System.Collections.Generic;

namespace TrackAndMonitor.Tests
{
    /// <summary>
    /// Packs fields least significant bit first, the order BitStream reads them in.
    /// </summary>
    public class AdvertWriter
    {
        private readonly List<byte> _bytes = new List<byte>();
        private int _bit;

        public AdvertWriter Bits(ulong value, int count)
        {
            for (int i = 0; i < count; i++, _bit++)
            {
                if (_bit % 8 == 0) _bytes.Add(0);
                if (((value >> i) & 1) != 0) _bytes[_bit / 8] |= (byte)(1 << (_bit % 8));
            }
            return this;
        }

        /// <summary>The variable-length form: one 1 bit per overflow of the fixed width, a 0, then the low bits.</summary>
        public AdvertWriter Variable(ulong value, int fixedCount)
        {
            for (ulong high = value >> fixedCount; high > 0; high--) Bits(1, 1);
            return Bits(0, 1).Bits(value, fixedCount);
        }

        public AdvertWriter Address(params byte[] littleEndian)
        {
            foreach (var b in littleEndian) Bits(b, 8);
            return this;
        }

        public byte[] ToArray() => _bytes.ToArray();
    }
}
