// Stand-in for AndroidX AppCompat: the activity base class Forms activities derive from.
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
