/*
 * Wraps a native LXTrackerService and turns its callback events into awaitable connect and
 * disconnect calls. Each pending call is a TaskCompletionSource kept in a pool keyed by tracker
 * MAC, and the native events complete it. The constructor wires every native handler before any
 * call is possible, and it also forwards find, update, button and Bluetooth-state events, each
 * logged first through the current log adapter. The per-family info services and the OTA service
 * are created on first access and all share the same native instance; Dispose releases them before
 * the native service.
 */
namespace Jallarel
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    using DalroTec;

    public class ServiceAdpterBasic : ILXTrackerBasicService, IDisposable
    {
        /// <summary>
        /// The one native service that does the Bluetooth work; every lazily created sub-service is
        /// handed this same instance.
        /// </summary>
        private readonly ILXTrackerServiceWithDelegate _nativeImplement;

        private INortenorBluetoothTrackerInfoService _nortenorBluetoothTrackerInfoService;

        private ILXBluetoothTrackerInfoService _bluetoothTrackerInfoService;

        private ILXHybridTrackerInfoService _hybridTrackerInfoService;

        private ILXEnterpriseTrackerInfoService _enterpriseTrackerInfoService;

        private ILXTrackerOTAService _otaService;

        /// <summary>
        /// Used by every event handler to format log lines; SetLogAdpter can replace it but ignores
        /// null.
        /// </summary>
        private ILogAdpter _logAdpter = new DefualtLogAdpter();

        /// <summary>
        /// At most one pending connect per MAC. It is completed with true by DidConnectToTracker,
        /// or with false by a disconnect event, a timeout, a native exception or cancellation.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _connectSourcePool;

        /// <summary>
        /// At most one pending disconnect per MAC, completed with true by DidDisconnectFromTracker,
        /// or with false on refusal or timeout.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _disconnectSourcePool;

        /// <summary>
        /// Stored on the native service, not here; the timeout and scan UUIDs are read from it on
        /// each call.
        /// </summary>
        public ILXTrackerConstants ConstantsConfig
        {
            get => this._nativeImplement.ConstantsConfig;
            set => this._nativeImplement.ConstantsConfig = value;
        }

        public ServiceAdpterBasic()
        {
            this._connectSourcePool = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();
            this._disconnectSourcePool = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();

            this._nativeImplement = new LXTrackerService();
            // The native service must already exist, because this setter writes through to it.
            this.ConstantsConfig = new LXTrackerDefaultConstants();
            this._nativeImplement.DidFindTracker += (sender, tracker) =>
                {
                    this.LogOutput?.Invoke(this._logAdpter.FindTrackerLog(tracker));

                    // Every found tracker is logged, but one in OTA mode reaches FindTracker only
                    // when NotifyFoundOTADevices is set.
                    if (!tracker.InOTAMode || this.NotifyFoundOTADevices)
                    {
                        // notify event only under non-ota or notify under ota mode
                        this.FindTracker?.Invoke(tracker);
                    }
                };

            this._nativeImplement.DidConnectToTracker += (sender, tracker) =>
                {
                    this.LogOutput?.Invoke(this._logAdpter.TrackerConnectStateChangedLog(tracker, "Connected"));

                    // A waiting ConnectToTracker takes the connection, and the return skips the
                    // automatic disconnect below.
                    if (this._connectSourcePool.TryGetValue(tracker.Mac, out var source))
                    {
                        source.TrySetResult(true);
                        return;
                    }

                    // after success connected, device must be discoonect if no one wanna using now
                    this.DisconnectFromTracker(tracker);
                };

            this._nativeImplement.DidDisconnectFromTracker += (sender, tracker) =>
                {
                    this.LogOutput?.Invoke(this._logAdpter.TrackerConnectStateChangedLog(tracker, "Disconnected"));

                    // A disconnect releases any pending disconnect with true and fails any pending
                    // connect with false, so ConnectToTracker stops waiting and retries instead of
                    // sitting until the timeout.
                    if (this._disconnectSourcePool.TryGetValue(tracker.Mac, out var source))
                    {
                        source.TrySetResult(true);
                    }

                    if (this._connectSourcePool.TryGetValue(tracker.Mac, out var cSource))
                    {
                        cSource.TrySetResult(false);
                    }
                };

            this._nativeImplement.DidUpdateTracker += (sender, tracker) =>
                {
                    this.LogOutput?.Invoke(this._logAdpter.UpdateTrackerLog(tracker));
                    this.UpdatedTracker?.Invoke(tracker);
                };

            this._nativeImplement.DidReadValueFromTracker += (uuid, data) =>
                {
                    // Bytes are logged as hyphenated hex, so {0x01, 0xAB} becomes "01-AB"; null
                    // data logs as "Empty bytes".
                    this.LogOutput?.Invoke(
                        this._logAdpter.ReadFromTrackerLog(data == null ? "Empty bytes" : BitConverter.ToString(data)));
                };

            this._nativeImplement.DidWriteValueFromTracker += (uuid, data) =>
                {
                    this.LogOutput?.Invoke(
                        this._logAdpter.WriteToTrackerLog(data == null ? "Empty bytes" : BitConverter.ToString(data)));
                };

            // Assigned rather than added, so it replaces any delegate already on the native
            // service; subscribers receive the State read at the moment of the change.
            this._nativeImplement.BluetoothStateChanged = () =>
                {
                    this.BluetoothStateChanged?.Invoke(this.State);
                };

            this._nativeImplement.ButtonPressUpdateFromAdv = tracker =>
                {
                    this.ButtonPressedFromTracker?.Invoke(tracker);
                };
        }

        public event Action<ILXTracker> FindTracker;

        public event Action<ILXTracker> UpdatedTracker;

        public event Action<string> LogOutput;

        public event Action<AppBluetoothState> BluetoothStateChanged;

        public event Action<ILXTracker> ButtonPressedFromTracker;

        public bool CheckPermission()
        {
            return this._nativeImplement.CheckPermission();
        }

        public AppBluetoothState State => this._nativeImplement.State;

        /// <summary>
        /// Returns false at once for a null tracker; if the attempt fails, the tracker is
        /// disconnected before returning.
        /// </summary>
        public async Task<bool> ConnectToTracker(ILXTracker tracker, CancellationToken token)
        {
            if (tracker == null)
            {
                return false;
            }

            // A setting of -1 means no time limit. One delay spans all retries, and cancelling the
            // token completes it too, so cancellation ends the loop with false rather than
            // throwing.
            var timeoutTask = this.ConstantsConfig.ConnectionTimeOutInSeconds != -1
                                  ? Task.Delay(TimeSpan.FromSeconds(this.ConstantsConfig.ConnectionTimeOutInSeconds), token)
                                  : Task.Delay(Timeout.Infinite, token);

            var result = false;

            // Retries until a connect succeeds or the shared delay completes; continue jumps to
            // the condition, which then ends the loop.
            do
            {
                var connectSource = new TaskCompletionSource<bool>();

                // If another caller is already connecting this MAC, await its outcome instead. If
                // that entry vanished between TryAdd and TryGetValue, the add is tried again.
                while (!this._connectSourcePool.TryAdd(tracker.Mac, connectSource))
                {
                    if (this._connectSourcePool.TryGetValue(tracker.Mac, out var cSource))
                    {
                        return await cSource.Task;
                    }
                }

                try
                {
                    // When the native call refuses, break leaves the loop with result false, so
                    // the cleanup disconnect below still runs.
                    if (!this._nativeImplement.ConnectToTracker(tracker))
                    {
                        break;
                    }

                    var task = await Task.WhenAny(connectSource.Task, timeoutTask).ConfigureAwait(false);

                    if (task == timeoutTask)
                    {
                        connectSource.TrySetResult(false);
                        continue;
                    }

                    // Safe to read synchronously, because WhenAny returned this completed task.
                    if (connectSource.Task.Result)
                    {
                        result = true;
                        break;
                    }

                    // A false result means a disconnect event arrived mid-attempt; pause briefly,
                    // then try again while time remains.
                    await Task.Delay(500);
                }
                catch (Exception)
                {
                    // Releases joined callers with false and drops the half-open link before
                    // rethrowing.
                    connectSource.TrySetResult(false);
                    this._nativeImplement.DisconnectTracker(tracker);
                    throw;
                }
                finally
                {
                    // Clears the entry after each attempt, so the next iteration's TryAdd succeeds
                    // and later callers do not join a finished source.
                    this._connectSourcePool.TryRemove(tracker.Mac, out _);
                }
            }
            while (!timeoutTask.IsCompleted);

            // disconnect tracknig if connect fail
            if (!result)
            {
                this._nativeImplement.DisconnectTracker(tracker);
            }

            return result;
        }

        public async Task<bool> ConnectToTracker(ILXTracker tracker)
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                // The token is never cancelled, so only ConnectionTimeOutInSeconds bounds this
                // call.
                return await this.ConnectToTracker(tracker, tokenSource.Token);
            }
        }

        [Obsolete("use DisconnectFromTracker instead")]
        public Task<bool> DisConnectToTracker(ILXTracker tracker)
        {
            return this.DisconnectFromTracker(tracker);
        }

        /// <summary>
        /// A null or already disconnected tracker counts as success. Concurrent calls for the same
        /// MAC join the first one's result.
        /// </summary>
        public async Task<bool> DisconnectFromTracker(ILXTracker tracker)
        {
            if (tracker == null || !tracker.Connected)
            {
                return true;
            }

            var disconnectSource = new TaskCompletionSource<bool>();

            while (!this._disconnectSourcePool.TryAdd(tracker.Mac, disconnectSource))
            {
                if (this._disconnectSourcePool.TryGetValue(tracker.Mac, out var currentSource))
                {
                    return await currentSource.Task;
                }
            }

            var result = false;
            try
            {
                // Unlike connect, this delay takes no token; -1 again means wait without limit.
                var timeout = this.ConstantsConfig.ConnectionTimeOutInSeconds != -1
                                  ? Task.Delay(TimeSpan.FromSeconds(this.ConstantsConfig.ConnectionTimeOutInSeconds))
                                  : Task.Delay(Timeout.Infinite);

                // A native refusal completes the source with false at once, so WhenAny returns
                // immediately.
                if (!this._nativeImplement.DisconnectTracker(tracker))
                {
                    disconnectSource.TrySetResult(false);
                }

                var task = await Task.WhenAny(timeout, disconnectSource.Task);
                if (task == timeout)
                {
                    disconnectSource.TrySetResult(false);
                }

                // True only if DidDisconnectFromTracker fired before the timeout.
                result = await disconnectSource.Task;
            }
            finally
            {
                // Joined callers get false if the native call threw.
                disconnectSource.TrySetResult(false);
                this._disconnectSourcePool.TryRemove(tracker.Mac, out _);
            }

            return result;
        }

        public void StartScan(AndroidConnectionSettings setting = null)
        {
            // Scanning is refused before the native scan starts when the configured service UUID
            // list is null or empty.
            if (this.ConstantsConfig.ELTERA_LOT_UUID == null
                || this.ConstantsConfig.ELTERA_LOT_UUID.Count == 0)
            {
                throw new Exception("Service uuids cannot be empty");
            }

            this._nativeImplement.StartScan(setting);
        }

        public void StopScan(bool cleanAllFoundTrackers = false)
        {
            this._nativeImplement.StopScan(cleanAllFoundTrackers);
        }

        public System.Collections.Generic.IList<ILXTracker> TrackersFound => this._nativeImplement.TrackersFound;

        public INortenorBluetoothTrackerInfoService NortenorBluetoothTrackerInfoService
        {
            get
            {
                // Created on first access with this adapter and the shared native service. Dispose
                // nulls the field, so a later access builds a new one.
                if (this._nortenorBluetoothTrackerInfoService == null)
                {
                    this._nortenorBluetoothTrackerInfoService = new NortenorBluetoothTrackerCBC(this)
                                                                   {
                                                                       NativeImplement = this._nativeImplement
                                                                   };
                }

                return this._nortenorBluetoothTrackerInfoService;
            }
        }

        public ILXBluetoothTrackerInfoService BluetoothTrackerInfoService
        {
            get
            {
                if (this._bluetoothTrackerInfoService == null)
                {
                    this._bluetoothTrackerInfoService = new BluetoothTrackerCBCs(this)
                                                            { NativeImplement = this._nativeImplement };
                }

                return this._bluetoothTrackerInfoService;
            }
        }

        public ILXHybridTrackerInfoService HybridTrackerInfoService
        {
            get
            {
                if (this._hybridTrackerInfoService == null)
                {
                    this._hybridTrackerInfoService = new HybridTrackerCBCs(this) { NativeImplement = this._nativeImplement };
                }

                return this._hybridTrackerInfoService;
            }
        }

        public ILXEnterpriseTrackerInfoService EnterpriseTrackerInfoService
        {
            get
            {
                if (this._enterpriseTrackerInfoService == null)
                {
                    this._enterpriseTrackerInfoService =
                        new EnterpriseTrackerCBCs(this) { NativeImplement = this._nativeImplement };
                }

                return this._enterpriseTrackerInfoService;
            }
        }

        public ILXTrackerOTAService OTAService
        {
            get
            {
                if (this._otaService == null)
                {
                    // Built on EnterpriseTrackerInfoService, so the first access here also creates
                    // that service if it is absent.
                    this._otaService = new ServiceAdpterOTACBCs(this.EnterpriseTrackerInfoService)
                                           {
                                               NativeImplement = this._nativeImplement
                                           };
                }

                return this._otaService;
            }
        }

        public bool NotifyFoundOTADevices { get; set; }

        public void SetLogAdpter(ILogAdpter adpter)
        {
            if (adpter == null)
            {
                return;
            }

            // Later log lines from every handler go through this adapter.
            this._logAdpter = adpter;
        }

        public void Dispose()
        {
            this._bluetoothTrackerInfoService?.Dispose();
            this._bluetoothTrackerInfoService = null;

            this._hybridTrackerInfoService?.Dispose();
            this._hybridTrackerInfoService = null;

            // The OTA service is released before the enterprise service it was built on, and the
            // native service last, since every sub-service was handed it.
            this._otaService?.Dispose();
            this._otaService = null;
            this._enterpriseTrackerInfoService?.Dispose();
            this._enterpriseTrackerInfoService = null;

            this._nortenorBluetoothTrackerInfoService?.Dispose();
            this._nortenorBluetoothTrackerInfoService = null;

            this._nativeImplement?.Dispose();
        }
    }
}
