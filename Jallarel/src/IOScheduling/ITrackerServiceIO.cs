/*
 * Declares the awaitable reads and writes handed to IO sequences by the scheduler. Each takes a
 * characteristic UUID, a timeout in seconds and an optional service UUID.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalroTec;

namespace Jallarel.IOScheduling
{
    /// <summary>
    /// Awaitable reads and writes of one tracker characteristic at a time.
    /// </summary>
    public interface ITrackerServiceIO : IDisposable
    {
        Task<byte[]> ReadBytesAPITemplate(ILXTracker tracker, string CBCUUID, int timeOutInSecond, string SVCUUID = null);

        Task<int> ReadIntAPITemplate(ILXTracker tracker, string CBCUUID, int dataLength, int timeOutInSecond, string SVCUUID = null);

        Task<bool> WriteAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int length, int timeOutInSecond, bool withResponse = true, string SVCUUID = null);

        Task<bool> WriteAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int length, int timeOutInSecond, CancellationToken token, bool withResponse = true, string SVCUUID = null);

        /// <summary>
        /// The enterprise info service uses this for a command and its notified reply, and treats a
        /// null result as no answer.
        /// </summary>
        Task<byte[]> WriteWithNotifyAPITemplate(ILXTracker tracker, string CBCUUID, byte[] data, int timeOutInSecond, bool withResponse = true, string SVCUUID = null);
    }
}
