/*
 * Full-screen page that ignores the back button and, on each app-resumed message, removes itself
 * once location permission is granted.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TrackAndMonitor.Managers;
using TrackAndMonitor.Interfaces;

namespace TrackAndMonitor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationServiceOffPage : ContentPage
    {
        public LocationServiceOffPage ()
        {
            InitializeComponent ();

            MessagingCenter.Subscribe<App>(this, "App Resumed", OnAppResumed);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // pop this page.
            return true;
        }

        private void OnAppResumed(App obj)
        {
            // Result blocks the calling thread until the permission check completes.
            if(LocationServiceManager.IsLocationPermissionGranted().Result)
            {
                // Unsubscribing before popping stops a later resume from popping again.
                MessagingCenter.Unsubscribe<App>(this, "App Resumed");
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// On open location tap event, this will open the general settings on the device
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Arguments</param>
        private void OnTurnOnLocationTapped(object sender, System.EventArgs args)
        {
            DependencyService.Get<IPhoneSettings>().OpenGeneralSettings();
        }
    }
}
