// Stand-in for AndroidX Core's AndroidX.Core.Content.ContextCompat: permission checks (the phone's
// permissions) and the app's colours.
using Android.Content;
using Android.Content.PM;
using AndroidStub;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
            => Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }
}
