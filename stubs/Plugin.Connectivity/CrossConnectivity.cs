// Stand-in for Plugin.Connectivity (CrossConnectivity.Current.IsConnected), reading the phone's network.
using AndroidStub;

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation
    {
        public bool IsConnected => Phone.NetworkOn;
    }

    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}
