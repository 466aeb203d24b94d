/*
 * Shows a prompt asking the user to turn on location, with heading and label text picked from the
 * bindable IsDeviceLocationEnabled flag. When tapped, it opens either the device's location
 * settings or the app's settings through the IPhoneSettings dependency service. The text is set
 * once in the constructor and again whenever the flag changes.
 */
using System;
using Xamarin.Forms;
using TrackAndMonitor.Interfaces;

namespace TrackAndMonitor.Views
{
    public partial class LocationRequiredView : ContentView
    {
        public static readonly BindableProperty IsDeviceLocationEnabledProperty =
           BindableProperty.Create(nameof(IsDeviceLocationEnabled), typeof(bool), typeof(LocationRequiredView));

        /// <summary>
        /// The flag has no explicit default, so it reads false here and the "Enable Location
        /// Services" wording shows until a binding sets it.
        /// </summary>
        public LocationRequiredView()
        {
            InitializeComponent();
            TrackHeadingText.Text = IsDeviceLocationEnabled ? "Enable App Location Service" : "Enable Location Services";
            TrackLabelText.Text = IsDeviceLocationEnabled ? "To locate your assets, you need to enable your app location." : "To locate your assets, you need to enable Location Services.";
        }

        public bool IsDeviceLocationEnabled
        {
            get
            {
                return (bool)GetValue(IsDeviceLocationEnabledProperty);
            }
            set
            {
                SetValue(IsDeviceLocationEnabledProperty, value);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only this property's change refreshes the text; without it the labels keep the
            // constructor's wording.
            if (propertyName == IsDeviceLocationEnabledProperty.PropertyName)
            {
                TrackHeadingText.Text = IsDeviceLocationEnabled ? "Enable App Location Service" : "Enable Location Services";
                TrackLabelText.Text = IsDeviceLocationEnabled ? "To locate your assets, you need to enable your app location." : "To locate your assets, you need to enable Location Services.";
            }
        }

        void OnTurnOnLocationTapped(object sender, EventArgs args)
        {
            // False means device location is off, so the system location page opens; true opens
            // the app's own settings page instead.
            if (!IsDeviceLocationEnabled)
            {
                DependencyService.Get<IPhoneSettings>().OpenLocationSettings();
            }
            else
            {
                DependencyService.Get<IPhoneSettings>().OpenAppSettings();
            }
            // Cleared after either settings page opens.
            AppContext.IsPauseMainPageOnAppearing = false;
        }
    }
}
