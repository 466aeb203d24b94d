// Stand-in for Android's Android.Annotation (Mono.Android) and the permission annotation: marks for lint,
// with no effect when the code runs.
using System;

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RequiresPermissionAttribute : Attribute
    {
        public RequiresPermissionAttribute(string value)
        {
        }
    }
}
