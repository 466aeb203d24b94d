/*
 * Bindable telemetry record in which every setter passes its backing field and the new value to
 * SetPropertyChanged from BaseNotify. It carries the same reading fields as the stored
 * TelemetryTemp row, plus latitude, longitude, accuracy and a mobile ID. It is the element type
 * batched in EventHubTelemetry. Version is fixed at "2" and has no setter, so it never goes
 * through SetPropertyChanged.
 */
using System;

namespace TrackAndMonitor.Models
{
    public class Telemetry : BaseNotify
    {
        private string advertisingData;

        /// <summary>
        /// Latitude, longitude and accuracy have no counterpart in TelemetryTemp and must be filled
        /// separately.
        /// </summary>
        private double latitude;
        private double longitude;
        private double accuracy;
        private DateTime signalDateTime;
        private int rssi;
        private string mobileId;
        private string macaddress;
        private int batteryLevel;
        /// <summary>
        /// Nullable, like the TelemetryTemp field, so a missing speed stays null rather than zero.
        /// </summary>
        private double? mobileSpeedAtTelemetryEvent;
        private string appVersion;
        private string clientVersion;
        private int mobileLastRecordedMotionActivity;
        private int telemetryClient;
        private int mobileOS;

        public string AdvertisingData
        {
            get => advertisingData;
            set => SetPropertyChanged(ref advertisingData, value);
        }

        public double Latitude
        {
            get => latitude;
            set => SetPropertyChanged(ref latitude, value);
        }

        public double Longitude
        {
            get => longitude;
            set => SetPropertyChanged(ref longitude, value);
        }

        public double Accuracy
        {
            get => accuracy;
            set => SetPropertyChanged(ref accuracy, value);
        }

        public DateTime SignalDateTime
        {
            get => signalDateTime;
            set => SetPropertyChanged(ref signalDateTime, value);
        }

        public int RSSI
        {
            get => rssi;
            set => SetPropertyChanged(ref rssi, value);
        }

        /// <summary>
        /// TelemetryTemp has no field for this value.
        /// </summary>
        public string MobileID
        {
            get => mobileId;
            set => SetPropertyChanged(ref mobileId, value);
        }

        public string Macaddress
        {
            get => macaddress;
            set => SetPropertyChanged(ref macaddress, value);
        }

        public int BatteryLevel
        {
            get => batteryLevel;
            set => SetPropertyChanged(ref batteryLevel, value);
        }

        public double? MobileSpeedAtTelemetryEvent
        {
            get => mobileSpeedAtTelemetryEvent;
            set => SetPropertyChanged(ref mobileSpeedAtTelemetryEvent, value);
        }

        public string AppVersion
        {
            get => appVersion;
            set => SetPropertyChanged(ref appVersion, value);
        }


        public string ClientVersion
        {
            get => clientVersion;
            set => SetPropertyChanged(ref clientVersion, value);
        }

        public int MobileLastRecordedMotionActivity
        {
            get => mobileLastRecordedMotionActivity;
            set => SetPropertyChanged(ref mobileLastRecordedMotionActivity, value);
        }

        public int TelemetryClient
        {
            get => telemetryClient;
            set => SetPropertyChanged(ref telemetryClient, value);
        }

        public int MobileOS
        {
            get => mobileOS;
            set => SetPropertyChanged(ref mobileOS, value);
        }

        /// <summary>
        /// Matches the fixed "2" of TelemetryTemp.Version.
        /// </summary>
        public string Version
        {
            get => "2";
        }

    }
}
