/*
 * Numbers top-level tracker states from zero to eight; None is the zero default.
 */
namespace DalroTec
{
    public enum HybridTrackerStates
    {
        None = 0,
        Passive = 1,
        Paused = 2,
        Armed = 3,
        Active = 4,
        FactoryTest = 5,
        Awake = 6,
        Shipping = 7,
        Indoor = 8
    }
}
