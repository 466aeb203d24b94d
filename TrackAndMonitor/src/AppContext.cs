/*
 * Holds process-wide state as static members: service interfaces, position, platform type and
 * flags that other code assigns and reads. Only DBManager has logic: it builds its instance lazily
 * on first read, using OSHelperService to resolve the local database file path, so that service
 * must be assigned before the database is first used.
 */
using Plugin.Geolocator.Abstractions;
using System;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Managers;

namespace TrackAndMonitor
{
    public class AppContext
    {
        /// <summary>
        /// Cached DBManager instance; stays null until the getter creates one or a caller assigns
        /// one.
        /// </summary>
        private static DBManager database;
        public static GlobalPreferences ELotPreferences { get; set; }
        /// <summary>
        /// Readable anywhere, but assignable only from within this assembly.
        /// </summary>
        public static IBluetoothManager BluetoothManager { get; internal set; }
        public static ITelemetryManager TelemetryManager { get; set; }
        public static Position TelemetryPosition { get; set; }
        public static Models.MobileOSType OSType;
        public static IOSHelperService OSHelperService { get; set; }
        public static ISecureStorage SecureStorage { get; set; }
        public static bool IsNativeFG;
        public static bool HasSplashCompleted;
        public static IRestService DataRestService { get; set; }
        public static IZoneGeofenceService ZoneGeofenceService { get; set; }
        public static bool IsLocationCheckRunning { get; set; }
        public static bool DynamicGFToggle { get; set; }
        public static IDataService DataService { get; set; }

        //bool to control whether baground restriction popup is shown to user
        public static bool IsPowerSaverTurnedOnPopupShown { get; set; }

        //If power saver is on
        public static bool IsPowerSaverTurnedOn { get; set; }

        //If Precise location is on
        public static bool PreciseLocationEnabled { get; set; }

        //bool to show preciselocation popup
        public static bool PreciseLocationPopupShown { get; set; }

        // bool to know if app run on plateform more thant or equals to  IOS14
        public static bool IsIOSVersion14AndAbove { get; set; }

        public static DBManager DBManager
        {
            get
            {
                if (database == null)
                {
                    // Reading this before OSHelperService is assigned throws a
                    // NullReferenceException here.
                    database = new DBManager(OSHelperService.GetLocalFilePath("ELOTSQLite.db3"));
                }
                return database;
            }
            set
            {
                // Assigning null discards the cached instance, so the next read builds a new one
                // from the same file path.
                database = value;
            }
        }

        /// <summary>
        /// Created once when the type initializes and cannot be replaced.
        /// </summary>
        public static IDialogHelper DialogHelper { get; } = new DialogHelper();

        public static bool IsBatteryOptimizedPermission { get; set; } = false;

        public static bool IsPauseMainPageOnAppearing = false;

        public static bool bCanSendTelemetry;
    }
}
