// Stand-in for Android's Android.App (Mono.Android): the application context and activities.
using Android.Content;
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

    public class Activity : Context
    {
        /// <summary>The phone opens the activity the intent asks for (e.g. the Bluetooth enable prompt).</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Show($"activity started: {intent.Action} (request {requestCode})");
        }
    }
}
