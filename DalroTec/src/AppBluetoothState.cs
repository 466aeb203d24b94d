/*
 * Lists Bluetooth tracker states as integer codes spaced mostly sixteen apart; NotAuthorized and
 * BleNotSupported sit next to each other at 32 and 33.
 */
namespace DalroTec
{
    #region Enums

    public enum AppBluetoothState
    {
        LXBluetoothTrackerStateNotEnabled = 0, // waiting for proper state
        LXBluetoothTrackerStateUnknown = 16,
        LXBluetoothTrackerStateNotAuthorized = 32,
        LXBluetoothTrackerStateBleNotSupported = 33,
        LXBluetoothTrackerStateResetting = 48,
        LXBluetoothTrackerStatePoweredOff = 64,
        LXBluetoothTrackerStatePoweredOn = 80,
        LXBluetoothTrackerStateScanning = 96
    }

    #endregion
}
