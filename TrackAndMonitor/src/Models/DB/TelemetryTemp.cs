/*
 * SQLite row for one stored reading: advertising data, RSSI, address, battery level, and the
 * phone's speed, OS and motion value at signal time. The parameterized constructor fills every
 * stored field except ClientVersion and the key. SQLite-net needs the parameterless constructor to
 * build the rows it reads.
 */
using System;
using SQLite;

namespace TrackAndMonitor.Models.DB
{
    public class TelemetryTemp
    {
        /// <summary>
        /// Neither constructor sets it. AutoIncrement assigns it on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string AdvertisingData { get; set; }
        public int RSSI { get; set; }
        public string Macaddress { get; set; }
        public int BatteryLevel { get; set; }
        public DateTime SignalDateTime { get; set; }
        /// <summary>
        /// Nullable, unlike the other numeric fields, so a reading can leave speed unset.
        /// </summary>
        public double? MobileSpeedAtTelemetryEvent { get; set; }
        public string AppVersion { get; set; }

        /// <summary>
        /// Neither constructor sets it, so it stays null unless assigned afterwards.
        /// </summary>
        public string ClientVersion { get; set; }

        public int TelemetryClient { get; set; }
        public int MobileOS { get; set; }
        public int MobileLastRecordedMotionActivity { get; set; }

        /// <summary>
        /// Fixed at "2" for every instance, with no setter.
        /// </summary>
        public string Version
        {
            get => "2";
        }

        public TelemetryTemp()
        {
        }

        public TelemetryTemp(
            string advertisingData,
            int rSSI,
            string macaddress,
            int batteryLevel,
            DateTime signalDateTime,
            double? mobileSpeedAtTelemetryEvent,
            string appVersion,
            int telemetryClient,
            int mobileLastRecordedMotionActivity,
            int mobileOS
            )
        {
            this.AdvertisingData = advertisingData;
            this.RSSI = rSSI;
            this.Macaddress = macaddress;
            this.BatteryLevel = batteryLevel;
            this.SignalDateTime = signalDateTime;
            this.MobileSpeedAtTelemetryEvent = mobileSpeedAtTelemetryEvent;
            this.AppVersion = appVersion;
            this.TelemetryClient = telemetryClient;
            this.MobileLastRecordedMotionActivity = mobileLastRecordedMotionActivity;
            this.MobileOS = mobileOS;
        }
    }
}
