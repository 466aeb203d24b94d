// Stand-in for the phone itself (no Android API): the state that the Android stand-in classes read,
// and what a device would show or do, printed as one line.
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>Where the phone prints what it shows or does.</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>Prints one line for something a device would show or do (a notification, the dialer, an alert).</summary>
        public static void Show(string line)
        {
            lock (Out) Out.WriteLine(line);
        }

        /// <summary>Android permission names (android.permission.CAMERA) the user denied; all others are granted.</summary>
        public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();

        public static bool IsGranted(string permission) => !DeniedPermissions.Contains(permission);

        public static bool NetworkOn { get; set; } = true;

        public static bool GpsOn { get; set; } = true;
    }
}
