// Stand-in for the Android host (Mono.Android), namespace Java.Interop: imported by TALRAREL.Mobile.Droid but nothing of it is
// used, so it holds only the export attribute.
using System;

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
