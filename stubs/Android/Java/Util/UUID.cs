// Stand-in for Android's Java.Util.UUID (Mono.Android): a 128-bit UUID as two longs.
using System;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly long _most;
        private readonly long _least;

        public UUID(long mostSigBits, long leastSigBits)
        {
            _most = mostSigBits;
            _least = leastSigBits;
        }

        public static UUID FromString(string name)
        {
            // Guid.Parse also accepts braced or undashed forms, which Java's fromString rejects
            // with IllegalArgumentException.
            var hex = Guid.Parse(name).ToString("N");
            return new UUID((long)Convert.ToUInt64(hex.Substring(0, 16), 16), (long)Convert.ToUInt64(hex.Substring(16), 16));
        }

        public override bool Equals(object obj) => obj is UUID other && other._most == _most && other._least == _least;

        public override int GetHashCode() => HashCode.Combine(_most, _least);

        /// <summary>Lower-case 8-4-4-4-12 form, as Java prints it.</summary>
        public override string ToString()
        {
            var hex = ((ulong)_most).ToString("x16") + ((ulong)_least).ToString("x16");
            return Guid.ParseExact(hex, "N").ToString("D");
        }
    }
}
