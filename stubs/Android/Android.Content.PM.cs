// Stand-in for the Android host (Mono.Android), namespace Android.Content.PM: the package manager answers
// for this app alone (version, declared permissions, launch intent) from AndroidHost; no other app is
// installed.
using System;
using System.Collections.Generic;
using Android.Host;
using Android.OS;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        SensorLandscape = 6,
        FullUser = 13
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        LocaleLayoutDirection = 0x2000
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Permissions = 0x1000,
        MatchDefaultOnly = 0x10000
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        /// <summary>
        /// This app's package info; null for any other package, since none is installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown package gives null in this stub, whereas Android throws
            // PackageManager.NameNotFoundException.
            if (packageName != AndroidHost.PackageName)
                return null;
            return new PackageInfo(packageName, AndroidHost.VersionName, AndroidHost.VersionCode,
                (flags & PackageInfoFlags.Permissions) != 0 ? new List<string>(AndroidHost.RequestedPermissions) : null);
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Always an empty list in this stub, unlike Android, which returns the activities that
            // can handle the intent.
            return new List<ResolveInfo>();
        }

        /// <summary>
        /// The main/launcher intent for this app's launcher activity (AndroidHost.LauncherActivity);
        /// null for other packages.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != AndroidHost.PackageName)
                return null;
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            // Android also sets ActivityFlags.NewTask on the intent it returns; this stub sets no
            // flags.
            intent.ComponentType = AndroidHost.LauncherActivity;
            return intent;
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, string versionName, int versionCode, IList<string> requestedPermissions)
        {
            PackageName = packageName;
            VersionName = versionName;
            VersionCode = versionCode;
            RequestedPermissions = requestedPermissions;
        }

        public string PackageName { get; }

        public string VersionName { get; }

        public int VersionCode { get; }

        public IList<string> RequestedPermissions { get; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal ApplicationInfo(string packageName, BuildVersionCodes targetSdkVersion)
        {
            PackageName = packageName;
            TargetSdkVersion = targetSdkVersion;
        }

        public string PackageName { get; }

        public BuildVersionCodes TargetSdkVersion { get; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }
}
