// Stand-in for Xamarin.Essentials' Battery (energy saver only), reading the phone's battery saver.
using System;
using AndroidStub;

namespace Xamarin.Essentials
{
    public enum EnergySaverStatus
    {
        Unknown,
        On,
        Off
    }

    public class EnergySaverStatusChangedEventArgs : EventArgs
    {
        public EnergySaverStatusChangedEventArgs(EnergySaverStatus saverStatus) => EnergySaverStatus = saverStatus;

        public EnergySaverStatus EnergySaverStatus { get; }
    }

    public static class Battery
    {
        static Battery()
        {
            Phone.PowerSaveModeChanged += () => EnergySaverStatusChanged?.Invoke(null, new EnergySaverStatusChangedEventArgs(EnergySaverStatus));
        }

        public static EnergySaverStatus EnergySaverStatus => Phone.PowerSaveMode ? EnergySaverStatus.On : EnergySaverStatus.Off;

        public static event EventHandler<EnergySaverStatusChangedEventArgs> EnergySaverStatusChanged;
    }
}
