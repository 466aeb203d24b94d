using System;

namespace DalroTec
{
    /// This custom exception class shoud be raised if any checks fails before ota
    public class PreOtaChecksFailedException : Exception
    {
        /// <summary>
        /// Raised when a check fails before an OTA starts; the message carries the reason.
        /// </summary>
        public PreOtaChecksFailedException(string message) : base(message)
        {
        }
    }
}
