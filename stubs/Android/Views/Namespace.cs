// Stand-in for Android's Android.Views namespace (Mono.Android): the app imports it but calls nothing in it.
namespace Android.Views
{
    internal static class NamespaceMarker
    {
    }
}
