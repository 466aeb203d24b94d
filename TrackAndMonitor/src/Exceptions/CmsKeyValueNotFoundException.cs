/*
 * Declares an exception type whose constructors take no arguments, a message, or a message with an
 * inner exception.
 */
using System;

namespace TrackAndMonitor.Exceptions
{
    public class CmsKeyValueNotFoundException : Exception
    {
        public CmsKeyValueNotFoundException() { }
        public CmsKeyValueNotFoundException(string message, Exception ex) : base(message, ex) { }

        public CmsKeyValueNotFoundException(string message) : base(message) { }
    }
}
