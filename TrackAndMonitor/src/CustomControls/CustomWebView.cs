using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TrackAndMonitor.CustomControls
{
    /// <summary>
    /// The web view that hosts the web app. The page calls the app by event name (the platform
    /// renderer's bridge calls InvokeAction), and the app answers through EvalJavaScript.
    /// </summary>
    public class CustomWebView : WebView
    {
        public Dictionary<string, Action> RegisterActionToWebPageEvent { get; set; }

        public Dictionary<string, Action<string>> RegisterActionToWebPageEventWithParam { get; set; }

        public bool IsPageLoadComplete { get; set; }

        public List<Cookie> CurrentCookieList { get; set; }

        public Func<string, Task<string>> EvalJavaScript { get; set; }

        public void InvokeAction(string eventName, string data)
        {
            if (RegisterActionToWebPageEvent != null && RegisterActionToWebPageEvent.TryGetValue(eventName, out var action))
            {
                action();
            }
            else if (RegisterActionToWebPageEventWithParam != null && RegisterActionToWebPageEventWithParam.TryGetValue(eventName, out var actionWithParam))
            {
                actionWithParam(data);
            }
        }

        public void CleanupAction()
        {
            RegisterActionToWebPageEvent = null;
            RegisterActionToWebPageEventWithParam = null;
        }
    }
}
