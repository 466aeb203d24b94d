/*
 * NotConfigured is 0 and so the default TrackerMode; WiFiSecurity likewise counts up from None as
 * 0.
 */
namespace DalroTec
{
    public enum TrackerMode
    {
        NotConfigured,
        AlwaysHome,
        Roaming
    }

    public enum WiFiSecurity
    {
        None,
        WEP,
        WPA,
        WPA2
    }
}
