/*
 * Numbers tracker operating modes; Error is zero, so an unset value reads as Error.
 */
namespace DalroTec
{
    public enum HybridTrackerMode
    {
        Error = 0,
        Factory = 1,
        Configuration = 2,
        Roaming = 3,
        LimitedZone = 4,
        Indoor = 5
    }
}
