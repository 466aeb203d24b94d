/*
 * Holds the fixed values the Android code shares: intent action and extra names, key strings,
 * scheduler job IDs, PendingIntent request codes, alarm and location timing in milliseconds,
 * location accuracy limits, a BLE scan period and a list of UUID strings. Everything is static, so
 * any class reads these without an instance. The const members are fixed at compile time; the
 * static readonly ones are set once at type load; three fields are plain statics that any code may
 * overwrite.
 */
using System;
using System.Collections.Generic;

namespace TrackAndMonitor.Droid.Helpers
{
    /// <summary>
    /// Android Specific Constants Class
    /// </summary>
    public class AndroidConstants
    {
        #region Intent Action Constants

        /// <summary>
        /// Senders and receivers match on the string value, not on the field name, so each value
        /// must stay distinct or two actions become indistinguishable to an IntentFilter.
        /// </summary>
        public static readonly string INTENT_ACTION_REQ_LOC_RESPONSE = "TNM_INTENT_ACTION_REQ_LOC_RESPONSE";
        public static readonly string INTENT_ACTION_REQ_LOC_BG_START_RESPONSE = "TNM_INTENT_ACTION_REQ_LOC_BG_START_RESPONSE";
        public static readonly string INTENT_ACTION_REQ_LOC_BG_START_RESPONSE_URGENT = "TNM_NTENT_ACTION_REQ_LOC_BG_START_RESPONSE_URGENT";
        public static readonly string INTENT_ACTION_REQ_LOC_BG_STOP_RESPONSE = "TNM_INTENT_ACTION_REQ_LOC_BG_STOP_RESPONSE";
        public static readonly string INTENT_ACTION_LAUNCH_LISTENERS = "TNM_INTENT_ACTION_UPDATE_LOC";
        public static readonly string INTENT_ACTION_REQ_60MIN_ALARM_ANDROID_O = "TNM_INTENT_ACTION_REQ_60MIN_ALARM_ANDROID_O";
        public static readonly string INTENT_ACTION_REQ_10MIN_ALARM_ANDROID_O = "TNM_INTENT_ACTION_REQ_10MIN_ALARM_ANDROID_O";
        public static readonly string INTENT_ACTION_REQ_NETWORK_ALARM_ANDROID_O = "TNM_INTENT_ACTION_REQ_NETWORK_ALARM_ANDROID_O";
        public static readonly string INTENT_ACTION_REQ_5MIN_ALARM_PRE_O_LOCATION = "TNM_INTENT_ACTION_REQ_5MIN_ALARM";
        public static readonly string INTENT_ACTION_REQ_5MIN_ALARM_NETWORK_PRE_O = "TNM_INTENT_ACTION_REQ_5MIN_ALARM_PRE_O_NETWORK";
        public static readonly string INTENT_ACTION_REQ_1MIN_ALARM_PRE_O_BLE = "TNM_INTENT_ACTION_REQ_1MIN_ALARM";
        public static readonly string INTENT_ACTION_BLE_SCAN_ANDROID_O = "TNM_INTENT_ACTION_BLE_SCAN_ANDROID_O";
        public static readonly string INTENT_ACTION_BLE_SCAN_STOP_ANDROID_O = "TNM_INTENT_ACTION_BLE_SCAN_STOP_ANDROID_O";
        public static readonly string INTENT_ACTION_REQ_BLE_SCAN_26 = "TNM_INTENT_ACTION_REQ_BLE_SCAN_26";
        public static readonly string INTENT_ACTION_REQ_BLE_SCAN_25 = "TNM_INTENT_ACTION_REQ_BLE_SCAN_25";
        public static readonly string INTENT_ACTION_REQ_LOC_UPDATE_START = "TNM_INTENT_ACTION_REQ_LOC_UPDATE_START";
        public static readonly string INTENT_ACTION_REQ_LOC_UPDATE_STOP = "TNM_INTENT_ACTION_REQ_LOC_UPDATE_STOP";
        public static readonly string INTENT_ACTION_REQ_NETWORK_SEND = "TNM_INTENT_ACTION_REQ_NETWORK_SEND";
        public static readonly string INTENT_ACTION_REQ_NETWORK_SEND_URGENT = "TNM_INTENT_ACTION_REQ_NETWORK_SEND_URGENT";
        public static readonly string INTENT_ACTION_REPORT_MOBILE_TELEMETRY = "TNM_INTENT_ACTION_REPORT_MOBILE_TELEMETRY";
        public static readonly string INTENT_ACTION_REPORT_BLE = "TNM_INTENT_ACTION_REPORT_BLE";
        public static readonly string INTENT_ACTION_RESTORE_GEOFENCE = "TNM_INTENT_ACTION_RESTORE_GEOFENCE";
        /// <summary>
        /// Used as the name of an intent extra rather than an action, despite the region it sits
        /// in.
        /// </summary>
        public static readonly string INTENT_EXTRA_TELEMETRY_BUNDLE = "TNM_INTENT_EXTRA_TELEMETRY_BUNDLE";
        /// <summary>
        /// Same string the platform uses for its location-providers-changed broadcast, so a filter
        /// built from it receives that system broadcast.
        /// </summary>
        public static readonly string ANDROID_LOCATION_PROVIDERS_CHANGED = "android.location.PROVIDERS_CHANGED";

        #endregion

        #region LogTag Constants

        /// <summary>
        /// Not readonly, so any code can reassign the tag and every later read sees the new value.
        /// </summary>
        public static string AndroidLogTag = "ELOTLOGS";

        #endregion

