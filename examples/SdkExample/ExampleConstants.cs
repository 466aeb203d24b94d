using DalroTec;

namespace SdkExample
{
    /// <summary>
    /// The SDK's default constants with the app's own keys (hex text of 32-byte AES keys): the
    /// project key for the authentication challenge and the device key for the replies and commands.
    /// </summary>
    public class ExampleConstants : LXTrackerDefaultConstants, ILXTrackerConstants
    {
        private readonly string _projectKey;
        private readonly string _deviceKey;

        public ExampleConstants(string projectKey, string deviceKey)
        {
            _projectKey = projectKey;
            _deviceKey = deviceKey;
        }

        string ILXTrackerConstants.ELTERA_LOT_PROJECT_KEY => _projectKey;

        string ILXTrackerConstants.ELTERA_LOT_DEVICE_KEY => _deviceKey;

        string ILXTrackerConstants.LX_DEVICE_KEY => _deviceKey;
    }
}
