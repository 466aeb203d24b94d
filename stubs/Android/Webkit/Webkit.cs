// Stand-in for Android's Android.Webkit (Mono.Android): the web view that shows the app's web page.
// The page itself is the phone's: it calls the app through the JavaScript interfaces added here
// (Phone.CallPage), and what the app runs in the page is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using AndroidStub;

namespace Android.Webkit
{
    public class WebView : Java.Lang.Object
    {
        internal static readonly List<WebView> Shown = new List<WebView>();
        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private WebViewClient _client = new WebViewClient();

        public WebView(Context context)
        {
            lock (Shown) Shown.Add(this);
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void SetWebChromeClient(WebChromeClient client) { }

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;

        public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);

        /// <summary>The page loads after the call returns, as on a phone: its start and finish reach the client on the main thread.</summary>
        public void LoadUrl(string url)
        {
            Url = url;
            Phone.Show($"web view loads {url}");
            Phone.Post(() =>
            {
                _client.OnPageStarted(this, url, null);
                _client.OnPageFinished(this, url);
            });
        }

        public void Reload() => LoadUrl(Url);

        /// <summary>The page runs the script; it answers what the user gave for it (Phone.PageAnswers), else "null", as a page whose function returns nothing.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Phone.Show($"page runs: {script}");
            if (resultCallback != null)
                Phone.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String(Phone.PageAnswers.TryGetValue(script, out var answer) ? answer : "null")));
        }

        /// <summary>
        /// The page calls a method of an added JavaScript interface, on a bridge thread; false when the page has no such interface or method.
        /// </summary>
        internal bool CallInterface(string name, string method, string[] args)
        {
            if (!_interfaces.TryGetValue(name, out var target))
                return false;
            var exported = target.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttributesData()
                .Any(a => a.AttributeType.Name == "ExportAttribute" && (string)a.ConstructorArguments[0].Value == method));
            if (exported == null)
                return false;
            Task.Run(() => exported.Invoke(target, exported.GetParameters().Select((p, i) => i < args.Length ? args[i] : null).ToArray()));
            return true;
        }
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }

        public bool DomStorageEnabled { get; set; }

        public void SetGeolocationEnabled(bool flag) { }
    }

    public interface IWebResourceRequest
    {
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request) { }

        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;

        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        public string[] GetResources() => Array.Empty<string>();

        public Android.Net.Uri Origin { get; }

        public void Grant(string[] resources) { }

        public void Deny() { }
    }

    public class ConsoleMessage : Java.Lang.Object
    {
    }

    public class GeolocationPermissions : Java.Lang.Object
    {
        public interface ICallback
        {
            void Invoke(string origin, bool allow, bool retain);
        }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    /// <summary>The page's cookies; the phone's page sets none.</summary>
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptCookie(bool accept) { }

        public string GetCookie(string url) => null;
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Java.Lang
{
    public sealed class String : Object
    {
        private readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }
}

namespace Java.Interop
{
    /// <summary>Exports a method to Java (here: to the web page) under the given name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
