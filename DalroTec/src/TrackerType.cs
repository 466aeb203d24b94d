/*
 * Stores each tracker kind as one byte. Casting a byte that names no member, such as 0x07, gives
 * an unnamed TrackerType rather than an exception, so code that switches on it needs a default
 * branch.
 */
namespace DalroTec
{
    public enum TrackerType : byte
    {
        Unknown                         = 0x00,
        BluetoothTracker                = 0x01,
        HybridTracker                   = 0x02,
        ElteraEnterpriseBleTracker     = 0x03,
        ElteraEnterpriseHybridTracker  = 0x04,
        ElteraCatm1EnterpriseTracker   = 0x05,
        LxCatm1Tracker                  = 0x06,
        SystemTester                    = 0x08,
        NannyNode                       = 0x09,
        LxBleTracker                    = 0x0A,
        LxHybridTracker = 0x0B,
        CATM1 = 0x0C,
        LotNortenorCatM1ATT = 0x0D,
        LotNortenorCatM1Verizon = 0x0E
    }
}
