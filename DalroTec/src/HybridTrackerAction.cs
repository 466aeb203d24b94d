/*
 * Codes tracker actions in groups (0–5, 16–20, 31–35 and 224); ConfigureIndoorTracking is declared
 * last but holds the value 20.
 */
namespace DalroTec
{
    public enum HybridTrackerAction
    {
        FactoryReset = 0,
        Ship = 1,
        OTA = 2,
        Wake = 3,
        Sleep = 4,
        EspOTA = 5,
        Reconfigure = 16,
        Roaming = 17,
        LimitedZone = 18,
        Configured = 31,
        Motion = 32,
        NoMotion = 33,
        Pause = 34,
        TimeOut = 35,
        Rst = 224,
        ConfigureIndoorTracking = 20
    }
}
