// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs the platform services, and the Forms
// activity shows the application (its lifecycle as Forms' own activity forwards it).
using Android.Content;
using Android.OS;
using AndroidStub;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.PhoneDeviceInfo();
            // The idiom is always Phone here, whereas Forms on Android picks Tablet when the
            // smallest screen width is 600dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application _application;
        private bool _started;

        protected void LoadApplication(Application application)
        {
            _application = application;
            AppScreen.Show(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
                _application?.SendStart();
            else
                _application?.SendResume();
            _started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }
    }
}
