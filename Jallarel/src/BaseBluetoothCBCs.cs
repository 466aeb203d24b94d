/*
 * Runs status queries against a tracker's status characteristic and decodes the answers. Each
 * query runs inside one scheduled I/O sequence: it arms a one-shot wait for a status notification,
 * writes a request whose first byte is the status type, awaits the notification, then reads the
 * characteristic back. The notification handler and the wait share a single completion-source
 * field, which the handler fills and the wait clears. The NativeImplement setter wires up the
 * event handlers and the scheduler, so it must be assigned before any query runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalroTec;
using Jallarel.IOScheduling;

namespace Jallarel
{
    /// <summary>
    /// Decoded form of a raw status value: the first byte is the type, the second is the result
    /// code, and the rest is the payload.
    /// </summary>
    public class StatusReadResult
    {
        private StatusReadResult(
            StatusType type,
            StatusResult result,
            byte[] payload)
        {
            Type = type;
            Result = result;
            Payload = payload;
        }

        /// <summary>
        /// The type's high nibble is the category, so type 0x23 yields category 2.
        /// </summary>
        public StatusCategory Category => (StatusCategory)((byte)Type >> 4);

        public StatusType Type { get; }

        public StatusResult Result { get; }

        public byte[] Payload { get; }

        /// <summary>
        /// For input {0x23, 0x00, 0x05, 0x06}, the type is 0x23, the result is 0x00 and the payload
        /// is {0x05, 0x06}. Two bytes yield an empty payload.
        /// </summary>
        public static bool TryDecodeRawValue(byte[] characteristicValue, out StatusReadResult result)
        {
            result = null;
            // With fewer than two bytes, result stays null and the method returns false. A null
            // array throws here.
            if (characteristicValue.Length < 2)
            {
                return false;
            }

            var type = (StatusType)characteristicValue[0];
            var errorCode = (StatusResult)characteristicValue[1];

            var payload = new byte[characteristicValue.Length - 2];
            if (payload.Length > 0)
            {
                Array.Copy(characteristicValue, 2, payload, 0, characteristicValue.Length - 2);
            }

            result = new StatusReadResult(type, errorCode, payload);

            return true;
        }

        /// <summary>
        /// ReadStatusCharacteristicFromIO returns this single shared instance whenever a read
        /// cannot be decoded.
        /// </summary>
        public static StatusReadResult DecodeFailureResult = new StatusReadResult(
            StatusType.NotSpecified,
            StatusResult.NonSpecificFailure,
            new byte[0]);
    }

    /// <summary>
    /// Base for status queries on a tracker; subclasses call the protected Read and Write helpers.
    /// </summary>
    public class BaseBluetoothCBCs : IDisposable
    {
        /// <summary>
        /// Held weakly, so this object does not keep the service alive. Service returns null once
        /// the target has been collected.
        /// </summary>
        private System.WeakReference<DalroTec.ILXTrackerBasicService> _service;
        /// <summary>
        /// Set only while WaitForStatusNotification is waiting. The read handler completes it when
        /// a status-characteristic value arrives.
        /// </summary>
        private TaskCompletionSource<byte[]> statusCharacteristicNotificationCompletionSource;

        protected DalroTec.ILXTrackerBasicService Service
        {
            get
            {
                DalroTec.ILXTrackerBasicService result;
                if (!_service.TryGetTarget(out result))
                {
                    return null;
                }
                return result;
            }
        }
        internal BaseBluetoothCBCs(DalroTec.ILXTrackerBasicService service)
        {
            _service = new WeakReference<DalroTec.ILXTrackerBasicService>(service);
        }
        protected ITrackerServiceIOScheduler IOScheduler { get; private set; }
        internal ILXTrackerServiceWithDelegate NativeImplement
        {
            get => _nativeImplement;
            // Unsubscribes from the old implementation and disposes the old scheduler before
            // switching. Every change of value creates a new scheduler, including a change to
            // null.
            set
            {
                if (_nativeImplement == value)
                {
                    return;
                }
                if (_nativeImplement != null)
                {
                    _nativeImplement.DidReadValueFromTracker -= NativeImplement_DidReadValueFromTracker;
                    _nativeImplement.DidWriteValueFromTracker -= NativeImplement_DidWriteValueFromTracker;
                }
                IOScheduler?.Dispose();

                _nativeImplement = value;
                IOScheduler = new TrackerServiceIOScheduler(_nativeImplement);

                if (_nativeImplement != null)
                {
                    _nativeImplement.DidReadValueFromTracker += NativeImplement_DidReadValueFromTracker;
                    _nativeImplement.DidWriteValueFromTracker += NativeImplement_DidWriteValueFromTracker;
                }
            }
        }
        internal ILXTrackerServiceWithDelegate _nativeImplement;
        /// <summary>
        /// The request is the type byte followed by the payload. The notification value is returned
        /// only if it decodes, is not ignored, has the same type and reports Success. In every
        /// other case a fresh read of the characteristic is returned.
        /// </summary>
        protected Task<StatusReadResult> WriteStatusTypeValue(ILXTracker tracker,
            StatusType type,
            byte[] payload,
            bool ignoreNotificationValue = false)
        {
            return IOScheduler.RunIoSequence(async (io) =>
            {
                // The wait is started before the write. Its code runs synchronously up to its
                // first await, so notifications are already enabled and the completion source is
                // set when the write goes out, and an early notification is not lost.
                var waitForNotificationTask = WaitForStatusNotification(tracker, TimeSpan.FromSeconds(_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));
                var combinedPayload = new byte[payload.Length + 1];
                // For type 0x10 and payload {0xAA}, the request is {0x10, 0xAA}.
                combinedPayload[0] = (byte)type;
                Array.Copy(payload, 0, combinedPayload, 1, payload.Length);

                await io.WriteAPITemplate(tracker, _nativeImplement.ConstantsConfig.STATUS_CBC, combinedPayload, combinedPayload.Length, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);

                // Throws TimeoutException if no notification arrives within
                // InfoAPITimeOutInSeconds, which ends the whole sequence.
                var notificationBytes = await waitForNotificationTask;

                var originalStatusResult = await ReadStatusCharacteristicFromIO(io, this._nativeImplement.ConstantsConfig, tracker);

                if (StatusReadResult.TryDecodeRawValue(notificationBytes, out var notificationStatusValue)
                    && !ignoreNotificationValue && notificationStatusValue.Type == type && notificationStatusValue.Result == StatusResult.Success)
                {
                    //Taking the value from the notification directly
                    return notificationStatusValue;
                }

                //We'll read the characteristic once more to see if that yields better results
                return await ReadStatusCharacteristicFromIO(io, this._nativeImplement.ConstantsConfig, tracker);
            });
        }

        /// <summary>
        /// Same flow as WriteStatusTypeValue, but the request is only the single type byte.
        /// </summary>
        protected Task<StatusReadResult> ReadStatusTypeValue(ILXTracker tracker, StatusType type, bool ignoreNotificationValue = false)
        {
            return IOScheduler.RunIoSequence(async (io) =>
            {
                var waitForNotificationTask = WaitForStatusNotification(tracker, TimeSpan.FromSeconds(_nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds));

                await io.WriteAPITemplate(tracker, _nativeImplement.ConstantsConfig.STATUS_CBC, new byte[] { (byte)type }, 1, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);

                var notificationBytes = await waitForNotificationTask;

                var originalStatusResult = await ReadStatusCharacteristicFromIO(io, this._nativeImplement.ConstantsConfig, tracker);

                if (StatusReadResult.TryDecodeRawValue(notificationBytes, out var notificationStatusValue)
                    && !ignoreNotificationValue && notificationStatusValue.Type == type && notificationStatusValue.Result == StatusResult.Success)
                {
                    //Taking the value from the notification directly
                    return notificationStatusValue;
                }

                //We'll read the characteristic once more to see if that yields better results
                return await ReadStatusCharacteristicFromIO(io, this._nativeImplement.ConstantsConfig, tracker);
            });
        }

        /// <summary>
        /// Allows one pending wait at a time, held in the shared field.
        /// </summary>
        async Task<byte[]> WaitForStatusNotification(ILXTracker tracker, TimeSpan timeout)
        {
            try
            {
                statusCharacteristicNotificationCompletionSource = new TaskCompletionSource<byte[]>();

                _nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, this._nativeImplement.ConstantsConfig.STATUS_CBC, true);

                var timeoutTask = Task.Delay(timeout);

                // Races the notification against a delay. If the delay finishes first, the
                // exception below is thrown.
                var completedTask = await Task.WhenAny(statusCharacteristicNotificationCompletionSource.Task, timeoutTask);

                if (completedTask == timeoutTask)
                {
                    throw new TimeoutException("Did not receive a notification for the status characteristic within the timeout period");
                }

                return await statusCharacteristicNotificationCompletionSource.Task;
            }
            finally
            {
                // Runs on success, timeout and failure alike, so notifications are switched off
                // and the field is cleared, and late notifications are then ignored.
                _nativeImplement.EnableNotification(tracker, tracker.TrackerServiceUUID, this._nativeImplement.ConstantsConfig.STATUS_CBC, false);
                statusCharacteristicNotificationCompletionSource = null;
            }
        }
        protected async Task<int> ReadInt32StatusValue(ILXTracker tracker, StatusType type)
        {
            var sv = await ReadStatusTypeValue(tracker, type);

            // Needs at least four payload bytes and reads them in the platform's byte order.
            // BitConverter throws on a shorter payload.
            return BitConverter.ToInt32(sv.Payload, 0);
        }

        protected async Task<short> ReadInt16StatusValue(ILXTracker tracker, StatusType type)
        {
            var sv = await ReadStatusTypeValue(tracker, type);

            return BitConverter.ToInt16(sv.Payload, 0);
        }

        protected async Task<int> ReadInt8StatusValue(ILXTracker tracker, StatusType type)
        {
            var sv = await ReadStatusTypeValue(tracker, type);

            // Returns the first payload byte unsigned, in the range 0 to 255. An empty payload
            // throws.
            return sv.Payload[0];
        }
        protected async Task<ulong> ReadUIntStatusValue(ILXTracker tracker, StatusType type)
        {
            var sv = await ReadStatusTypeValue(tracker, type);

            byte[] data = new byte[8];
            // Payloads of up to eight bytes are zero-extended, so {0x01, 0x02} gives 513 on a
            // little-endian platform. Longer payloads leave data all zero, and the result is 0.
            if (sv.Payload.Length <= 8)
            {
                Array.Copy(sv.Payload, data, sv.Payload.Length);
            }

            return BitConverter.ToUInt64(data, 0);
        }

        protected async Task<double> ReadFixed5StatusValue(ILXTracker tracker, StatusType type)
        {
            var sv = await ReadStatusTypeValue(tracker, type);
            if (sv.Payload.Length == 0)
            {
                return 0d;
            }

            // Builds a signed little-endian integer: the last byte is sign-extended as the most
            // significant byte, then the earlier bytes are shifted in. For {0x10, 0x00, 0xFF}: -1,
            // then -256, then -65520.
            long value = unchecked((sbyte)sv.Payload.Last());
            foreach(var b in sv.Payload.Reverse().Skip(1))
            {
                value <<= 8;
                value |= b;
            }

            const double s_to_ns = 1E9;

            // The multiply and divide by 6 are long arithmetic, so the division truncates before
            // the double division. For -65520: 65520000 / 6 = 10920000, then / 1e9 = 0.01092.
            return -value * 1000L / 6L / s_to_ns;
        }

        /// <summary>
        /// Sends the histogram type, waits for the notification, then adds one bucket per read for
        /// as long as reads report ListElementPending. The final read that ends the loop adds no
        /// bucket.
        /// </summary>
        protected async Task<DalroTec.Histogram> ReadStatusHistogram(
            ILXTracker tracker,
            StatusType histogramType)
        {
            return await IOScheduler.RunIoSequence(async (io) =>
            {
                // This wait uses ConnectionTimeOutInSeconds, while the write below uses the info
                // timeout.
                var notificationTask = WaitForStatusNotification(tracker, TimeSpan.FromSeconds(_nativeImplement.ConstantsConfig.ConnectionTimeOutInSeconds));
                await io.WriteAPITemplate(tracker, _nativeImplement.ConstantsConfig.STATUS_CBC, new byte[] { (byte)histogramType }, 1, _nativeImplement.ConstantsConfig.InfoAPITimeOutInSeconds);
                var notificationData = await notificationTask;

                var histogram = new Histogram();
                var result = await ReadStatusCharacteristicFromIO(io, this._nativeImplement.ConstantsConfig, tracker);
                while (result.Result == StatusResult.ListElementPending)
                {
                    // An entry payload is 5 to 9 bytes: byte 0 is skipped, then 0 to 4 count
                    // bytes, then Int16 minimum and Int16 maximum as the last four bytes. With 7
                    // bytes, the count is bytes 1–2, the minimum is bytes 3–4 and the maximum is
                    // bytes 5–6. Any other length stops the loop.
                    var countLength = result.Payload.Length - 5;
                    if (countLength < 0 || countLength > 4)
                    {
                        break;
                    }

                    short minimum = BitConverter.ToInt16(result.Payload, result.Payload.Length - 4);
                    short maximum = BitConverter.ToInt16(result.Payload, result.Payload.Length - 2);

                    var countbytes = new byte[4];
                    // Count bytes are zero-padded to four bytes, so a zero-length count reads as
                    // 0.
                    Array.Copy(result.Payload, 1, countbytes, 0, countLength);
                    var count = BitConverter.ToInt32(countbytes, 0);

                    histogram.Buckets.Add(new HistogramBucket()
                    {
                        Minimum = minimum,
                        Maximum = maximum,
                        Count = count
                    });

                    result = await ReadStatusCharacteristicFromIO(io, this._nativeImplement.ConstantsConfig, tracker);
                }

                return histogram;
            });
        }

        private static async Task<StatusReadResult> ReadStatusCharacteristicFromIO(ITrackerServiceIO io, ILXTrackerConstants config, ILXTracker tracker)
        {
            // A value shorter than two bytes maps to DecodeFailureResult. Its NonSpecificFailure
            // result also ends the histogram loop.
            var value = await io.ReadBytesAPITemplate(tracker, config.STATUS_CBC, config.InfoAPITimeOutInSeconds);
            return StatusReadResult.TryDecodeRawValue(value, out var statusValue) ? statusValue : StatusReadResult.DecodeFailureResult;
        }
        protected virtual void NativeImplement_DidReadValueFromTracker(string uuid, byte[] data)
        {
            // UUIDs are compared as Guids rather than as strings, so differences in letter case or
            // formatting still match. Guid.Parse throws on a malformed string.
            var guid = Guid.Parse(uuid);
            var statusCbcGuid = Guid.Parse(_nativeImplement.ConstantsConfig.STATUS_CBC);
            if (guid == statusCbcGuid)
            {
                // Copied to a local so the finally block in WaitForStatusNotification can clear
                // the field without affecting this call.
                var source = statusCharacteristicNotificationCompletionSource;
                if (source != null)
                {
                    // TrySetResult runs on the thread pool, so the awaiting continuation does not
                    // run inline on the native callback. Only the first value counts, and later
                    // ones are ignored.
                    Task.Run(() => source.TrySetResult(data));
                }
            }
        }
        protected virtual void NativeImplement_DidWriteValueFromTracker(string uuid, byte[] data)
        {
        }

        /// <summary>
        /// Unsubscribes the handlers and drops the scheduler. The scheduler becomes null, so
        /// queries need a new NativeImplement assignment before they can run again.
        /// </summary>
        public virtual void Dispose()
        {
            if (_nativeImplement != null)
            {
                _nativeImplement.DidReadValueFromTracker -= NativeImplement_DidReadValueFromTracker;
                _nativeImplement.DidWriteValueFromTracker -= NativeImplement_DidWriteValueFromTracker;
            }
            _nativeImplement = null;
            IOScheduler?.Dispose();
            IOScheduler = null;
        }
    }
}
