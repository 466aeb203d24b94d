// Stand-in for Android's Java.Lang.Object (Mono.Android): the base of the Java-side classes.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>The items of a Java array held as this object.</summary>
        public T[] ToArray<T>() => (T[])((Android.Runtime.JavaArray)this).Items.Clone();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class IndexOutOfBoundsException : System.Exception
    {
        public IndexOutOfBoundsException(string message) : base(message)
        {
        }
    }
}
