/*
 * Reacts to location provider changes by checking whether the GPS provider is enabled. When GPS
 * turns off, an open app with navigation gets a GPSStateOff message through MessagingCenter.
 * Otherwise IsLocationCheckRunning is set, which makes the BLE and alarm receivers skip their
 * work, and a scheduled local notification asks the user to turn location back on. Turning GPS on
 * clears the flag and, for an open app, sends GPSStateOn.
 */
using Android.Content;
using Android.Locations;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Services;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Models;
using Xamarin.Forms;

using DateTime = System.DateTime;

namespace TrackAndMonitor.Droid.Receiver
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class GPSStateChangeBroadcastReceiver : BroadcastReceiver
    {
        private LocationManager locationManager;
        /// <summary>
        /// Skips a broadcast that arrives while this instance is still handling one; the finally
        /// block resets it.
        /// </summary>
        private bool inProgress;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (intent != null && !inProgress && intent.Action == AndroidConstants.ANDROID_LOCATION_PROVIDERS_CHANGED)
                {
                    inProgress = true;

                    if (locationManager == null)
                    {
                        // The LocationManager is fetched once and reused by later broadcasts on
                        // the same instance.
                        locationManager = context.GetSystemService(Context.LocationService) as LocationManager;
                    }

                    bool gps_enabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);

                    if (!gps_enabled)
                    {
                        if (AppContext.IsNativeFG && App.NavigationService != null)
                        {
                            MessagingCenter.Send<Application, string>(Application.Current, "GPSReceiver", "GPSStateOff");
                        }
                        else
                        {
                            AppContext.IsLocationCheckRunning = true;
                            LocalNotificationService lns = new LocalNotificationService();
                            lns.ShowNotification(new NotificationEvent { Message = "Turning off Location Services will disable location updates. Enable Location Services to continue using Eltera Track and Monitor." }, bIsScheduled: true, timeToExpire: default(DateTime));
                        }
                    }
                    else
                    {
                        // The flag is cleared even when the app is in the background, so the alarm
                        // and BLE receivers resume their work.
                        AppContext.IsLocationCheckRunning = false;
                        if (AppContext.IsNativeFG && App.NavigationService != null)
                        {
                            MessagingCenter.Send<Application, string>(Application.Current, "GPSReceiver", "GPSStateOn");
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                e.Track();
            }
            finally
            {
                inProgress = false;
            }
        }
    }
}
