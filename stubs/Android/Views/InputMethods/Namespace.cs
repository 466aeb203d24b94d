// Stand-in for Android's Android.Views.InputMethods namespace (Mono.Android): the app imports it but calls nothing in it.
namespace Android.Views.InputMethods
{
    internal static class NamespaceMarker
    {
    }
}
