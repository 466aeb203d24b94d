// Stand-in for the Plugin.CurrentActivity package: the activity in the foreground.
using Android.App;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Init only stores the activity; the plugin also tracks later ones.
    /// </summary>
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Android.OS.Bundle bundle);
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; set; }

        public void Init(Activity activity, Android.OS.Bundle bundle) => Activity = activity;
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}