        #region Service Constants

        /// <summary>
        /// Also writable statics; the two IDs differ because JobScheduler replaces a pending job
        /// that has the same ID.
        /// </summary>
        public static int JOB_ID = 1000;
        public static int GEOFENCE_JOB_ID = 573;

        #endregion

        #region BLE constants

        public static readonly string INTENT_BLE_SCAN_RESULTS = "TNM_INTENT_BLE_SCAN_RESULTS";
        public static readonly string INTENT_BLE_SCAN_DATETIME = "TNM_INTENT_BLE_SCAN_DATETIME";

        /// <summary>
        /// Unlike the static readonly strings, const values are copied into calling code at compile
        /// time, so a change needs the callers rebuilt.
        /// </summary>
        public const string BLE_ADDRESS = "BLE_ADDRESS";
        public const string BLE_NAME = "BLE_NAME";
        public const string BLE_RSSI = "BLE_RSSI";
        public const string BLE_POWER = "BLE_POWER";
        public const string BLE_ADVTPKT = "BLE_ADVTPKT";

        #endregion

        #region Location Constants

        public const string LOCATION_LAT = "LOCATION_LAT";
        public const string LOCATION_LONG = "LOCATION_LONG";
        public const string LOCATION_TIME = "LOCATION_TIME";
        public const string LOCATION_ACCU = "LOCATION_ACCU";

        #endregion

        #region Forground Service Constants

        public static readonly string ACTION_START_LOCATION_FG_SERVICE = "ACTION_START_LOCATION_FG_SERVICE";
        public static readonly string ACTION_START_LOCATION_FG_SERVICE_URGENT = "ACTION_START_LOCATION_FG_SERVICE_URGENT";
        public static readonly string ACTION_START_LOCATION_FG_SERVICE_ACCELEROMETER = "ACTION_START_LOCATION_FG_SERVICE_ACCELEROMETER";
        public static readonly string ACTION_STOP_LOCATION_FG_SERVICE = "ACTION_STOP_LOCATION_FG_SERVICE";
        public static readonly string ACTION_STOP_LOCATION_FG_SERVICE_URGENT = "ACTION_STOP_LOCATION_FG_SERVICE_URGENT";

        #endregion
        
        #region CONSTANTS

        /// <summary>
        /// Consecutive codes 14871 to 14880, all distinct; PendingIntents that differ only by
        /// request code are separate, so reusing a code would let one alarm's update or cancel hit
        /// another.
        /// </summary>
        public const int REQUEST_CODE_FETCH_LOCATION = 14871;
        public const int REQUEST_CODE_ALARM_10MIN = 14872;
        public const int REQUEST_CODE_NETWORK_ALARM_ANDROID_O = 14873;
        public const int REQUEST_CODE_ALARM_5MIN = 14874;
        public const int REQUEST_CODE_ALARM_1MIN = 14875;
        public const int REQUEST_CODE_BLE_SCAN_ANDROID_O = 14876;
        public const int REQUEST_CODE_FETCH_LOCATION_BG = 14877;
        public const int REQUEST_CODE_FETCH_LOCATION_BG_URGENT = 14878;
        public const int REQUEST_CODE_ALARM_5MIN_NETWORK_PRE_O = 14879;
        public const int REQUEST_CODE_ALARM_60MIN = 14880;

        /// <summary>
        /// Integer milliseconds computed at compile time, e.g. 60*60*1000 = 3,600,000, well within
        /// int range.
        /// </summary>
        public const int ALARM_60MIN_INTERVAL = 60*60*1000; //60 minutes in milliseconds
        public const int ALARM_10MIN_INTERVAL = 10*60*1000; //10 minute in milliseconds
        public const int ALARM_5MIN_INTERVAL = 5 * 60 * 1000; //5 minute in milliseconds
        public const int ALARM_3MIN_INTERVAL = 3 * 60 * 1000; //3 minute in milliseconds
        public const int ALARM_1MIN_INTERVAL = 1 * 60 * 1000; //1 minute in milliseconds
        public const int ALARM_5MIN_INTERVAL_NETWORK_PRE_O = 5 * 60 * 1000; //5 minute in milliseconds

        /// <summary>
        /// Long milliseconds: 60,000 for the scan period, 30,000 for the request interval and
        /// 15,000 for the fast interval, half the normal one.
        /// </summary>
        public const long LOC_SCAN_PERIOD = 1000 * 60; //Get current Location For 1 Minute
        public const long LOC_REQUEST_INTERVAL = 1000 * 30; //30 seconds
        public const long LOC_REQUEST_FAST_INTERVAL = 1000 * 15; //15 Second
        public const float LOCATION_ACCURACY_THRESHOLD_STATIONARY = 250;
        public const float LOCATION_ACCURACY_THRESHOLD_MOVINGSLOW = 1000;
        public const float LOCATION_ACCURACY_THRESHOLD_MOVINGFAST = 2000;

        /// <summary>
        /// 15 * 1000 = 15,000 milliseconds.
        /// </summary>
        public const long BLE_SCAN_PERIOD_PRE_O = 15 * 1000;

        /// <summary>
        /// The getter builds a new list on every access, so callers can change what they get
        /// without affecting other reads, and two reads are never the same instance.
        /// </summary>
        public static IList<string> ELTERA_ELOT_UUID => new List<string> { "0000FE00-0000-1000-8000-00805F9B34FB", "00006287-3C17-D293-8E48-14FE2E4DA212" };

        public const int FG_SERVICE_NOTIFICATION_ID = 15000;

        #endregion
    }
}
