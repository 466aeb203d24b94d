using System.Collections.Generic;

namespace TrackAndMonitor.Helpers
{
    /// <summary>
    /// Message keys and fixed texts shared by the pages.
    /// </summary>
    public static class Settings
    {
        public const string CancelQRScan = "CancelQRScan";
        public const string QRCodeScanSuccess = "QRCodeScanSuccess";
        public const string QRCodeScanCancel = "QRCodeScanCancel";

        public const string ELotAppUpdateHeading = "Update available";
        public const string ELotAppUpdateText = "A new version of Eltera Track and Monitor is available. Please update the app.";

        /// <summary>
        /// The tracker service UUIDs scanned for, the same list PersistentSettings.UuidFilterList defaults to.
        /// </summary>
        public static readonly List<string> UUIDDefaultList = new List<string>
        {
            "0000FE00-0000-1000-8000-00805F9B34FB",
            "0000FDD4-0000-1000-8000-00805F9B34FB",
            "0000FDA4-0000-1000-8000-00805F9B34FB"
        };
    }
}
