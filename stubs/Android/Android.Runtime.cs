// Stand-in for the Android host (Mono.Android), namespace Android.Runtime: the binding attributes the Android projects
// carry, the resource id refresh the designers call, and the object that wraps a Java array.
using System;
using System.Reflection;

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

    /// <summary>
    /// Names an assembly's resource designer class; the application's one is marked IsApplication.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        private static bool initialized;

        /// <summary>
        /// Once: the application's designer (its static UpdateIdValues) copies the app's resource
        /// ids into the library designers' fields, as at the start of an Android app.
        /// </summary>
        public static void UpdateIdValues()
        {
            if (initialized)
                return;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                if (designer == null || !designer.IsApplication)
                    continue;
                var method = assembly.GetType(designer.FullName)?.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (method == null)
                    continue;
                initialized = true;
                method.Invoke(null, null);
                return;
            }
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
