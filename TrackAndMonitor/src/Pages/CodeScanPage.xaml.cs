/*
 * Runs a modal barcode scanner for QR, Code 128 and Data Matrix codes, and talks to the rest of
 * the app only through MessagingCenter. The first result closes the modal and sends the scanned
 * text. A cancel tap, a CancelQRScan message from App, or the help link closes it and sends a
 * cancel or help message instead. The isScanCompleted flag lets only one result through, and
 * OnAppearing and OnDisappearing pair the App flag with the cancel subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;

namespace TrackAndMonitor.Pages
{
    public partial class CodeScanPage : ContentPage
    {
        /// <summary>
        /// The constructor resets this to false; once a result sets it back, later results are
        /// ignored.
        /// </summary>
        bool isScanCompleted = true;
        public CodeScanPage(bool isSmbUser)
        {
            InitializeComponent();
            isScanCompleted = false;

            scannerView.Options = new MobileBarcodeScanningOptions
            {
                CameraResolutionSelector = HandleCameraResolutionSelectorDelegate,
                AutoRotate = false,
                UseFrontCameraIfAvailable = false,
                DisableAutofocus = false,
                TryHarder = true,
                PossibleFormats = new List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.QR_CODE, ZXing.BarcodeFormat.CODE_128, ZXing.BarcodeFormat.DATA_MATRIX }
            };

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                scannerView.AutoFocus();
            }

            // The flag picks the exit control: a cancel icon without the header, or the header
            // without the icon.
            if (isSmbUser == true)
            {
                labelMessage.Text = "To onboard or find your tracker scan the code on your device or packaging.";
                Header.IsVisible = false;
                cancelImage.IsVisible = true;
            }
            else
            {
                labelMessage.Text = "Scan the code on your device or packaging.";
                Header.IsVisible = true;
                cancelImage.IsVisible = false;
            }

        }
        public void OnScanCancelCommand(Object sender, EventArgs args)
        {
            CancelQRScan();
        }
        public void Handle_OnScanResult(ZXing.Result result)
        {
            // Results may keep arriving while the pop is pending, so the flag is checked and set
            // here to send success only once.
            if (isScanCompleted == false)
            {
                isScanCompleted = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Popping before sending means subscribers run after the scanner has left the
                    // modal stack.
                    await Navigation.PopModalAsync(false);
                    MessagingCenter.Send(result.Text, Helpers.Settings.QRCodeScanSuccess);
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.IsQrScanScreen = true;
            // Removed again in OnDisappearing, so App can close the scanner only while it is on
            // screen.
            MessagingCenter.Subscribe<App>(this, Helpers.Settings.CancelQRScan, (sender) =>
            {
                CancelQRScan();
            });
        }


        ZXing.Mobile.CameraResolution HandleCameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions)
        {
            // With no list from the camera, a fixed 1920x1080 request is returned and the fallback
            // logged.
            if (availableResolutions == null || availableResolutions.Count < 1)
            {
                AnalyticsHelper.TrackEvent("Scanner Opened with default Resolution");
                return new CameraResolution { Width = 1920, Height = 1080 };
            }

            // iOS takes the last listed resolution and other platforms the first; an empty list
            // has already returned above.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return availableResolutions.LastOrDefault();
            }
            else
            {
                return availableResolutions.FirstOrDefault();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.Instance.IsQrScanScreen = false;
            MessagingCenter.Unsubscribe<App>(this, Helpers.Settings.CancelQRScan);
        }
        void CancelQRScan()
        {
            // Same pop-then-send order as a result, but the payload is this page rather than
            // scanned text.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync(false);
                MessagingCenter.Send<CodeScanPage>(this, Helpers.Settings.QRCodeScanCancel);
            });
        }
        void HelpLinkTapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync(false);
                // This message name is a literal string, not a Settings key.
                MessagingCenter.Send<CodeScanPage>(this, "HelpLinkTapped");
            });
        }
    }
}
