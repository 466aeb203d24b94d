// Stand-in for Android's Java.Lang (Mono.Android): Class, the system clock (the phone's) and Exception.
using System;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    public static class JavaSystem
    {
        /// <summary>Milliseconds since 1970 on the phone's clock.</summary>
        public static long CurrentTimeMillis() => (long)(AndroidStub.Phone.Now - DateTime.UnixEpoch).TotalMilliseconds;
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}
