/*
 * A success callback for a Google Play services task that ignores the task's result and adds a
 * dynamic geofence from the latitude, longitude and speed captured at construction. Errors are
 * tracked here because an exception leaving an async void method cannot reach the caller.
 */
using System;
using Android.Gms.Tasks;
using TrackAndMonitor.Helpers;

namespace TrackAndMonitor.Droid.Services
{
    public class OnTaskSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly double _latitude;
        private readonly double _longitude;
        private readonly double _speed;
        public OnTaskSuccessListener(double latitude, double longitude, double speed)
        {
            _longitude = longitude;
            _latitude = latitude;
            _speed = speed;
        }


        public async void OnSuccess(Java.Lang.Object result)
        {
            try
            {
                await GeofenceServiceManager.Instance.AddDynamicGeofence(_latitude, _longitude, _speed);
            }
            catch (Exception ex)
            {
                ex.Track("GeofenceServiceManager OnTaskSuccessListener Exception");
            }
        }
    }
}
