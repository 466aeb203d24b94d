// Stand-in for Android's Android.Runtime (Mono.Android): binding attributes, resource ids and
// Java arrays held as Java objects.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>The resource ids here are the ones compiled in, so there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>A Java array held as a Java object (e.g. a value in a SparseArray).</summary>
    internal sealed class JavaArray : Java.Lang.Object
    {
        internal JavaArray(Array items)
        {
            Items = items;
        }

        internal Array Items { get; }
    }
}
