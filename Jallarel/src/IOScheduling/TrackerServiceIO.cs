/*
 * Turns a native tracker service's callback events into awaitable read and write calls. The
 * constructor subscribes to the native read and write completion events, and Dispose detaches
 * them. Each request method registers a TaskCompletionSource under the characteristic's Guid,
 * issues the native request, then awaits the matching event, optionally bounded by a timeout. The
 * two dictionaries are the state shared between request methods and event handlers, and each
 * allows one waiter per Guid. Failures inside a request become null or false, while a duplicate
 * waiter or an unparsable Guid throws to the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DalroTec;

namespace Jallarel.IOScheduling
{
    internal class TrackerServiceIO : ITrackerServiceIO
    {
        /// <summary>
        /// Performs the native requests and raises the read and write events that complete the
        /// waiters below.
        /// </summary>
        readonly ILXTrackerServiceWithDelegate _nativeImplement;
        /// <summary>
        /// Waiters for plain writes, keyed by characteristic Guid; each entry is added and removed
        /// by the same WriteAPITemplate call and completed by the write event handler.
        /// </summary>
        readonly ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>> _waitWriteResults = new ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>>();
        /// <summary>
        /// Waiters for ReadBytesAPITemplate and WriteWithNotifyAPITemplate alike, so a read and a
        /// write-with-notify on the same characteristic cannot be pending together.
        /// </summary>
        readonly ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>> _waitReadResults = new ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>>();

        public TrackerServiceIO(ILXTrackerServiceWithDelegate nativeImplement)
        {
            _nativeImplement = nativeImplement;
            // Dispose must run to detach these handlers; until then the native service keeps this
            // instance reachable and keeps calling into it.
            _nativeImplement.DidReadValueFromTracker += NativeImplement_DidReadValueFromTracker;
            _nativeImplement.DidWriteValueFromTracker += NativeImplement_DidWriteValueFromTracker;
        }

        public void Dispose()
        {
            _nativeImplement.DidReadValueFromTracker -= NativeImplement_DidReadValueFromTracker;
            _nativeImplement.DidWriteValueFromTracker -= NativeImplement_DidWriteValueFromTracker;
        }
        /// <summary>
        /// Completes the pending read for this characteristic if one is registered; events with no
        /// waiter are dropped. TrySetResult keeps a duplicate event, or one after a timeout, from
        /// throwing. Guid.Parse makes the lookup case-insensitive and throws for a uuid that is not
        /// a Guid. Virtual so a derived class can add handling.
        /// </summary>
        protected virtual void NativeImplement_DidReadValueFromTracker(string uuid, byte[] data)
        {
            if (_waitReadResults.TryGetValue(Guid.Parse(uuid), out TaskCompletionSource<byte[]> readResult))
            {
                readResult.TrySetResult(data);
            }
        }
        /// <summary>
        /// Write counterpart of the read handler, with the same drop-if-no-waiter and TrySetResult
        /// behaviour.
        /// </summary>
        private void NativeImplement_DidWriteValueFromTracker(string uuid, byte[] data)
        {
            if (_waitWriteResults.TryGetValue(Guid.Parse(uuid), out TaskCompletionSource<byte[]> writeResult))
            {
                writeResult.TrySetResult(data);
            }
        }

        /// <summary>
        /// Returns the bytes delivered by the next read event for CBCUUID, or null when the tracker
        /// is missing or disconnected, the native read is refused, the timeout elapses or anything
        /// inside the try throws. SVCUUID defaults to the tracker's own service UUID, and a timeout
        /// of -1 waits indefinitely.
        /// </summary>
        public async Task<byte[]> ReadBytesAPITemplate(ILXTracker tracker, string CBCUUID, int timeOutInSecond, string SVCUUID = null)
        {
            if (tracker == null || !tracker.Connected) return null;

            // An invalid CBCUUID throws FormatException here, before anything is registered.
            var uuid = Guid.Parse(CBCUUID);
            var apiTask = new TaskCompletionSource<byte[]>();

            // Registered before ReadData so an event raised while ReadData is still running finds
            // its waiter.
            if (!_waitReadResults.TryAdd(uuid, apiTask))
            {
                // Thrown outside the try, so it reaches the caller and the existing waiter's entry
                // is left in place.
                throw new TimeoutException("API is waiting for result");
            }

            try
            {
                if (!_nativeImplement.ReadData(tracker, SVCUUID == null ? tracker.TrackerServiceUUID : SVCUUID, CBCUUID))
                {
                    return null;
                }

                if (timeOutInSecond != -1)
                {
                    // Example: timeOutInSecond 5 with the event arriving after 2 s lets apiTask
                    // win WhenAny, and the await below returns its bytes at once.
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeOutInSecond));
                    var completedTask = await Task.WhenAny(apiTask.Task, timeoutTask).ConfigureAwait(false);

                    if (completedTask == timeoutTask)
                    {
                        // Caught by the catch below, so callers see null rather than this
                        // exception.
                        throw new TimeoutException("The task didn't complete before timeout.");
                    }
                }
                return await apiTask.Task.ConfigureAwait(false);
            }
            catch
            {
                _waitReadResults.TryRemove(uuid, out TaskCompletionSource<byte[]> readResult);
                return null;
            }
            finally
            {
                // The key-and-value overload removes the entry only while it still holds this
                // call's apiTask, leaving another caller's registration under the same Guid alone.
                _waitReadResults.TryRemove(new KeyValuePair<Guid, TaskCompletionSource<byte[]>>(uuid, apiTask));
            }
        }
        /// <summary>
        /// Decodes the first dataLength bytes with BytesHelper.GetIntValue; -1 stands for every
        /// failure of the underlying read.
        /// </summary>
        public async Task<int> ReadIntAPITemplate(ILXTracker tracker, string CBCUUID, int dataLength, int timeOutInSecond, string SVCUUID = null)
        {
            var data = await ReadBytesAPITemplate(tracker, CBCUUID, timeOutInSecond, SVCUUID);
            if (data == null) return -1;

            return BytesHelper.GetIntValue(data, dataLength);
        }

        /// <summary>
        /// Sends the first length bytes of data and, when withResponse is true, waits for the write
        /// event; returns false for a missing or disconnected tracker, a refused write, a timeout
        /// or any exception inside the try.
        /// </summary>
        public async Task<bool> WriteAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int length, int timeOutInSecond, bool withResponse = true, string SVCUUID = null)
        {
            if (tracker == null || !tracker.Connected) return false;

            var svcuuid = SVCUUID ?? tracker.TrackerServiceUUID;
            var uuid = Guid.Parse(CBCUUID);
            var apiTask = new TaskCompletionSource<byte[]>();

            if (!_waitWriteResults.TryAdd(uuid, apiTask))
            {
                throw new TimeoutException("API is waiting for result");
            }

            try
            {
                // A null data, negative length or length above data.Length throws inside the try
                // and so yields false. Example: GetBytes(4) is four bytes; length 2 sends only the
                // first two.
                var writeData = new byte[length];
                Array.Copy(data, writeData, length);
                // Without a response no event is awaited; the native result is returned directly
                // and finally removes the waiter.
                if (!withResponse)
                {
                    return _nativeImplement.WriteData(tracker,
                                                        writeData,
                                                        svcuuid,
                                                        CBCUUID,
                                                        withResponse);
                }

                if (!_nativeImplement.WriteData(tracker,
                                              writeData,
                                              svcuuid,
                                              CBCUUID,
                                              withResponse))
                {
                    return false;
                }
                
                if (timeOutInSecond != -1)
                {
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeOutInSecond));
                    var completedTask = await Task.WhenAny(apiTask.Task, timeoutTask).ConfigureAwait(false);

                    if (completedTask == timeoutTask)
                    {
                        throw new TimeoutException("The task didn't complete before timeout.");
                    }
                }
                // Only completion matters; the bytes from the write event are discarded.
                await apiTask.Task.ConfigureAwait(false);
                return true;
            }
            catch
            {
                _waitWriteResults.TryRemove(uuid, out TaskCompletionSource<byte[]> writeResult);
                return false;
            }
            finally
            {
                _waitWriteResults.TryRemove(new KeyValuePair<Guid, TaskCompletionSource<byte[]>>(uuid, apiTask));
            }
        }


        /// <summary>
        /// Same as the overload above, except that token can end the timeout wait early.
        /// </summary>
        public async Task<bool> WriteAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int length, int timeOutInSecond,CancellationToken token,  bool withResponse = true, string SVCUUID = null)
        {
            if (tracker == null || !tracker.Connected) return false;

            var svcuuid = SVCUUID ?? tracker.TrackerServiceUUID;
            var uuid = Guid.Parse(CBCUUID);
            var apiTask = new TaskCompletionSource<byte[]>();

            if (!_waitWriteResults.TryAdd(uuid, apiTask))
            {
                throw new TimeoutException("API is waiting for result");
            }

            try
            {
                var writeData = new byte[length];
                Array.Copy(data, writeData, length);
                if (!withResponse)
                {
                    return _nativeImplement.WriteData(tracker,
                                                        writeData,
                                                        svcuuid,
                                                        CBCUUID,
                                                        withResponse);
                }

                if (!_nativeImplement.WriteData(tracker,
                                              writeData,
                                              svcuuid,
                                              CBCUUID,
                                              withResponse))
                {
                    return false;
                }
                
                if (timeOutInSecond != -1)
                {
                    // A cancelled token completes this delay as cancelled; WhenAny then returns
                    // it, the TimeoutException below is raised and the method returns false. With
                    // a timeout of -1 the token is not used.
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeOutInSecond), token);
                    var completedTask = await Task.WhenAny(apiTask.Task, timeoutTask).ConfigureAwait(false);

                    if (completedTask == timeoutTask)
                    {
                        throw new TimeoutException("The task didn't complete before timeout.");
                    }
                }
                await apiTask.Task.ConfigureAwait(false);
                return true;
            }
            catch
            {
                _waitWriteResults.TryRemove(uuid, out TaskCompletionSource<byte[]> writeResult);
                return false;
            }
            finally
            {
                _waitWriteResults.TryRemove(new KeyValuePair<Guid, TaskCompletionSource<byte[]>>(uuid, apiTask));
            }
        }

        /// <summary>
        /// Enables notifications on CBCUUID, writes all of data, and returns the bytes of the next
        /// read event for that characteristic; notifications stay enabled afterwards.
        /// </summary>
        public async Task<byte[]> WriteWithNotifyAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int timeOutInSecond, bool withResponse = true, string SVCUUID = null)
        {
            if (tracker == null || !tracker.Connected) return null;

            var svcuuid = SVCUUID ?? tracker.TrackerServiceUUID;
            var uuid = Guid.Parse(CBCUUID);
            var apiTask = new TaskCompletionSource<byte[]>();

            // Shares the read dictionary, so a concurrent ReadBytesAPITemplate on the same Guid
            // makes this throw.
            if (!_waitReadResults.TryAdd(uuid, apiTask))
            {
                throw new TimeoutException("API is waiting for result");
            }
            try
            {
                // Enabled before the write so a reply notification raised by the write can reach
                // the read handler.
                if (!_nativeImplement.EnableNotification(tracker,
                                                       svcuuid,
                                                       CBCUUID,
                                                       true))
                {
                    return null;
                }
                if (!_nativeImplement.WriteData(tracker,
                                              data,
                                              svcuuid,
                                              CBCUUID,
                                              withResponse))
                {
                    return null;
                }

                if (timeOutInSecond != -1)
                {
                    var timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeOutInSecond));
                    var completedTask = await Task.WhenAny(apiTask.Task, timeoutTask).ConfigureAwait(false);

                    if (completedTask == timeoutTask)
                    {
                        throw new TimeoutException("The task didn't complete before timeout.");
                    }
                }

                return await apiTask.Task.ConfigureAwait(false);
            }
            catch
            {
                _waitReadResults.TryRemove(uuid, out TaskCompletionSource<byte[]> readResult);
                return null;
            }
            finally
            {
                _waitReadResults.TryRemove(new KeyValuePair<Guid, TaskCompletionSource<byte[]>>(uuid, apiTask));
            }
        }
    }
}
