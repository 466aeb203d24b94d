// Stand-in for Xamarin.Essentials' Platform.Init. The Essentials members the app calls read the phone
// directly, so there is nothing to keep from the activity.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
