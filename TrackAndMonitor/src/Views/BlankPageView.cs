using Xamarin.Forms;

namespace TrackAndMonitor.Views
{
    /// <summary>
    /// A plain overlay that hides the web page while a document is being opened.
    /// </summary>
    public class BlankPageView : ContentView
    {
        public BlankPageView()
        {
            BackgroundColor = Color.White;
        }
    }
}
