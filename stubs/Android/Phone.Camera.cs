// Stand-in for the phone's camera: what it sees goes to the code scanners that are open.
using System;

namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>Each open code scanner listens here; it gets the text and the ZXing format name
        /// (e.g. "QR_CODE") and answers whether it read the code.</summary>
        public static event Func<string, string, bool> CameraSees;

        /// <summary>The camera sees a code; true when a scanner read it.</summary>
        public static bool Scan(string text, string format)
        {
            bool read = false;
            foreach (Func<string, string, bool> scanner in CameraSees?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                read |= scanner(text, format);
            }
            return read;
        }
    }
}
