// Part of the phone stand-in (no Android API): it starts the app's activity and moves it between the
// foreground and the background, answers the permission dialogs, and is the user on the screen: reads it,
// answers alerts, taps, types, and is the web page calling the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Webkit;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>The app's activity the phone started.</summary>
        public static Activity Activity { get; private set; }

        /// <summary>
        /// Taps the app's icon: starts the launcher activity (action MAIN, category LAUNCHER) that the app's
        /// AndroidManifest.xml, installed beside the app, names.
        /// </summary>
        public static Activity LaunchApp()
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            var launcher = manifest.Descendants("activity").First(a => a.Descendants("action").Any(e => (string)e.Attribute(android + "name") == "android.intent.action.MAIN")
                && a.Descendants("category").Any(e => (string)e.Attribute(android + "name") == "android.intent.category.LAUNCHER"));
            var name = (string)launcher.Attribute(android + "name");
            // The activity's class lives in the app assembly named like its namespace (TrackAndMonitor.Droid).
            var assembly = System.Reflection.Assembly.Load(name.Substring(0, name.LastIndexOf('.')));
            return Launch(assembly.GetType(name, true, true));
        }

        /// <summary>Starts the activity as the launcher does: OnCreate, OnStart, OnResume on the main thread.</summary>
        public static Activity Launch(Type activityType)
        {
            // As on Android, the app's personal folder (SpecialFolder.Personal) is in its private data folder.
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            if (File.Exists(DeniedPermissionsFile))
                DeniedPermissions.UnionWith(File.ReadAllLines(DeniedPermissionsFile));
            Run(() =>
            {
                Activity = (Activity)Activator.CreateInstance(activityType);
                CrossCurrentActivity.Current.Activity = Activity;
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
            });
            return Activity;
        }

        /// <summary>The user leaves the app (OnPause, OnStop) or comes back to it (OnRestart, OnStart, OnResume).</summary>
        public static void SetForeground(bool foreground)
        {
            Run(() =>
            {
                if (foreground)
                {
                    Activity.PerformRestart();
                    Activity.PerformStart();
                    Activity.PerformResume();
                }
                else
                {
                    Activity.PerformPause();
                    Activity.PerformStop();
                }
            });
        }

        /// <summary>Shows the system permission dialog; the user answers with the phone's setting, and the activity gets the result.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
            Show($"permission dialog: {string.Join(", ", permissions)} -> {(results.All(r => r == Permission.Granted) ? "granted" : "denied")}");
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>The page on screen and its visible texts.</summary>
        public static IList<string> Screen() => AppScreen.Current?.Describe() ?? new List<string> { "screen: (nothing)" };

        private static readonly List<(Activity Activity, Intent Intent, int RequestCode)> OpenedForResult = new List<(Activity, Intent, int)>();

        /// <summary>
        /// Opens the screen the intent asks for over the activity, which pauses until the user answers it
        /// (Answer): "Allow" gives Result.Ok, any other button Result.Canceled.
        /// </summary>
        public static void StartActivityForResult(Activity activity, Intent intent, int requestCode)
        {
            lock (OpenedForResult) OpenedForResult.Add((activity, intent, requestCode));
            Show($"activity started: {intent.Action} (request {requestCode}) [Allow] [Deny]");
            Post(activity.PerformPause);
        }

        /// <summary>Presses a button of the alert on screen, else of the screen opened over the activity.</summary>
        public static bool Answer(string button)
        {
            if (AppScreen.Current?.Answer(button) == true)
                return true;
            (Activity Activity, Intent Intent, int RequestCode) opened;
            lock (OpenedForResult)
            {
                if (OpenedForResult.Count == 0)
                    return false;
                opened = OpenedForResult[OpenedForResult.Count - 1];
                OpenedForResult.RemoveAt(OpenedForResult.Count - 1);
            }
            var result = button == "Allow" ? Result.Ok : Result.Canceled;
            if (result == Result.Ok && opened.Intent.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestEnable)
                SetBluetooth(true);
            if (result == Result.Ok && opened.Intent.Action == Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations)
                IgnoringBatteryOptimizations = true;
            Run(() =>
            {
                opened.Activity.PerformActivityResult(opened.RequestCode, result, null);
                opened.Activity.PerformResume();
            });
            return true;
        }

        public static bool Tap(string target)
        {
            var tapped = false;
            Run(() => tapped = AppScreen.Current?.Tap(target) ?? false);
            return tapped;
        }

        public static bool Type(string text)
        {
            var typed = false;
            Run(() => typed = AppScreen.Current?.Type(text) ?? false);
            return typed;
        }

        /// <summary>What the web page answers to a script the app runs in it (by script); other scripts get "null".</summary>
        public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> PageAnswers = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        /// <summary>The web page calls a method of the app's JavaScript interface (e.g. jsBridge.scanQRCode()).</summary>
        public static bool CallPage(string interfaceName, string method, params string[] args)
        {
            lock (WebView.Shown)
                return WebView.Shown.Any(view => view.CallInterface(interfaceName, method, args));
        }
    }
}
