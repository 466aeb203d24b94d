// Stand-in for Android's Android.App (Mono.Android): the application context and activities.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidStub;

namespace Android.App
{
    public class Application : Context
    {
        private static Context _context;

        public Application()
        {
            _context = this;
        }

        /// <summary>The running app's context; the last Application created, or a plain one.</summary>
        public static Context Context => _context ?? new Application();
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    /// <summary>
    /// An activity; the phone drives its lifecycle through the Perform* calls, on the main thread.
    /// </summary>
    public class Activity : Context
    {
        /// <summary>The phone opens the activity the intent asks for (e.g. the Bluetooth enable prompt) over this one.</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivityForResult(this, intent, requestCode);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
