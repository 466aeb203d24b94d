/*
 * Starts the Android app. On creation it initialises the plugins, fills the shared AppContext (OS
 * type, data service, geofence service), loads the stored preferences, listens for location
 * provider changes and only then loads the Forms App. It keeps AppContext.IsNativeFG in step with
 * resume and pause, and passes activity and permission results on to the parts that asked for
 * them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Receiver;
using TrackAndMonitor.Droid.Services;
using TrackAndMonitor.Models;
using TrackAndMonitor.Services;
using Xamarin.Forms.Platform.Android;

namespace TrackAndMonitor.Droid
{
    /// <summary>
    /// The launcher activity: sets up the app's services, then shows the Forms app.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// This is null until the first OnCreate runs, and afterwards it holds the instance created
        /// most recently.
        /// </summary>
        public static Activity ActivityContext { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActivityContext = this;
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            AppContext.OSType = MobileOSType.ANDROID;
            BackgroundTrackingUtil.Instance.LoadAppPreferences();
            BackgroundTrackingUtil.Instance.CommonAppLaunchSetup();
            AppContext.DataService = new DataService();
            AppContext.ZoneGeofenceService = GeofenceServiceManager.Instance;
            RegisterReceiver(new GPSStateChangeBroadcastReceiver(), new IntentFilter(AndroidConstants.ANDROID_LOCATION_PROVIDERS_CHANGED));
            // This comes last, so App is built only after AppContext has its data and geofence
            // services.
            LoadApplication(new App());
        }

        protected override void OnResume()
        {
            base.OnResume();
            // IsNativeFG is true only between OnResume and the following OnPause.
            AppContext.IsNativeFG = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            AppContext.IsNativeFG = false;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A contact pick is passed on only when it returns Ok. Request 1002 sets the battery
            // optimisation flag from any result, false for anything but Ok.
            if (DroidContactPicker.IsContactPickIntent(requestCode) && resultCode == Result.Ok)
                DroidContactPicker.ActivityResult(requestCode, data);
            else if (requestCode == 1002)
                AppContext.IsBatteryOptimizedPermission = resultCode == Result.Ok;
            // The Bluetooth prompt paused this activity, so the app missed Bluetooth turning on.
            else if (requestCode == 1 && resultCode == Result.Ok)
                AppContext.BluetoothManager?.StartScanning();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // The permissions plugin sees the result before the base activity handles it.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
