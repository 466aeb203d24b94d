/*
 * Device operations for one tracker family: buzzer setup, counters, IMEI, battery level, device
 * information, button-press notifications and Wi-Fi scanning. Requests run through
 * IOScheduler.RunIoSequence, whose io argument supplies the read and write template methods. The
 * read-event override feeds button-press counts to the subscribed tracker and passes Wi-Fi scan
 * fragments to WiFiScanNotify. A Wi-Fi scan is shared between WiFiScan, which clears the results,
 * enables notifications, installs the completion sources and writes the scan command, and
 * WiFiScanNotify, which collects fragments and completes the scan once 10 s pass without a new
 * fragment.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using DalroTec;
using Jallarel.IOScheduling;

namespace Jallarel
{
    public class NortenorBluetoothTrackerCBC : BaseBluetoothCBCs, INortenorBluetoothTrackerInfoService
    {
		const string WIFI_SCAN_COMMAND = "00";
		const byte API_STATUS_SUCCESS = 0x0a;

		/// <summary>
		/// True only while SetBuzzerTune's two writes are in progress.
		/// </summary>
		bool _buzzerTuneSurpressNotify;
		/// <summary>
		/// Set with _buttonPressSubTracker by EnableButtonPressNotify; both gate the button-press
		/// branch of the read handler.
		/// </summary>
		bool _buttonPressNotify;
		/// <summary>
		/// Replaced and cancelled on every scan fragment; the watcher for the latest fragment
		/// completes the scan when 10 s pass without another one.
		/// </summary>
		TaskCompletionSource<bool> _wifiScanProcessCompletionSource;
		/// <summary>
		/// Completion source of the scan in progress, installed by WiFiScan and cleared when the
		/// scan ends or its write fails; null means fragments are ignored.
		/// </summary>
		TaskCompletionSource<bool> _wifiScanCompletedNotification;
		/// <summary>
		/// Filled by WiFiScanNotify, cleared at the start of each WiFiScan, and returned to the
		/// caller as the same list instance.
		/// </summary>
		List<WiFiGateway> wifiScanResults = new List<WiFiGateway>();
		ILXTracker _buttonPressSubTracker;

		public NortenorBluetoothTrackerCBC(ILXTrackerBasicService service)
			: base(service)
        {
        }

		#region INortenorBluetoothTrackerInfoService
		/// <summary>
		/// Writes play count 4 in two bytes (04 00 on a little-endian platform), then the tune in
		/// one byte; the first write's result is ignored and the second one's is returned.
		/// </summary>
		public Task<bool> SetBuzzerTune(ILXTracker tracker, int tune = 1)
		{
			return IOScheduler.RunIoSequence(async (io) =>
			{
				try
				{
					this._buzzerTuneSurpressNotify = true;
					var playResult = await io.WriteAPITemplate(tracker,
						_nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERPLAYCOUNT_CBC,
						BitConverter.GetBytes(4), 2,
						_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
					return await io.WriteAPITemplate(tracker,
						_nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERTUNE_CBC,
						BitConverter.GetBytes(tune), 1,
						_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
				}
				finally
				{
					// Reset in finally so an exception from either write still clears the flag.
					this._buzzerTuneSurpressNotify = false;
				}
			});
		}

        /// <summary>
        /// Sends the single byte 1 to the check-in characteristic; any exception becomes false.
        /// </summary>
        public Task<bool> ForceDeviceCheckIn(ILXTracker tracker)
		{
			var checkIn = 1;
			return IOScheduler.RunIoSequence(async (io) =>
			{
				try
				{
					return await io.WriteAPITemplate(tracker,
						_nativeImplement.ConstantsConfig.CATM1_NORTENOR_FORCE_CHECK_IN_CBC,
						BitConverter.GetBytes(checkIn),
						1,
						_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
				}
				catch (Exception)
				{
					return false;
				}
			});
		}

		/// <summary>
		/// Counters are read as 4-byte integers; -1 means the read failed.
		/// </summary>
		public Task<int> GetTotalAwakeDuration(ILXTracker tracker)
		{
			return IOScheduler.RunIoSequence(io => io.ReadIntAPITemplate(tracker,
																		_nativeImplement.ConstantsConfig.ELTERA_LOT_TOTALAWAKEDURATION_CBC,
																		4,
																		_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
		}

		public Task<int> GetBuzzerPlayCount(ILXTracker tracker)
		{
			return IOScheduler.RunIoSequence(io => io.ReadIntAPITemplate(tracker,
				_nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERPLAYCOUNT_CBC,
				4,
				_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
		}

		public Task<int> GetBuzzerPlayDuration(ILXTracker tracker)
		{
			return IOScheduler.RunIoSequence(io => io.ReadIntAPITemplate(tracker,
				_nativeImplement.ConstantsConfig.ELTERA_LOT_BUZZERPLAYDURATION_CBC,
				4,
				_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
		}

		public Task<int> GetButtonPressCount(ILXTracker tracker)
		{
			return IOScheduler.RunIoSequence(io => io.ReadIntAPITemplate(tracker,
				_nativeImplement.ConstantsConfig.ELTERA_LOT_BUTTONPRESS_CBC,
					4,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
		}

		public Task<int> GetConnectionCount(ILXTracker tracker)
		{
			return IOScheduler.RunIoSequence(io => io.ReadIntAPITemplate(tracker,
				_nativeImplement.ConstantsConfig.ELTERA_LOT_CONNECTIONCOUNT_CBC,
				4,
				_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
		}

		public Task<int> GetTotalConnectionDuration(ILXTracker tracker)
		{
			return IOScheduler.RunIoSequence(io => io.ReadIntAPITemplate(tracker,
				_nativeImplement.ConstantsConfig.ELTERA_LOT_TOTALCONNECTDURATION_CBC,
				4,
				_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
		}

		public async Task<string> GetImei(ILXTracker tracker)
		{
			var imeiBytes = await IOScheduler.RunIoSequence(async (io) =>
			{
				return await io.ReadBytesAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_IMEI_CBC,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
			});
			// Decoded as UTF-8; null when the read failed.
			return imeiBytes == null ? null : Encoding.UTF8.GetString(imeiBytes, 0, imeiBytes.Length);
		}
					
		/// <summary>
		/// Calls the native service directly instead of going through IOScheduler. On success it
		/// records the tracker to update, or clears it when disabling; on failure the earlier state
		/// is kept.
		/// </summary>
		public bool EnableButtonPressNotify(ILXTracker tracker, bool enable)
		{
			if (!_nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, _nativeImplement.ConstantsConfig.ELTERA_LOT_BUTTONPRESS_CBC, enable))
			{
				return false;
			}
			_buttonPressNotify = enable;
			_buttonPressSubTracker = enable ? tracker : null;
			return true;
		}

        /// <summary>
        /// One-byte percentage, read from a battery service UUID in place of the tracker's own
        /// service.
        /// </summary>
        public async Task<int> GetBatteryInformation(ILXTracker tracker)
        {
			return await IOScheduler.RunIoSequence(io => io.ReadIntAPITemplate(tracker,
				_nativeImplement.ConstantsConfig.CATM1_NORTENOR_BATTERY_INFO_PERCENTAGE_CBC,
				1,
				_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
				_nativeImplement.ConstantsConfig.CATM1_NORTENOR_BATTERY_INFO_SVC_UUID));
        }

        /// <summary>
        /// Returns the tracker's cached value when it implements ITrackerDeviceInformationChache
        /// and has one. Otherwise it makes six sequential reads in one IO sequence, turns each
        /// failed read into "N/A", and caches the result even when every field is "N/A".
        /// </summary>
        public async Task<DeviceInformation> GetDeviceInformation(ILXTracker tracker)
        {
			var deviceInfoCache = tracker as ITrackerDeviceInformationChache;
			if (deviceInfoCache?.CachedDeviceInformation != null)
			{
				return deviceInfoCache.CachedDeviceInformation;
			}
			var deviceInformation = await IOScheduler.RunIoSequence(async (io) =>
			{
				var manufacturer = await io.ReadBytesAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_MANUFACTURER_NAME_INFO_CBC,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_DEVICE_INFO_SVC_UUID);
				var manufacturerName = manufacturer == null
					? "N/A"
					: Encoding.UTF8.GetString(manufacturer, 0, manufacturer.Length);

				var modelNumber = await io.ReadBytesAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_MODEL_NUMBER_INFO_CBC,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_DEVICE_INFO_SVC_UUID);
				var modelNumberStr = modelNumber == null
					? "N/A"
					: Encoding.UTF8.GetString(modelNumber, 0, modelNumber.Length);

				var serialNumber = await io.ReadBytesAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_SERIAL_NUMBER_INFO_CBC,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_DEVICE_INFO_SVC_UUID);
				var serialNumberStr = serialNumber == null
					? "N/A"
					: Encoding.UTF8.GetString(serialNumber, 0, serialNumber.Length);

				var hardwareV = await io.ReadBytesAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_HARDWARE_VERSION_INFO_CBC,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_DEVICE_INFO_SVC_UUID);
				var hardwareVersion = hardwareV == null
					? "N/A"
					: Encoding.UTF8.GetString(hardwareV, 0, hardwareV.Length);

				var firmwareV = await io.ReadBytesAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_FIRMWARE_VERSION_INFO_CBC,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_DEVICE_INFO_SVC_UUID);
				var firmware = firmwareV == null
					? "N/A"
					: Encoding.UTF8.GetString(firmwareV, 0, firmwareV.Length);

				var softV = await io.ReadBytesAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_SOFTWARE_REVISION_INFO_CBC,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_DEVICE_INFO_SVC_UUID);
				var softwareVersion = softV == null
					? "N/A"
					: Encoding.UTF8.GetString(softV, 0, softV.Length);

                // Argument order differs from the read order above; match the DeviceInformation
                // constructor when adding fields.
                return new DeviceInformation(hardwareVersion, serialNumberStr, manufacturerName, modelNumberStr, firmware, softwareVersion);
            });
			if (deviceInfoCache != null)
			{
				deviceInfoCache.CachedDeviceInformation = deviceInformation;
			}
			return deviceInformation;
        }

		protected override void NativeImplement_DidReadValueFromTracker(string uuid, byte[] data)
		{
			// The base handler runs first so pending reads are completed before Wi-Fi and button
			// handling.
			base.NativeImplement_DidReadValueFromTracker(uuid, data);
			WiFiScanNotify(uuid, data);
			if (_buttonPressNotify && data != null && Guid.Parse(uuid).Equals(Guid.Parse(_nativeImplement.ConstantsConfig.ELTERA_LOT_BUTTONPRESS_CBC)))
			{
				// The first 4 bytes become the tracker's press count before
				// ButtonPressUpdateFromAdv is invoked with that tracker, if a handler is set.
				_buttonPressSubTracker.ButtonPresses = data.GetIntValue(4);
				_nativeImplement.ButtonPressUpdateFromAdv?.Invoke(_buttonPressSubTracker);
			}
		}

		/// <summary>
		/// Collects one scan fragment. A fragment with an odd Index starts a new result; an even
		/// Index appends its SSID to the result with Index - 1. Example: fragment 3 with SSID "ab"
		/// then fragment 4 with "cd" leave one entry whose SSID is "abcd".
		/// </summary>
		void WiFiScanNotify(string uuid, byte[] byteArr)
		{
			if (!Guid.Parse(uuid).Equals(Guid.Parse(_nativeImplement.ConstantsConfig.CATM1_NORTENOR_WIFI_SCAN_CBC)))
			{
				return;
			}
			var scanCompletedNotification = _wifiScanCompletedNotification;
			// Once the scan has completed, the next fragment only clears the field and is dropped.
			if (scanCompletedNotification?.Task.Status == TaskStatus.RanToCompletion)
			{
				_wifiScanCompletedNotification = null;
				return;
			}
			if (byteArr == null || scanCompletedNotification == null)
			{
				return;
			}
			try
			{
				// Cancelling the previous source makes its watcher's WhenAny return a cancelled
				// task, so only the newest watcher can complete the scan.
				_wifiScanProcessCompletionSource?.TrySetCanceled();
				_wifiScanProcessCompletionSource = new TaskCompletionSource<bool>();
				var wifi = WiFiGateway.InitWithBytesForNortenor(byteArr);
				if (wifi != null)
				{
					if (wifi.Index % 2 == 0)
					{
						var lastWifiScanResult = wifiScanResults.FirstOrDefault(x => x.Index == wifi.Index - 1);
						if (lastWifiScanResult != null)
						{
							lastWifiScanResult.SSID = lastWifiScanResult.SSID + wifi.SSID;
						}
					}
					else
					{
						wifiScanResults.Add(wifi);
					}
				}
			}
			catch (Exception) { }

			var processCompletionSource = _wifiScanProcessCompletionSource;
			Task.Run(async () =>
			{
				// Example: fragments at 0 s, 3 s and 5 s cancel the first two watchers, and the
				// third completes the scan at about 15 s.
				var scanTimeoutTask = Task.Delay(TimeSpan.FromSeconds(10));
				var scanCompletedTask = await Task.WhenAny(processCompletionSource.Task, scanTimeoutTask);
				if (!scanCompletedTask.IsCanceled)
				{
					// A scan that is already complete stays as it is.
					scanCompletedNotification.TrySetResult(true);
				}
			});
		}

        public async Task<IList<WiFiGateway>> WiFiScan(ILXTracker tracker)
        {
                // The token here is never cancelled; it only satisfies the token-taking overload.
                using var tokenSource = new CancellationTokenSource();
                return await WiFiScan(tracker, tokenSource.Token);
        }

        /// <summary>
        /// Returns null if enabling notifications or writing the scan command fails, and throws
        /// TimeoutException if no completion arrives within ConnectionTimeOutInSeconds or token is
        /// cancelled while waiting. Notifications are left enabled.
        /// </summary>
        public async Task<IList<WiFiGateway>> WiFiScan(ILXTracker tracker, CancellationToken token)
        {
			wifiScanResults.Clear();
			var res = _nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, _nativeImplement.ConstantsConfig.CATM1_NORTENOR_WIFI_SCAN_CBC, true);
			if(!res)
			{
				return null;
			}

			// Installed before the write so fragments that arrive right after the command are
			// collected.
			var wifiScanCompletionSource = new TaskCompletionSource<bool>();
			_wifiScanProcessCompletionSource = new TaskCompletionSource<bool>();
			_wifiScanCompletedNotification = wifiScanCompletionSource;

			return await IOScheduler.RunIoSequence(async (io) =>
            {
				res = await io.WriteAPITemplate(tracker,
					_nativeImplement.ConstantsConfig.CATM1_NORTENOR_WIFI_SCAN_CBC,
					BytesHelper.ToByteArray(WIFI_SCAN_COMMAND),
					1,
					_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds,
					token);
				if (!res)
				{
					_wifiScanCompletedNotification = null;
					return null;
				}
				var timeoutSeconds = _nativeImplement.ConstantsConfig.ConnectionTimeOutInSeconds;
				var timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeoutSeconds), token);
				// wifiScanCompletionSource is completed only by the watcher that WiFiScanNotify
				// starts.
				var completedTask = await Task.WhenAny(wifiScanCompletionSource.Task, timeoutTask);
				if (completedTask == timeoutTask)
				{
					throw new TimeoutException($"WiFi scan did not complete within the {timeoutSeconds} second timeout period");
				}
				res = wifiScanCompletionSource.Task.Result;
				_wifiScanCompletedNotification = null;
				_wifiScanProcessCompletionSource = null;
				// The caller receives the shared list itself, which the next WiFiScan clears.
				return wifiScanResults;
			});
		}

		#endregion
	}
}
