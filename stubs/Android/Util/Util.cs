// Stand-in for Android's Android.Util (Mono.Android): the log and SparseArray.
using System.Collections.Generic;

namespace Android.Util
{
    public static class Log
    {
        /// <summary>Logcat is not on screen; entries go to the debug output.</summary>
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine($"D/{tag}: {msg}");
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
    }
}
