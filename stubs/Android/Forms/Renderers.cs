// Stand-in for Xamarin.Forms.Platform.Android's renderers: a renderer gets its Forms element through
// OnElementChanged and drives the Android view (Control) behind it.
using System;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    internal interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : Java.Lang.Object
    {
        protected ViewRenderer(Context context)
        {
            Context = context;
        }

        protected Context Context { get; }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// Only OnElementChanged is raised here; the Forms renderer also follows the element's
        /// property changes and passes them to OnElementPropertyChanged.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.OldElement is IWebViewController oldController)
            {
                oldController.EvalRequested -= OnEvalRequested;
                oldController.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
                oldController.ReloadRequested -= OnReloadRequested;
            }
            if (e.NewElement is IWebViewController controller)
            {
                controller.EvalRequested += OnEvalRequested;
                controller.EvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
                controller.ReloadRequested += OnReloadRequested;
                // Only URL sources are loaded here; the Forms WebViewRenderer also loads HTML
                // sources, handles back and forward requests and raises Navigating and Navigated.
                if (e.NewElement.Source is UrlWebViewSource source)
                    Control.LoadUrl(source.Url);
            }
        }

        private void OnEvalRequested(object sender, EvalRequested e) => Control.EvaluateJavascript(e.Script, null);

        private Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            var result = new TaskCompletionSource<string>();
            Control.EvaluateJavascript(script, new ValueCallback(result));
            return result.Task;
        }

        private void OnReloadRequested(object sender, EventArgs e) => Control.Reload();

        private class ValueCallback : Java.Lang.Object, global::Android.Webkit.IValueCallback
        {
            private readonly TaskCompletionSource<string> _result;

            public ValueCallback(TaskCompletionSource<string> result) => _result = result;

            public void OnReceiveValue(Java.Lang.Object value) => _result.TrySetResult(value?.ToString());
        }
    }
}

namespace Xamarin.Forms
{
    /// <summary>Exports a renderer for a Forms element type (the platform assembly defines it, as Forms' own does).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
