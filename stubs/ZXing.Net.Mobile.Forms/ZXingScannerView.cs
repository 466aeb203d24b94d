// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView and ZXingScannerPage: while scanning and on the page
// shown, the view reads what the phone's camera sees (AndroidStub.Phone.Scan) and raises OnScanResult.
using System;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool),
            typeof(ZXingScannerView), false, propertyChanged: (view, oldValue, newValue) => ((ZXingScannerView)view).CameraOn((bool)newValue));

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; }

        public event ScanResultDelegate OnScanResult;

        /// <summary>The stood-in camera is always in focus.</summary>
        public void AutoFocus()
        {
        }

        void CameraOn(bool on)
        {
            AndroidStub.Phone.CameraSees -= Sees;
            if (on)
            {
                AndroidStub.Phone.CameraSees += Sees;
            }
        }

        bool Sees(string text, string formatName)
        {
            var format = Enum.Parse<BarcodeFormat>(formatName, true);
            if (!OnScreen() || (Options?.PossibleFormats?.Count > 0 && !Options.PossibleFormats.Contains(format)))
            {
                return false;
            }
            // This stub builds the result with null raw bytes and result points, unlike a result
            // decoded by the library, which carries them.
            OnScanResult?.Invoke(new Result(text, null, null, format));
            return true;
        }

        /// <summary>True when the page holding this view is the one on top (the last modal page, else the main page's current page).</summary>
        bool OnScreen()
        {
            Element page = this;
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }
            var top = Application.Current?.MainPage;
            var modals = top?.Navigation.ModalStack;
            if (modals?.Count > 0)
            {
                top = modals[modals.Count - 1];
            }
            if (top is NavigationPage navigation)
            {
                top = navigation.CurrentPage;
            }
            return page != null && page == top;
        }
    }

    public class ZXingScannerPage : ContentPage
    {
        readonly ZXingScannerView scanner;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            scanner = new ZXingScannerView { Options = options };
            scanner.OnScanResult += result => OnScanResult?.Invoke(result);
            var grid = new Grid();
            grid.Children.Add(scanner);
            // With no customOverlay this stub adds nothing over the scanner, unlike the library's
            // page, which adds its default overlay.
            if (customOverlay != null)
            {
                grid.Children.Add(customOverlay);
            }
            Content = grid;
        }

        public bool IsScanning
        {
            get => scanner.IsScanning;
            set => scanner.IsScanning = value;
        }

        public event ScanResultDelegate OnScanResult;
    }
}
