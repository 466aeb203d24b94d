// Stand-in for Android's Android.Widget namespace (Mono.Android): the app imports it but calls nothing in it.
namespace Android.Widget
{
    internal static class NamespaceMarker
    {
    }
}
