// Stand-in for ZXing.Net.Mobile's scanning options (ZXing.Mobile.MobileBarcodeScanningOptions, CameraResolution).
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }

        public bool? AutoRotate { get; set; }

        public bool? UseFrontCameraIfAvailable { get; set; }

        public bool DisableAutofocus { get; set; }

        public bool? TryHarder { get; set; }

        /// <summary>The formats the scanner reads; empty or null reads all.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}
