/*
 * Keeps a single in-memory copy of the app's stored preferences. InitializeFromSettings copies
 * each value out of PersistentSettings and SaveToTelemetrySettings copies them back. The speed
 * travels as invariant-culture text, and the two environment enums are parsed from stored names.
 * The environment settings are only read, never written back, so a change to them here lasts only
 * until the next load.
 */
using System;
using System.Globalization;
using static TrackAndMonitor.Helpers.Constants;

namespace TrackAndMonitor.Helpers
{
    /// <summary>
    /// The app's preferences held in memory: InitializeFromSettings loads them from
    /// PersistentSettings, and SaveToTelemetrySettings writes them back.
    /// </summary>
    public class GlobalPreferences
    {
        /// <summary>
        /// This instance is created when the type is first used; its properties keep their default
        /// values until InitializeFromSettings is called.
        /// </summary>
        public static GlobalPreferences Instance { get; } = new GlobalPreferences();

        public string DeviceImei { get; set; }
        public bool IsFreshLogin { get; set; }
        public bool IsLocationFromMockProvider { get; set; }
        public bool IsLocationAccuracyAcceptable { get; set; }
        public bool IsLocationComplianceDialogDisplayed { get; set; }
        public double ELotLastKnownLatitudeSetting { get; set; }
        public double ELotLastKnownLongitudeSetting { get; set; }
        public double ELotLastKnownPositionAccuracySetting { get; set; }
        /// <summary>
        /// Null means no speed is known; in storage that is an empty string.
        /// </summary>
        public double? ELotLastKnownSpeedSetting { get; set; }
        public DateTime ELotLastKnownLatLongTimeSetting { get; set; }
        public DateTime NextTelemetrySentTime { get; set; }
        public DateTime NextMobileTelemetryRecordTime { get; set; }
        public double BLEScanBufferTimeInSeconds { get; set; }
        public double LastTelemetryReportBufferTimeInSeconds { get; set; }
        public int MaxTelemetryRecordsRetained { get; set; }
        public float MaxAcceptableLocationAccuracyMeters { get; set; }
        public string UuidFilterList { get; set; }
        public string AppVersion { get; set; }
        public string AppSignatureString { get; set; }
        public int MobileOS { get; set; }
        public int MobileLastRecordedMotionActivity { get; set; }
        public int TelemetryClient { get; set; }
        public FrontEnvironment FrontEnvSetting { get; set; }
        public TelemetryEnvironment TelemetryEnvSetting { get; set; }

