// Part of the phone stand-in (no Android API): the system settings table, the permission and network
// switches, system broadcasts, and the installed app's classes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Android.App;
using Android.Content;

namespace AndroidStub
{
    public static partial class Phone
    {
        private static readonly ConcurrentDictionary<Assembly, Type[]> AppTypesByAssembly = new ConcurrentDictionary<Assembly, Type[]>();

        /// <summary>Settings.Secure and Settings.Global values by name.</summary>
        public static readonly ConcurrentDictionary<string, string> SystemSettings = new ConcurrentDictionary<string, string>
        {
            ["location_mode"] = "3",
            ["ble_scan_always_enabled"] = "1",
            ["wifi_scan_always_enabled"] = "1",
            ["android_id"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant()
        };

        /// <summary>The user grants or denies one of the app's permissions; the phone keeps the choice for the app's next starts.</summary>
        public static void SetPermission(string permission, bool granted)
        {
            lock (DeniedPermissions)
            {
                if (granted) DeniedPermissions.Remove(permission);
                else DeniedPermissions.Add(permission);
                Directory.CreateDirectory(DataDir);
                File.WriteAllLines(DeniedPermissionsFile, DeniedPermissions);
            }
        }

        private static string DeniedPermissionsFile => Path.Combine(DataDir, "denied_permissions");

        public static void SetNetwork(bool on) => NetworkOn = on;

        /// <summary>The system sends a broadcast (e.g. android.intent.action.BOOT_COMPLETED), with an optional data URI.</summary>
        public static void Broadcast(string action, string data = null)
            => Application.Context.SendBroadcast(new Intent(action, data == null ? null : Android.Net.Uri.Parse(data)));

        /// <summary>The classes of the installed app: those of the loaded assemblies built against Mono.Android.</summary>
        internal static IEnumerable<Type> AppTypes() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
            .SelectMany(a => AppTypesByAssembly.GetOrAdd(a, x =>
            {
                try { return x.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }));
    }
}
