/*
 * Modal scanner page that, on a scan, stops scanning, closes itself on the main thread and then
 * broadcasts the decoded text through MessagingCenter under the Settings.QRCodeScanSuccess key.
 */
using System;
using Newtonsoft.Json.Linq;
using TrackAndMonitor.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace TrackAndMonitor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZXingScannerPage : ZXing.Net.Mobile.Forms.ZXingScannerPage
    {
        public ZXingScannerPage() : base(null, null)
        {
            InitializeComponent();
        }

        public void Handle_OnScanResult (Result result)
        {
            IsScanning = false;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync();

                // Sent after the pop, so receivers act once the scanner page is gone.
                MessagingCenter.Send(result.Text, Settings.QRCodeScanSuccess);
            });
        }
    }
}
