// Stand-in for Android's Android.Media.AudioAttributes (Mono.Android): how a sound plays (a channel's sound).
namespace Android.Media
{
    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes()
        {
        }
    }
}
