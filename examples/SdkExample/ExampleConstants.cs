using DalroTec;

namespace SdkExample
{
    /// <summary>
    /// The SDK's default constants with the app's own keys (hex text of 32-byte AES keys): the
    /// project key for the authentication challenge, the device key for the replies and commands,
    /// and the OTA key for the firmware header.
    /// </summary>
    public class ExampleConstants : LXTrackerDefaultConstants, ILXTrackerConstants
    {
        private readonly string _projectKey;
        private readonly string _deviceKey;
        private readonly string _otaKey;

        public ExampleConstants(string projectKey, string deviceKey, string otaKey = null)
        {
            _projectKey = projectKey;
            _deviceKey = deviceKey;
            _otaKey = otaKey;
        }

        string ILXTrackerConstants.ELTERA_LOT_PROJECT_KEY => _projectKey;

        string ILXTrackerConstants.ELTERA_LOT_DEVICE_KEY => _deviceKey;

        string ILXTrackerConstants.LX_DEVICE_KEY => _deviceKey;

        string ILXTrackerConstants.ELTERA_LOT_OTA_KEY => _otaKey ?? ELTERA_LOT_OTA_KEY;
    }
}
