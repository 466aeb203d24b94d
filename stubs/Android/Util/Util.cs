// Stand-in for Android's Android.Util (Mono.Android): the log, SparseArray and Base64.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Util
{
    public static class Log
    {
        /// <summary>Logcat is not on screen; entries go to the debug output.</summary>
        public static int Debug(string tag, string format, params object[] args)
        {
            System.Diagnostics.Debug.WriteLine($"D/{tag}: {(args.Length == 0 ? format : string.Format(format, args))}");
            return 0;
        }
    }

    /// <summary>Int keys in ascending order mapped to Java objects.</summary>
    public class SparseArray : Java.Lang.Object
    {
        private readonly SortedList<int, Java.Lang.Object> _items = new SortedList<int, Java.Lang.Object>();

        internal void Put(int key, Java.Lang.Object value) => _items[key] = value;

        public int Size() => _items.Count;

        public int KeyAt(int index) => _items.Keys[index];

        public Java.Lang.Object ValueAt(int index) => _items.Values[index];

        public SparseArray Clone()
        {
            var copy = new SparseArray();
            foreach (var item in _items) copy.Put(item.Key, item.Value);
            return copy;
        }
    }

    [Flags]
    public enum Base64Flags
    {
        NoPadding = 1,
        NoWrap = 2
    }

    public static class Base64
    {
        /// <summary>Unless NoWrap, lines of 76 characters, each ended by '\n' (the last one too), as Android does.</summary>
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            var text = Convert.ToBase64String(input);
            if (flags.HasFlag(Base64Flags.NoPadding)) text = text.TrimEnd('=');
            return flags.HasFlag(Base64Flags.NoWrap) ? text : string.Concat(text.Chunk(76).Select(line => new string(line) + "\n"));
        }
    }
}
