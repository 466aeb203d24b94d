/*
 * Declares the read and write calls for one kind of tracker. Each call takes the ILXTracker to act
 * on and returns a Task, so every call is asynchronous and no tracker is bound to the interface
 * itself. Durations come back as TimeSpan, counts as int, sensor readings as double, and
 * identifiers and versions as string. The interface is IDisposable, so its owner ends its life
 * with Dispose.
 */
using System;
using System.Threading.Tasks;

namespace DalroTec
{
    /// <summary>
    /// An instance is exposed by ILXTrackerBasicService.EnterpriseTrackerInfoService.
    /// </summary>
    public interface ILXEnterpriseTrackerInfoService : IDisposable
    {
        Task<TimeSpan> ReadRunTime(ILXTracker tracker);
        Task<int> ReadResetCount(ILXTracker tracker);
        Task<int> ReadLifetimeBleConnectionCount(ILXTracker tracker);
        Task<TimeSpan> ReadTimeSpentConnected(ILXTracker tracker);
        Task<int> ReadLifetimeBleConnectionTimeoutCount(ILXTracker tracker);
        Task<TimeSpan> ReadLifetimeRemainAwakeTime(ILXTracker tracker);
        Task<int> ReadLifetimeBleOtaCount(ILXTracker tracker);
        Task<int> ReadLifetimeNvSaveCount(ILXTracker tracker);
        Task<double> ReadBleMcuTemperatureDegreesC(ILXTracker tracker);
        Task<TimeSpan> ReadTimeInShippingMode(ILXTracker tracker);
        /// <summary>
        /// Returns the stats as one EnterpriseTrackerStats object, instead of one value per call
        /// like the Read methods above.
        /// </summary>
        Task<EnterpriseTrackerStats> ReadAllStats(ILXTracker tracker);
        Task<string> ReadSerialNumber(ILXTracker tracker);
        Task<string> ReadBleAddress(ILXTracker tracker);
        Task<string> ReadFirmwareVersion(ILXTracker tracker);
        Task<string> ReadHardwareVersion(ILXTracker tracker);
        Task<string> ReadBootloaderVersion(ILXTracker tracker);
        Task<string> ReadDevicePropSoftDeviceVersion(ILXTracker tracker);
        Task<string> ReadModelNumber(ILXTracker tracker);
        /// <summary>
        /// Gathers the device information into one EnterpriseDeviceInformation object, instead of
        /// one string per call like the methods above.
        /// </summary>
        Task<EnterpriseDeviceInformation> ReadAllDeviceInformation(ILXTracker tracker);
        Task<string> ReadCurrentBleMcuMode(ILXTracker tracker);
        Task<double> ReadBatteryVolts(ILXTracker tracker);
        Task<double> ReadBatteryPercent(ILXTracker tracker);
        Task<double> ReadRailVolts(ILXTracker tracker);
        Task<ChargeState> ReadChargeStatus(ILXTracker tracker);
        Task<Histogram> ReadBatteryVoltageHistogram(ILXTracker tracker);
        Task<string> ReadBatteryChipId(ILXTracker tracker);
        Task<int> ReadSwipeCount(ILXTracker tracker);
        Task<int> ReadBuzzerTune(ILXTracker tracker);
        /// <summary>
        /// Returns a bare Task, so callers get no success flag, unlike WriteLedSettings, which
        /// yields a bool.
        /// </summary>
        Task WriteBuzzerTune(ILXTracker tracker, int tune);
        /// <summary>
        /// The duration is a count of whole seconds as an int, while ReadLifetimeTunePlayDuration
        /// reports durations as a TimeSpan.
        /// </summary>
        Task WriteBuzzerTuneDuration(ILXTracker tracker, int durationInSeconds);
        Task<int> ReadLifetimeTunePlayCount(ILXTracker tracker);
        Task<TimeSpan> ReadLifetimeTunePlayDuration(ILXTracker tracker);
        Task<LedSetting> ReadLedSettings(ILXTracker tracker);
        /// <summary>
        /// durationSeconds defaults to null when omitted, so the settings can be written without
        /// giving a duration; the bool result reports the outcome.
        /// </summary>
        Task<bool> WriteLedSettings(ILXTracker tracker, LedSetting newSettings, int? durationSeconds = null);
        Task<int> ReadLifetimeLedPatternPlayCount(ILXTracker tracker);
        Task<TimeSpan> ReadLifetimeLedPatternPlayDuration(ILXTracker tracker);
        Task<double> ReadCachedTemperatureDegreesC(ILXTracker tracker);
        Task<double> ReadMaximumTemperature(ILXTracker tracker);
        Task<double> ReadMinimumTemperature(ILXTracker tracker);
        Task<Histogram> ReadTemperatureHistogram(ILXTracker tracker);
        Task<double> ReadCachedHumidity(ILXTracker tracker);
        Task<double> ReadMaxHumidity(ILXTracker tracker);
        Task<double> ReadMinHumidity(ILXTracker tracker);
        Task<bool> ReadTempAndHumiditySignOn(ILXTracker tracker);
        Task<double> ReadAtmosphericPressure(ILXTracker tracker);
        Task<double> ReadVocGasses(ILXTracker tracker);
        Task<double> ReadLuminosity(ILXTracker tracker);
        /// <summary>
        /// Returns an int, whereas the hybrid service's method of the same name returns a bool.
        /// </summary>
        Task<int> AccelerometerSelfTest(ILXTracker tracker);
        Task<int> ReadAccelerometerLifetimeInterruptCount(ILXTracker tracker);
        Task<bool> ReadAccelerometerSignOn(ILXTracker tracker);
        /// <summary>
        /// The axis readings come back as short values, each in the range -32768 to 32767.
        /// </summary>
        Task<short[]> ReadAccelerometerXyz(ILXTracker tracker);
        Task<int> ReadAccelerometerRelativeTemperature(ILXTracker tracker);
        /// <summary>
        /// A ushort spans 0 to 65535, and WriteSamplingPeriod takes the same type, so a value that
        /// was read can be written back unchanged.
        /// </summary>
        Task<ushort> ReadSamplingPeriod(ILXTracker tracker);
        Task WriteSamplingPeriod(ILXTracker tracker, ushort samplingPeriod);
        Task<string> ReadWifiFirmwareVersion(ILXTracker tracker);
        Task<string> ReadWifiMacAddress(ILXTracker tracker);
        Task<string> ReadWifiEspSerialNumber(ILXTracker tracker);
        Task<string> ReadWifiEspBootloaderVersion(ILXTracker tracker);
        Task<bool> ReadWifiLastScanResult(ILXTracker tracker);
        Task<TimeSpan> ReadWifiOnTime(ILXTracker tracker);
        Task<string> ReadGpsSerialNumber(ILXTracker tracker);
        Task<string> ReadGpsFirmwareVersion(ILXTracker tracker);
        Task<string> ReadGpsHardwareVersion(ILXTracker tracker);
        Task<GpsResult> ReadGpsLastLockResult(ILXTracker tracker);
        /// <summary>
        /// Returns a GpsLock, a different type from the GpsResult that ReadGpsLastLockResult
        /// returns.
        /// </summary>
        Task<GpsLock> GetLastGpsLock(ILXTracker tracker);
        Task<TimeSpan> ReadGpsOnTime(ILXTracker tracker);
        Task<string> ReadCellularManufacturer(ILXTracker tracker);
        Task<string> ReadCellularModule(ILXTracker tracker);
        Task<string> ReadCellularFirmwareVersion(ILXTracker tracker);
        Task<string> ReadCellularSimImsi(ILXTracker tracker);
        Task<string> ReadCellularIccid(ILXTracker tracker);
        Task<string> ReadCellularImei(ILXTracker tracker);
        Task<TimeSpan> ReadCellularOnTime(ILXTracker tracker);
        Task<string> ReadCellularX509CertMd5(ILXTracker tracker);
        Task<string> ReadCellularX509PrivateMd5(ILXTracker tracker);
        Task<string> ReadCellularX509RootCACertMd5(ILXTracker tracker);
        Task<CellularUplinkResult> ReadCellularLastConnectionResult(ILXTracker tracker);
        /// <summary>
        /// Returns DeviceInformation, the type that ITrackerDeviceInformationChache stores in
        /// CachedDeviceInformation, while ReadAllDeviceInformation returns
        /// EnterpriseDeviceInformation.
        /// </summary>
        Task<DeviceInformation> GetDeviceInformation(ILXTracker tracker);
        /// <summary>
        /// The command goes in as one string, and the reply comes back as an array of strings.
        /// </summary>
        Task<string[]> SendConsoleCommand(ILXTracker tracker, string command);
    }
}
