// Stand-in for the Android host (Mono.Android), namespace Android.Runtime: the binding attributes 003/004
// carry, the resource id refresh the designers call, and the object that wraps a Java array.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public bool Conditional { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Resource ids here are the constants in the designers, so there is nothing to refresh.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>
    /// What a Java.Lang.Object[] becomes when it is passed as one Java.Lang.Object.
    /// </summary>
    public sealed class JavaArray : Java.Lang.Object
    {
        public JavaArray(Java.Lang.Object[] items)
        {
            Items = items;
        }

        public Java.Lang.Object[] Items { get; }
    }
}
