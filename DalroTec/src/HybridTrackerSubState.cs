/*
 * Numbers tracker sub-states; None is zero, the default for an unset field.
 */
namespace DalroTec
{
    public enum HybridTrackerSubState
    {
        None = 0,
        Unconfigured = 1,
        Roaming = 2,
        LimitedZone = 3,
        NoMotion = 4,
        Motion = 5
    }
}