        /// <summary>
        /// Every property is overwritten from storage, so any change not yet saved with
        /// SaveToTelemetrySettings is lost.
        /// </summary>
        public void InitializeFromSettings()
        {
            DeviceImei = PersistentSettings.DeviceImei;
            IsFreshLogin = PersistentSettings.IsFreshLogin;
            IsLocationFromMockProvider = PersistentSettings.IsLocationFromMockProvider;
            IsLocationAccuracyAcceptable = PersistentSettings.IsLocationAccuracyAcceptable;
            IsLocationComplianceDialogDisplayed = PersistentSettings.IsLocationComplianceDisplayed;
            ELotLastKnownLatitudeSetting = PersistentSettings.ELotLastKnownLatitudeSetting;
            ELotLastKnownLongitudeSetting = PersistentSettings.ELotLastKnownLongitudeSetting;
            ELotLastKnownPositionAccuracySetting = PersistentSettings.ELotLastKnownPositionAccuracySetting;
            // The invariant culture reads "12.5" as 12.5 even on a device whose decimal separator
            // is a comma; an empty or non-numeric string gives null.
            ELotLastKnownSpeedSetting = double.TryParse(PersistentSettings.ELotLastKnownSpeedSetting, NumberStyles.Float, CultureInfo.InvariantCulture, out var speed) ? speed : (double?)null;
            ELotLastKnownLatLongTimeSetting = PersistentSettings.ELotLastKnownLatLongTimeSetting;
            NextTelemetrySentTime = PersistentSettings.NextTelemetrySentTime;
            NextMobileTelemetryRecordTime = PersistentSettings.NextMobileTelemetryRecordTime;
            BLEScanBufferTimeInSeconds = PersistentSettings.BLEScanBufferTimeInSeconds;
            LastTelemetryReportBufferTimeInSeconds = PersistentSettings.LastTelemetryReportBufferTimeInSeconds;
            MaxTelemetryRecordsRetained = PersistentSettings.MaxTelemetryRecordsRetained;
            MaxAcceptableLocationAccuracyMeters = PersistentSettings.MaxAcceptableLocationAccuracyMeters;
            UuidFilterList = PersistentSettings.UuidFilterList;
            AppVersion = PersistentSettings.AppVersionString;
            AppSignatureString = PersistentSettings.AppSignatureString;
            MobileOS = PersistentSettings.MobileOS;
            MobileLastRecordedMotionActivity = PersistentSettings.MobileLastRecordedMotionActivitySetting;
            TelemetryClient = PersistentSettings.TelemetryClient;
            // If parsing fails, including for null, front keeps its default, LTE. A numeric string
            // also parses, so "7" gives PROD.
            Enum.TryParse(PersistentSettings.FrontEnviromentSetting, out FrontEnvironment front);
            FrontEnvSetting = front;
            // If parsing fails here, telemetry keeps the zero value of TelemetryEnvironment.
            Enum.TryParse(PersistentSettings.TelemetryEnviromentSetting, out TelemetryEnvironment telemetry);
            TelemetryEnvSetting = telemetry;
        }

        /// <summary>
        /// The values go back under the same keys they were loaded from, except FrontEnvSetting and
        /// TelemetryEnvSetting, which are not written.
        /// </summary>
        public void SaveToTelemetrySettings()
        {
            PersistentSettings.DeviceImei = DeviceImei;
            PersistentSettings.IsFreshLogin = IsFreshLogin;
            PersistentSettings.IsLocationFromMockProvider = IsLocationFromMockProvider;
            PersistentSettings.IsLocationAccuracyAcceptable = IsLocationAccuracyAcceptable;
            PersistentSettings.IsLocationComplianceDisplayed = IsLocationComplianceDialogDisplayed;
            PersistentSettings.ELotLastKnownLatitudeSetting = ELotLastKnownLatitudeSetting;
            PersistentSettings.ELotLastKnownLongitudeSetting = ELotLastKnownLongitudeSetting;
            PersistentSettings.ELotLastKnownPositionAccuracySetting = ELotLastKnownPositionAccuracySetting;
            // A speed of 12.5 is stored as "12.5", and null is stored as an empty string, which
            // InitializeFromSettings reads back as null.
            PersistentSettings.ELotLastKnownSpeedSetting = ELotLastKnownSpeedSetting?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            PersistentSettings.ELotLastKnownLatLongTimeSetting = ELotLastKnownLatLongTimeSetting;
            PersistentSettings.NextTelemetrySentTime = NextTelemetrySentTime;
            PersistentSettings.NextMobileTelemetryRecordTime = NextMobileTelemetryRecordTime;
            PersistentSettings.BLEScanBufferTimeInSeconds = BLEScanBufferTimeInSeconds;
            PersistentSettings.LastTelemetryReportBufferTimeInSeconds = LastTelemetryReportBufferTimeInSeconds;
            PersistentSettings.MaxTelemetryRecordsRetained = MaxTelemetryRecordsRetained;
            PersistentSettings.MaxAcceptableLocationAccuracyMeters = MaxAcceptableLocationAccuracyMeters;
            PersistentSettings.UuidFilterList = UuidFilterList;
            PersistentSettings.AppVersionString = AppVersion;
            PersistentSettings.AppSignatureString = AppSignatureString;
            PersistentSettings.MobileOS = MobileOS;
            PersistentSettings.MobileLastRecordedMotionActivitySetting = MobileLastRecordedMotionActivity;
            PersistentSettings.TelemetryClient = TelemetryClient;
        }
    }
}
