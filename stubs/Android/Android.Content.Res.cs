// Stand-in for the Android host (Mono.Android), namespace Android.Content.Res: the device's display metrics
// and the one framework dimension TALRAREL.Mobile.Droid asks for, and the app's assets read from the folder "assets" under
// AndroidHost.AppDirectory.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Host;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // Framework dimensions in dp, by "package:type/name".
        private static readonly Dictionary<string, float> dimensions = new Dictionary<string, float>
        {
            { "android:dimen/status_bar_height", 24f }
        };
        private static readonly List<string> ids = new List<string>(dimensions.Keys);

        internal static readonly Resources Shared = new Resources();

        private Resources()
        {
            DisplayMetrics = new DisplayMetrics();
        }

        /// <summary>
        /// One object shared by every view and context, as on a device.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; }

        /// <summary>
        /// The resource id, or 0 when no such resource exists.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var index = ids.IndexOf(defPackage + ":" + defType + "/" + name);
            return index < 0 ? 0 : 0x01050000 + index;
        }

        /// <summary>
        /// The dimension in whole pixels at the display's density, rounded.
        /// </summary>
        public int GetDimensionPixelSize(int id)
        {
            var index = id - 0x01050000;
            if (index < 0 || index >= ids.Count)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return (int)(dimensions[ids[index]] * DisplayMetrics.Density + 0.5f);
        }

        public class NotFoundException : Java.Lang.Throwable
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private AssetManager()
        {
        }

        public Stream Open(string fileName)
        {
            var path = Path.Combine(AndroidHost.AssetsDirectory, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }

        internal string GetPath(string fileName)
        {
            var path = Path.Combine(AndroidHost.AssetsDirectory, fileName);
            return File.Exists(path) ? path : null;
        }
    }
}
