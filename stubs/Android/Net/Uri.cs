// Stand-in for Android's Android.Net.Uri (Mono.Android): a URI kept as its text, with its scheme.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        /// <summary>The part before the first ':' (e.g. "package", "content"), or null.</summary>
        internal string Scheme => _text.IndexOf(':') is int i && i > 0 ? _text.Substring(0, i) : null;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}
