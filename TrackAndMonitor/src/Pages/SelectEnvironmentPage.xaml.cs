/*
 * Lets the user pick an environment, then replaces this page with MainPage. On appearing, an
 * environment that already exists triggers the swap at once; otherwise a list selection or a
 * "CustomUrlEnviromentSelected" message triggers it. The swap inserts MainPage below this page and
 * pops this page, so MainPage becomes current without a push. A "BluetoothOff" message shows an
 * alert that can open the Bluetooth settings.
 */
using Microsoft.AppCenter.Crashes;
using System;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Models;
using TrackAndMonitor.ViewModels;
using Xamarin.Forms;

namespace TrackAndMonitor.Pages
{
    public partial class SelectEnvironmentPage : ContentPage
    {
        /// <summary>
        /// Null unless BindingContext is a SelectEnvironmentViewModel.
        /// </summary>
        private SelectEnvironmentViewModel _vm => BindingContext as SelectEnvironmentViewModel;

        public SelectEnvironmentPage()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<string>(this, "CustomUrlEnviromentSelected", OnCustomUrlEnvSelected);
            MessagingCenter.Subscribe<string>(this, "BluetoothOff", OnBluetoothStateChanged);
        }

        async void OnCustomUrlEnvSelected(string obj)
        {
            Navigation.InsertPageBefore(new MainPage(), this);
            await Navigation.PopAsync().ConfigureAwait(false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_vm.CheckIfEnviromentExists())
            { 
                Navigation.InsertPageBefore(new MainPage(), this);
                await Navigation.PopAsync().ConfigureAwait(false);
            }
        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem;

           // The selected item's ToString text is stored as the environment.
           _vm.SetEnviroment(item.ToString());
            Navigation.InsertPageBefore(new MainPage(), this);
            await Navigation.PopAsync().ConfigureAwait(false);
        }

        async void OnBluetoothStateChanged(string btState)
        {
            if ("BluetoothOff".Equals(btState))
            {
                // DisplayAlert returns true when "Turn On" is tapped.
                bool isRetry = await DisplayAlert("Bluetooth is Turned off", "Please turn on Bluetooth", "Turn On", "Cancel");

                if (isRetry)
                {
                     DependencyService.Get<IPhoneSettings>().OpenBluetoothSettings();
                }
            }
        }
    }
}
