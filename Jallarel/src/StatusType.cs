/*
 * Describes a two-byte status record: the first byte is a StatusType whose high nibble picks the
 * group of related values, and the second byte is a StatusResult saying how the tracker handled
 * the request. Each group fills its low nibble from 0 upward, so one group holds at most sixteen
 * types.
 */
namespace Jallarel
{
    /// <summary>
    /// The first byte written to and read from the status characteristic. Its high nibble is the
    /// StatusCategory.
    /// </summary>
    public enum StatusType : byte
    {
        /// <summary>
        /// The high nibble is 0, so this value falls in none of the groups below.
        /// </summary>
        NotSpecified = 0x00,

        /// <summary>
        /// The statistics group has high nibble 0x1; for StatsBleMcuTemperature, 0x18 gives group
        /// 0x1 and position 8 in the group.
        /// </summary>
        StatsRunTime = 0x10,
        StatsResetCount = 0x11,
        StatsBleConnectionCount = 0x12,
        StatsTimeSpentConnected = 0x13,
        StatsBleConnectionTimeoutCount = 0x14,
        StatsRemainAwakeTime = 0x15,
        StatsBleOtaCount = 0x16,
        StatsNvSaveCount = 0x17,
        StatsBleMcuTemperature = 0x18,
        StatsTimeInShippingMode = 0x19,

        /// <summary>
        /// The device property group has high nibble 0x2.
        /// </summary>
        DevicePropSerialNumber = 0x20,
        DevicePropBleAddress = 0x21,
        DevicePropFirmwareVersion = 0x22,
        DevicePropHardwareVersion = 0x23,
        DevicePropBootloaderVersion = 0x24,
        DevicePropSoftDeviceVersion = 0x25,
        DevicePropModelNumber = 0x26,
        DevicePropPatchVersion = 0x27,
        DevicePropBleMcuMode = 0x28,

        /// <summary>
        /// The battery group has high nibble 0x3.
        /// </summary>
        BatteryVolts = 0x30,
        BatteryPercent = 0x31,
        BatteryRailVolts = 0x32,
        BatteryChargeStatus = 0x33,
        BatteryVoltageHistogram = 0x34,
        BatteryChipId = 0x35,

        /// <summary>
        /// The user interface group has high nibble 0x4.
        /// </summary>
        UiSwipeCount = 0x40,
        UiBuzzerTune = 0x41,
        UiBuzzerTuneDuration = 0x42,
        UiTunePlayCount = 0x43,
        UiTunePlayDuration = 0x44,
        UiLedSettings = 0x45,
        UiLedPatternPlayCount = 0x46,
        UiLedPatternPlayDuration = 0x47,

        /// <summary>
        /// The environment group has high nibble 0x5; its low nibble runs past 9 to 0x5A, so the
        /// positions count in hex within the group.
        /// </summary>
        EnvironmentTemperature = 0x50,
        EnvironmentMaximumTemperature = 0x51,
        EnvironmentMinimumTemperature = 0x52,
        EnvironmentTemperatureHistogram = 0x53,
        EnvironmentHumidity = 0x54,
        EnvironmentMaximumHumidity = 0x55,
        EnvironmentMinimumHumidity = 0x56,
        EnvironmentSignOn = 0x57,
        EnvironmentAtmosphericPressure = 0x58,
        EnvironmentVocGasses = 0x59,
        EnvironmentLuminosity = 0x5A,

        /// <summary>
        /// The accelerometer group has high nibble 0x6.
        /// </summary>
        AccelerometerSelfTest = 0x60,
        AccelerometerInterruptCount = 0x61,
        AccelerometerSignOn = 0x62,
        AccelerometerXyz = 0x63,
        AccelerometerRelativeTemperature = 0x64,
        AccelerometerSamplingPeriod = 0x65,

        /// <summary>
        /// The Wi-Fi group has high nibble 0x7.
        /// </summary>
        WifiFirmwareVersion = 0x70,
        WifiMacAddress = 0x71,
        WifiEspSerialNumber = 0x72,
        WifiEspBootloaderVersion = 0x73,
        WifiLastScanResult = 0x74,
        WifiOnTime = 0x75,

        /// <summary>
        /// The GPS group has high nibble 0x8.
        /// </summary>
        GpsSerialNumber = 0x80,
        GpsFirmwareVersion = 0x81,
        GpsHardwareVersion = 0x82,
        GpsLastLockResult = 0x83,
        GpsLastLock = 0x84,
        GpsOnTime = 0x85,

        /// <summary>
        /// Read from the CatM1 status stack rather than the status characteristic.
        /// </summary>
        CellularManufacturer = 0x90,
        /// <summary>
        /// These members continue group 0x9 after CellularManufacturer and end at position 0xA.
        /// </summary>
        CellularModule = 0x91,
        CellularFirmwareVersion = 0x92,
        CellularSimImsi = 0x93,
        CellularIccid = 0x94,
        CellularImei = 0x95,
        CellularOnTime = 0x96,
        CellularX509CertMd5 = 0x97,
        CellularX509PrivateMd5 = 0x98,
        CellularX509RootCACertMd5 = 0x99,
        CellularLastConnectionResult = 0x9A
    }

    /// <summary>
    /// The high nibble of a StatusType.
    /// </summary>
    public enum StatusCategory : byte
    {
    }

    /// <summary>
    /// The second byte of a status value: how the tracker handled the request.
    /// </summary>
    public enum StatusResult : byte
    {
        /// <summary>
        /// A received byte other than these three still casts to StatusResult, but it has no named
        /// member.
        /// </summary>
        Success = 0x00,
        ListElementPending = 0x01,
        NonSpecificFailure = 0xFF
    }
}
