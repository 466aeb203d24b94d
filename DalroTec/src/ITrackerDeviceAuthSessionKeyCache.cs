/*
 * Holds an encrypt key and a sign key as read-only properties that are set together through
 * CacheKeys.
 */
namespace DalroTec
{
    public interface ITrackerDeviceAuthSessionKeyCache
    {
        byte[] CachedCommandEncryptKey { get; }

        byte[] CachedCommandSignKey { get; }

        void CacheKeys(byte[] encryptKey, byte[] signKey);
    }
}
