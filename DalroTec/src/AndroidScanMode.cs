/*
 * Maps four scan modes to integer codes, with LowPower at zero and Opportunistic at minus one.
 */
namespace DalroTec
{
    public enum AndroidScanMode
    {
        Balanced = 1,
        LowLatency = 2,
        LowPower = 0,
        Opportunistic = -1
    }

}
