// Stand-in for Android's Android.Text namespace (Mono.Android): the app imports it but calls nothing in it.
namespace Android.Text
{
    internal static class NamespaceMarker
    {
    }
}
