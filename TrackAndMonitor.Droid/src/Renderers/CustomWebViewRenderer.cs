/*
 * Hosts a CustomWebView in an Android WebView. The renderer configures the native view once,
 * rebinds a JavaScript bridge whenever the Forms element changes, and installs a page client and a
 * chrome client. The page client tracks load and redirect state and mirrors completion into the
 * element. After each finished page it copies that page's cookies into the element and publishes
 * an EvalJavaScript delegate. The client also stores the element in App.Instance, where the chrome
 * client reads its source URL to decide which origins get web permissions.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using TrackAndMonitor.CustomControls;
using TrackAndMonitor.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(TrackAndMonitor.Droid.Renderers.CustomWebViewRenderer))]
namespace TrackAndMonitor.Droid.Renderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Settings and clients are applied only on the first attach, when there is no old element.
        /// The bridge is removed for the old element and re-added for the new one, so the name
        /// jsBridge is rebound rather than registered twice.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.SetGeolocationEnabled(true);
                Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                Control.Settings.DomStorageEnabled = true;
                // The client keeps the element captured here; a later element swap does not
                // replace this client.
                Control.SetWebViewClient(new CustomWebViewClient(CustomWebView));
                Control.SetWebChromeClient(new GeoWebChromeClient());
            }
            // Removing JS interface to stop Crash: Bad set of Markers in Remote Objects Table.Please clear App data from App Info.

            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                (e.OldElement as CustomWebView)?.CleanupAction();
            }
            if (e.NewElement != null)
            {
                // JSBridge holds the renderer weakly, so the reference the WebView keeps to the
                // bridge does not keep the renderer alive.
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
            }
        }

        public CustomWebView CustomWebView => Element as CustomWebView;
    }

    /// <summary>
    /// _loadingFinished and _isRedirect together separate a redirect's finish from the finish of
    /// the page navigation lands on, so the post-load work runs only for the latter.
    /// </summary>
    class CustomWebViewClient : WebViewClient
    {
        readonly CustomWebView _customWebView;
        bool _isRedirect;
        bool _loadingFinished = true;

        internal CustomWebViewClient(CustomWebView customWebView)
        {
            _customWebView = customWebView;
            App.Instance.customWebView = customWebView;
        }

        /// <summary>
        /// Example: after a page is done (_loadingFinished true), a link click only clears the
        /// flag. If that load is redirected before finishing, this second call sees false and marks
        /// a redirect, so the next OnPageFinished is skipped.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // A navigation that starts while a page is still loading is a redirect.
            if (!_loadingFinished)
                _isRedirect = true;
            _loadingFinished = false;

            return base.ShouldOverrideUrlLoading(view, request);
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            _loadingFinished = false;
            _customWebView.IsPageLoadComplete = _loadingFinished;

            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            if (!_isRedirect)
            {
                _loadingFinished = true;
                _customWebView.IsPageLoadComplete = _loadingFinished;

                SetCookiesList(url);

                // The delegate posts the script to the main thread and awaits its callback from a
                // pool thread. The result is the callback's value turned into text by
                // JavascriptCallback.
                _customWebView.EvalJavaScript = async (js) =>
                {
                    System.Threading.ManualResetEvent reset = new System.Threading.ManualResetEvent(false);
                    string response = string.Empty;
                    Device.BeginInvokeOnMainThread(() =>
                     {
                         view.EvaluateJavascript(js, new JavascriptCallback((r) =>
                         {
                             response = r;
                             reset.Set();
                         }));
                     });
                    // WaitOne blocks a pool thread rather than the main thread, because the
                    // EvaluateJavascript callback needs the main thread to run.
                    await System.Threading.Tasks.Task.Run(() => reset.WaitOne());
                    return response;
                };
            }
            else
            {
                // The redirect's page is done; the page it leads to finishes as any other.
                _isRedirect = false;
            }
        }

        /// <summary>
        /// Rebuilds the element's cookie list for url. The list is cleared first, so a URL with no
        /// cookies leaves it empty. Example: "a=1; b=x=y; c" gives a=1 and b=x=y, because each part
        /// splits at its first '=' and parts without '=' are dropped. "k=" splits to one entry and
        /// is skipped.
        /// </summary>
        private void SetCookiesList(string url)
        {
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);

            if (_customWebView.CurrentCookieList == null)
            {
                _customWebView.CurrentCookieList = new System.Collections.Generic.List<System.Net.Cookie>();
            }
            else
            {
                _customWebView.CurrentCookieList.Clear();
            }

            var cookieHeader = cookieManager.GetCookie(url);
            if (cookieHeader == null)
            {
                return;
            }

            var allCookies = cookieHeader.Split(';');

            foreach (var cookies in allCookies.Where(cp => cp.Contains("=")))
            {
                var cookie = cookies.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (cookie.Length >= 2)
                {
                    // A name is cut at its first colon and then trimmed, so " x:y=1" yields name
                    // "x".
                    cookie[0] = cookie[0].Contains(":") ? cookie[0].Substring(0, cookie[0].IndexOf(":")) : cookie[0];
                    cookie[0] = cookie[0].Trim();
                    cookie[1] = cookie[1].EndsWith(";") ? cookie[1].Substring(0, cookie[1].Length - 1) : cookie[1];
                    cookie[1] = cookie[1].Trim();
                    // The header carries only name/value pairs, so each cookie is scoped to the
                    // host of url with path "/".
                    _customWebView.CurrentCookieList.Add(new System.Net.Cookie()
                    {
                        Name = cookie[0],
                        Value = cookie[1],
                        Path = "/",
                        Domain = new Uri(url).DnsSafeHost
                    });
                }
            }
        }

    }

    /// <summary>
    /// Convert.ToString turns a null value into an empty string before the action sees it.
    /// </summary>
    class JavascriptCallback : Java.Lang.Object, IValueCallback
    {
        System.Action<string> _callback;

        public JavascriptCallback(System.Action<string> callback)
        {
            _callback = callback;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            _callback?.Invoke(Convert.ToString(value));
        }
    }

    /// <summary>
    /// Each exported method is callable from page script as jsBridge.&lt;name&gt;. It forwards that
    /// name and its argument to the element's InvokeAction, and does nothing once the renderer has
    /// been collected.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        readonly WeakReference<CustomWebViewRenderer> _customWebViewRenderer;

        public JSBridge(CustomWebViewRenderer customRenderer)
        {
            _customWebViewRenderer = new WeakReference<CustomWebViewRenderer>(customRenderer);
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("scanQRCode")]
        public void ScanQRCode()
        {
            if (_customWebViewRenderer != null && _customWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                ((CustomWebView)hybridRenderer.Element).InvokeAction("scanQRCode", null);
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("openPDFViewer")]
        public void OpenPDFViewer(string pdfUrl)
        {
            if (_customWebViewRenderer != null && _customWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                ((CustomWebView)hybridRenderer.Element).InvokeAction("openPDFViewer", pdfUrl);
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("getGeoCoordinate")]
        public void GetGeoCoordinate()
        {
            if (_customWebViewRenderer != null && _customWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                ((CustomWebView)hybridRenderer.Element).InvokeAction("getGeoCoordinate", null);
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("openPhoneDialer")]
        public void OpenPhoneDialer(string phoneNumber)
        {
            if (_customWebViewRenderer != null && _customWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                ((CustomWebView)hybridRenderer.Element).InvokeAction("openPhoneDialer", phoneNumber);
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("sendEmail")]
        public void SendEmail(string toAddress)
        {
            if (_customWebViewRenderer != null && _customWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                ((CustomWebView)hybridRenderer.Element).InvokeAction("sendEmail", toAddress);
            }
        }
    }

    public class GeoWebChromeClient : WebChromeClient
    {
        public override void OnPermissionRequest(PermissionRequest request)
        {
            string[] requestedResources = request.GetResources();
            // Only the app's own web page (the origin of the web view's source) gets what it asks
            // for; a request from any other origin is denied.
            var appUrl = (App.Instance.customWebView?.Source as UrlWebViewSource)?.Url;

            // A grant needs at least one resource, a URL source, and an origin whose scheme, host
            // and port match the app URL's, ignoring case. Example: the same host over http while
            // the app page is https is denied, and so is every request while the source is HTML
            // rather than a URL.
            if (requestedResources.Count() > 0 && appUrl != null && Uri.TryCreate(request.Origin?.ToString(), UriKind.Absolute, out var origin)
                && Uri.Compare(origin, new Uri(appUrl), UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
            {
                foreach (var resource in requestedResources)
                {
                    System.Diagnostics.Debug.WriteLine(resource);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The grant is posted to the main thread and passes every requested resource.
                    request.Grant(request.GetResources());
                });
            }
            else
            {
                request.Deny();
            }
        }
        public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
        {
            // Returning true marks console messages as handled, so they do not go to the default
            // logging.
            return true;
        }

        /// <summary>
        /// Geolocation is granted to the asking origin without retaining the choice when the OS is
        /// below API 23 or fine location is granted. Otherwise the callback is not invoked here,
        /// and the settings popup check runs instead.
        /// </summary>
        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            var permissions = DependencyService.Get<ILocationService>().GetLocationPermissionAsync();

            var osVersion = (int)Build.VERSION.SdkInt;
            var accessFineLocation = (permissions == Plugin.Permissions.Abstractions.PermissionStatus.Granted);

            if (osVersion < 23 || (osVersion >= 23 && accessFineLocation))
            {
                callback?.Invoke(origin, true, false);
            }
            else
            {
                DependencyService.Get<ILocationService>().CheckLocationModeToShowPopup();
            }
        }
    }
}
