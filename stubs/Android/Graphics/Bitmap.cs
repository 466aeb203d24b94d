// Stand-in for Android's Android.Graphics.Bitmap (Mono.Android): an image (a page's favicon).
namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap()
        {
        }
    }
}
