// Stand-in for Google Play services' activity recognition (Android.Gms.Location): the client and the result
// it sends. What the phone detects (Phone.SetMotion) goes to every PendingIntent registered, as an
// ActivityRecognitionResult extra.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Task = Android.Gms.Tasks.Task;

namespace Android.Gms.Location
{
    public class ActivityRecognitionClient : Java.Lang.Object
    {
        private static readonly List<PendingIntent> Requests = new List<PendingIntent>();

        public ActivityRecognitionClient(Context context)
        {
        }

        /// <summary>The detection interval aside, each motion the phone detects is delivered.</summary>
        public Task RequestActivityUpdates(long detectionIntervalMillis, PendingIntent callbackIntent)
        {
            lock (Requests)
            {
                if (!Requests.Contains(callbackIntent)) Requests.Add(callbackIntent);
            }
            return new Task();
        }

        public Task RemoveActivityUpdates(PendingIntent callbackIntent)
        {
            lock (Requests) Requests.Remove(callbackIntent);
            return new Task();
        }

        internal static void Deliver(int detectedActivityType)
        {
            List<PendingIntent> requests;
            lock (Requests) requests = new List<PendingIntent>(Requests);
            foreach (var request in requests)
            {
                // Each result holds only this one activity, with no confidence, unlike Play
                // services, whose result lists the probable activities with a confidence for each.
                var result = new ActivityRecognitionResult(new DetectedActivity(detectedActivityType));
                request.Send(new Intent().Put(ActivityRecognitionResult.Extra, result));
            }
        }
    }

    public sealed class ActivityRecognitionResult : Java.Lang.Object, IParcelable
    {
        internal const string Extra = "com.google.android.location.internal.EXTRA_ACTIVITY_RESULT";

        internal ActivityRecognitionResult(DetectedActivity mostProbableActivity)
        {
            MostProbableActivity = mostProbableActivity;
        }

        public DetectedActivity MostProbableActivity { get; }

        public static ActivityRecognitionResult ExtractResult(Intent intent) => intent.GetParcelableExtra(Extra) as ActivityRecognitionResult;
    }

    public sealed class DetectedActivity : Java.Lang.Object
    {
        public const int InVehicle = 0;
        public const int OnBicycle = 1;
        public const int OnFoot = 2;
        public const int Still = 3;
        public const int Unknown = 4;
        public const int Walking = 7;
        public const int Running = 8;

        internal DetectedActivity(int type)
        {
            Type = type;
        }

        public int Type { get; }
    }
}
