/*
 * Exposes persisted application settings as static typed properties over the cross-platform
 * Plugin.Settings store. Each getter returns a fixed default when nothing is stored, and each
 * setter writes straight through. Nothing is cached, so every access goes to
 * CrossSettings.Current. Several schedule times, plus the battery, position, motion, accuracy and
 * signature values, live in a separate named file (TelemetryPrefFile), while the rest use the
 * default store. Each key must therefore be read, written and checked with the same file argument.
 * Some string properties go through a private helper that turns empty values into null, while
 * others call the store directly and return empty strings.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;

namespace TrackAndMonitor.Helpers
{
    /// <summary>
    /// Persisted settings for the E-Lot Monitoring application.
    /// </summary>
    public static class PersistentSettings
    {
        /// <summary>
        /// Default for IsFreshLogin, so a device that has never stored the flag reads false.
        /// </summary>
        private static readonly bool DefaultFirstTime = false;

        //Keys
        private const string CanSendTelemetryKey = "CanSendTelemetryKey";
        /// <summary>
        /// The stored key strings are what persisted data is looked up by. Renaming a constant is
        /// harmless, but changing its string value orphans values already saved on devices.
        /// </summary>
        private const string EventHubSharedKey = "EventHubSharedKey";
        private const string DeviceImeiKey = "DeviceImeiKey";
        private const string LastBLETelemetryReportTimeKey = "LastBLETelemetryReportTimeKey";
        private const string LastMinMotionAcitivityRequestTimeKey = "LastMinMotionAcitivityRequestTimeKey";
        private const string LastMaxMotionAcitivityRequestTimeKey = "LastMaxMotionAcitivityRequestTimeKey";
        private const string TelemetryNotificationsKey = "TelemetryNotificationsKey";
        private const string LastBLEScanTimeKey = "LastBLEScanTimeKey";
        private const string LastLocationRequestTimeKey = "LastLocationRequestTimeKey";
        /// <summary>
        /// The stored string differs from the constant name here and on the next line, and likewise
        /// for EnvironmentUrlKey. Properties must keep using these exact strings to find previously
        /// saved values.
        /// </summary>
        private const string NextTelemetrySentTimeKey = "LastTelemetryTimeKey";
        private const string NextMobileTelemetryRecordTimeKey = "LastLocationScanTimeKey";
        private const string LocationScanBufferTimeKey = "LocationScanBufferTimeKey";
        private const string LastBatteryRecordTimeKey = "LastBatteryRecordTimeKey";
        private const string LastBatteryLevelKey = "LastBatteryLevelKey";
        private const string ELotLastKnownLatitude = "ELotLastKnownLatitude";
        private const string ELotLastKnownLongitude = "ELotLastKnownLongitude";
        private const string ELotLastKnownPositionAccuracy = "ELotLastKnownPositionAccuracy";
        private const string ELotLastKnownLatLongTime = "ELotLastKnownLatLongTime";
        private const string IsLocationAccuracyAcceptableKey = "IsLocationAccuracyAcceptableKey";
        private const string UuidFilterListKey = "UuidFilterListKey";
        private const string MaxTelemetryRecordsRetainedKey = "MaxTelemetryRecordsRetainedKey";
        private const string MaxAcceptableLocationAccuracyMetersKey = "MaxAcceptableLocationAccuracyMetersKey";
        private const string ELotUniqueDeviceIdKey = "ELotUniqueDeviceIdKey";
        private const string IsFreshLoginKey = "IsFreshLoginKey";
        private const string FrontEnviromentKey = "FrontEnviromentKey";
        private const string TelemetryEnviromentKey = "TelemetryEnviromentKey";
        private const string CustomeEnvironmentUrlKey = "EnvironmentUrlKey";
        /// <summary>
        /// Named settings file passed as the optional last argument to the store. Keys written with
        /// it are kept apart from the default store, so a read or Contains call without it would
        /// not see those values.
        /// </summary>
        private const string TelemetryPrefFile = "TelemetryPref";
        private const string AppVersionKey = "AppVersionKey";
        private const string MobileOSKey = "MobileOSKey";
        private const string MobileLastRecordedMotionActivityKey = "MobileLastRecordedMotionActivityKey";
        private const string ELotLastKnownSpeed = "ELotLastKnownSpeed";
        private const string AppSignatureStringKey = "AppSignatureStringKey";
        private const string TelemetryClientKey = "TelemetryClientKey";
        private const string IsLocationFromMockProviderKey = "IsLocationFromMockProviderKey";
        private const string IsLocationComplianceDisplayedKey = "IsLocationComplianceDisplayedKey";

        /// <summary>
        /// Re-reads CrossSettings.Current on every access rather than holding a reference. All
        /// properties below share whatever platform store the plugin provides.
        /// </summary>
        private static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        /// <summary>
        /// Defaults to 180 seconds and is stored under the LastBLEScanTimeKey string, not under a
        /// key named for the buffer.
        /// </summary>
        public static double BLEScanBufferTimeInSeconds
        {
            get => AppSettings.GetValueOrDefault(LastBLEScanTimeKey, 180d);
            set => AppSettings.AddOrUpdateValue(LastBLEScanTimeKey, value);
        }

        public static string DeviceImei
        {
            // Goes through the private helper, so an unset IMEI comes back as null rather than an
            // empty string.
            get => GetValueOrDefault(DeviceImeiKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(DeviceImeiKey, value);
        }

        public static string TelemetryEnviromentSetting
        {
            // Returns "NONE" when unset. Because of the helper, an explicitly stored empty string
            // returns null instead of "NONE".
            get => GetValueOrDefault(TelemetryEnviromentKey, "NONE");
            set => AppSettings.AddOrUpdateValue(TelemetryEnviromentKey, value);
        }

        public static string FrontEnviromentSetting
        {
            get => GetValueOrDefault(FrontEnviromentKey, "NONE");
            set => AppSettings.AddOrUpdateValue(FrontEnviromentKey, value);
        }

        public static string CustomEnvironmentUrl
        {
            // Returns null when unset or set to empty, via the private helper.
            get => GetValueOrDefault(CustomeEnvironmentUrlKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(CustomeEnvironmentUrlKey, value);
        }
        
        public static DateTime LastMinMotionAcitivityRequestTime
        {
            // DateTime.MinValue is the default and is earlier than any real time, so an unset
            // request time compares as already past.
            get => AppSettings.GetValueOrDefault(LastMinMotionAcitivityRequestTimeKey, DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(LastMinMotionAcitivityRequestTimeKey, value);
        }

        public static DateTime NextMaxMotionAcitivityRequestTime
        {
            // Same MinValue default as the minimum request time. The key string names it "Last"
            // although the property is named "Next".
            get => AppSettings.GetValueOrDefault(LastMaxMotionAcitivityRequestTimeKey, DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(LastMaxMotionAcitivityRequestTimeKey, value);
        }

        public static string UuidFilterList
        {
            // The default is one comma-separated string with no spaces holding three UUIDs in the
            // Bluetooth base-UUID form. Any stored replacement replaces the whole list.
            get => AppSettings.GetValueOrDefault(UuidFilterListKey, "0000FE00-0000-1000-8000-00805F9B34FB" +
                                                                    ",0000FDD4-0000-1000-8000-00805F9B34FB" + 
                                                                    ",0000FDA4-0000-1000-8000-00805F9B34FB");
            set => AppSettings.AddOrUpdateValue(UuidFilterListKey, value);
        }

        public static string EventHubSharedToken
        {
            // Returns null when no token is stored, via the private helper.
            get => GetValueOrDefault(EventHubSharedKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(EventHubSharedKey, value);
        }

        public static double LastTelemetryReportBufferTimeInSeconds
        {
            // Defaults to 180 seconds, stored under the LastBLETelemetryReportTimeKey string.
            get => AppSettings.GetValueOrDefault(LastBLETelemetryReportTimeKey, 180d);
            set => AppSettings.AddOrUpdateValue(LastBLETelemetryReportTimeKey, value);
        }

        public static int MaxTelemetryRecordsRetained
        {
            // Defaults to 1000 records when unset.
            get => AppSettings.GetValueOrDefault(MaxTelemetryRecordsRetainedKey, 1000);
            set => AppSettings.AddOrUpdateValue(MaxTelemetryRecordsRetainedKey, value);
        }

        public static float MaxAcceptableLocationAccuracyMeters
        {
            // Defaults to 250 meters. Stored as a float in the default store, not the telemetry
            // file.
            get => AppSettings.GetValueOrDefault(MaxAcceptableLocationAccuracyMetersKey, 250.0f);
            set => AppSettings.AddOrUpdateValue(MaxAcceptableLocationAccuracyMetersKey, value);
        }

        public static DateTime NextLocationRequestTime
        {
            // Kept in TelemetryPrefFile, and defaults to DateTime.MinValue when never scheduled.
            get => AppSettings.GetValueOrDefault(LastLocationRequestTimeKey, DateTime.MinValue, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(LastLocationRequestTimeKey, value, TelemetryPrefFile);
        }

        public static string TelemetryNotificationsSetting
        {
            // A boolean held as a string. Default is bool.FalseString ("False"), so callers must
            // parse it, and an empty stored value reads as null.
            get => GetValueOrDefault(TelemetryNotificationsKey, bool.FalseString);
            set => AppSettings.AddOrUpdateValue(TelemetryNotificationsKey, value);
        }

        /// <summary>
        /// Gets or sets a setting indicate whether telemetry can be sent
        /// </summary>
        public static bool CanSendTelemetry
        {
            // False until something explicitly enables it.
            get => AppSettings.GetValueOrDefault(CanSendTelemetryKey, false);
            set => AppSettings.AddOrUpdateValue(CanSendTelemetryKey, value);
        }

        public static DateTime NextTelemetrySentTime
        {
            // Kept in TelemetryPrefFile under the string "LastTelemetryTimeKey". Defaults to
            // MinValue, which is earlier than any real time.
            get => AppSettings.GetValueOrDefault(NextTelemetrySentTimeKey, DateTime.MinValue, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(NextTelemetrySentTimeKey, value, TelemetryPrefFile);
        }

        /// <summary>
        /// Gets or sets a setting indicating if this is a fresh login after a user has logged out
        /// </summary>
        public static bool IsFreshLogin
        {
            get => AppSettings.GetValueOrDefault(IsFreshLoginKey, DefaultFirstTime);
            set => AppSettings.AddOrUpdateValue(IsFreshLoginKey, value);
        }

        public static DateTime NextMobileTelemetryRecordTime
        {
            // Kept in TelemetryPrefFile under the string "LastLocationScanTimeKey". Defaults to
            // MinValue.
            get => AppSettings.GetValueOrDefault(NextMobileTelemetryRecordTimeKey, DateTime.MinValue, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(NextMobileTelemetryRecordTimeKey, value, TelemetryPrefFile);
        }

        public static DateTime LastBatteryRecordTime
        {
            // Defaults to MinValue in TelemetryPrefFile when no battery record has been stored.
            get => AppSettings.GetValueOrDefault(LastBatteryRecordTimeKey, DateTime.MinValue, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(LastBatteryRecordTimeKey, value, TelemetryPrefFile);
        }

        public static string ELotUniqueDeviceId
        {
            // Calls the store directly, so an unset ID returns an empty string, not null as the
            // helper-based properties do.
            get => AppSettings.GetValueOrDefault(ELotUniqueDeviceIdKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(ELotUniqueDeviceIdKey, value);
        }

        public static int LastBatteryLevel
        {
            // Defaults to 0 when no level has been stored.
            get => AppSettings.GetValueOrDefault(LastBatteryLevelKey, 0, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(LastBatteryLevelKey, value, TelemetryPrefFile);
        }

        public static double ELotLastKnownLatitudeSetting
        {
            // A default of 0 is also what HasLastKnownPosition treats as "no position", so an
            // unset latitude and a stored 0 look the same.
            get => AppSettings.GetValueOrDefault(ELotLastKnownLatitude, 0d, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(ELotLastKnownLatitude, value, TelemetryPrefFile);
        }

        /// <summary>
        ///  Get/Sets a setting for the last-known longitude
        /// </summary>
        public static double ELotLastKnownLongitudeSetting
        {
            get => AppSettings.GetValueOrDefault(ELotLastKnownLongitude, 0d, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(ELotLastKnownLongitude, value, TelemetryPrefFile);
        }

        /// <summary>
        /// Gets/sets a setting for the ePosition's last recorded position accuracy, in meters
        /// </summary>
        public static double ELotLastKnownPositionAccuracySetting
        {
            get => AppSettings.GetValueOrDefault(ELotLastKnownPositionAccuracy, 0d, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(ELotLastKnownPositionAccuracy, value, TelemetryPrefFile);
        }

        /// <summary>
        /// Gets/sets a setting for the time associated with the latest recorded position for this ePosition
        /// </summary>
        public static DateTime ELotLastKnownLatLongTimeSetting
        {
            get => AppSettings.GetValueOrDefault(ELotLastKnownLatLongTime, DateTime.MinValue, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(ELotLastKnownLatLongTime, value, TelemetryPrefFile);
        }

        public static bool HasLastKnownLatLongTime()
        {
            // Requires both that the key exists and that it is not DateTime.MinValue. MinValue is
            // also the read default, so a stored MinValue counts as "no time".
            return AppSettings.Contains(ELotLastKnownLatLongTime, TelemetryPrefFile) && (!ELotLastKnownLatLongTimeSetting.Equals(DateTime.MinValue));
        }

        /// <summary>
        /// Returns true if we have a valid ELot latitude and longitude
        /// </summary>
        public static bool HasLastKnownPosition()
        {
            // Zero is treated as "no position", so a fix at exactly 0 latitude or 0 longitude
            // counts as unknown.
            return AppSettings.Contains(ELotLastKnownLatitude, TelemetryPrefFile) && (!ELotLastKnownLatitudeSetting.Equals(0d)) &&
                AppSettings.Contains(ELotLastKnownLongitude, TelemetryPrefFile) && (!ELotLastKnownLongitudeSetting.Equals(0d));
        }

        /// <summary>
        /// Stored in the default store, not TelemetryPrefFile.
        /// </summary>
        public static double LocationScanBufferTimeInSeconds
        {
            // The default is 180 seconds.
            get => AppSettings.GetValueOrDefault(LocationScanBufferTimeKey, 180d);
            set => AppSettings.AddOrUpdateValue(LocationScanBufferTimeKey, value);
        }

        /// <summary>
        /// Gets or sets whether the current position meets the ePosition's accuracy requirements.
        /// </summary>
        public static bool IsLocationAccuracyAcceptable
        {
            // Defaults to false in TelemetryPrefFile, so a position is treated as unacceptable
            // until something stores true.
            get => AppSettings.GetValueOrDefault(IsLocationAccuracyAcceptableKey, false, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(IsLocationAccuracyAcceptableKey, value, TelemetryPrefFile);
        }

        public static int MobileOS
        {
            // Integer code with a default of 0. Its meaning is defined wherever the value is
            // written.
            get => AppSettings.GetValueOrDefault(MobileOSKey, 0);
            set => AppSettings.AddOrUpdateValue(MobileOSKey, value);
        }

        public static string AppVersionString
        {
            // Returns an empty string when unset because it bypasses the private helper.
            get => AppSettings.GetValueOrDefault(AppVersionKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(AppVersionKey, value);
        }

        /// <summary>
        /// Get/Sets a setting for the last-known motion activity for this e-Lot device.
        /// </summary>
        public static int MobileLastRecordedMotionActivitySetting
        {
            // Stored as an integer in TelemetryPrefFile with a default of 0.
            get => AppSettings.GetValueOrDefault(MobileLastRecordedMotionActivityKey, 0, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(MobileLastRecordedMotionActivityKey, value, TelemetryPrefFile);
        }

        /// <summary>
        /// Get/Sets a setting for the last-known speed for this ePosition
        /// </summary>
        public static string ELotLastKnownSpeedSetting
        {
            // Unlike latitude and longitude, speed is a string in the default store rather than
            // TelemetryPrefFile. It returns an empty string when unset.
            get => AppSettings.GetValueOrDefault(ELotLastKnownSpeed, string.Empty);
            set => AppSettings.AddOrUpdateValue(ELotLastKnownSpeed, value);
        }

        public static string AppSignatureString
        {
            // The default is null rather than empty. Because it bypasses the helper, a stored
            // empty string comes back as empty, not null.
            get => AppSettings.GetValueOrDefault(AppSignatureStringKey, null, TelemetryPrefFile);
            set => AppSettings.AddOrUpdateValue(AppSignatureStringKey, value, TelemetryPrefFile);
        }

        public static int TelemetryClient
        {
            // Integer with a default of 0, stored in the default store.
            get => AppSettings.GetValueOrDefault(TelemetryClientKey, 0);
            set => AppSettings.AddOrUpdateValue(TelemetryClientKey, value);
        }

        public static bool IsLocationFromMockProvider
        {
            // Defaults to false in the default store, while the position values it relates to live
            // in TelemetryPrefFile.
            get => AppSettings.GetValueOrDefault(IsLocationFromMockProviderKey, false);
            set => AppSettings.AddOrUpdateValue(IsLocationFromMockProviderKey, value);
        }

        public static bool IsLocationComplianceDisplayed
        {
            // Defaults to false, so a new install reads "not yet displayed".
            get => AppSettings.GetValueOrDefault(IsLocationComplianceDisplayedKey, false);
            set => AppSettings.AddOrUpdateValue(IsLocationComplianceDisplayedKey, value);
        }
        
        /// <summary>
        /// Only the default store is read; there is no file parameter. A null default is replaced
        /// with empty before the lookup. Any empty result is then returned as null. For example, an
        /// unset DeviceImei reads "" and returns null. A stored "" under TelemetryEnviromentKey
        /// also returns null, while an unset one returns "NONE".
        /// </summary>
        private static string GetValueOrDefault(string key, string defaultValue)
        {
            defaultValue = defaultValue ?? string.Empty;
            string value = AppSettings.GetValueOrDefault(key, defaultValue);
            // IsNullOrEmpty collapses both an empty stored value and an empty default into null.
            if (string.IsNullOrEmpty(value))
            {
                value = null;
            }
            return value;
        }
    }
}
