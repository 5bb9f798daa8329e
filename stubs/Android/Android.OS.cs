// Stand-in for the Android host (Mono.Android), namespace Android.OS: device facts (from AndroidHost), the
// storage folders under the app's folder, Bundle (a key/value map), and the few OS objects the Android projects touch.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Android.OS
{
    /// <summary>
    /// Build and VERSION read their values from AndroidHost at each access, so a setting changed
    /// there shows up at once, and SdkInt casts any integer even when no member is named for it;
    /// the remaining classes keep Bundle entries in a dictionary and record what the app hands
    /// them.
    /// </summary>
    public enum BuildVersionCodes
    {
        JellyBean = 16,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Manufacturer => AndroidHost.Manufacturer;

        public static string Model => AndroidHost.Model;

        public static class VERSION
        {
            public static string Release => AndroidHost.OsRelease;

            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidHost.SdkVersion;
        }
    }

    /// <summary>
    /// Shared storage is the folder "external" under the app's folder; public folders are named as
    /// on a device.
    /// </summary>
    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";

        public static string DirectoryDownloads => "Download";

        public static string DirectoryDcim => "DCIM";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AndroidHost.ExternalStorageDirectory);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(ExternalStorageDirectory, type ?? "");
        }
    }

    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> map;

        public Bundle()
        {
            map = new Dictionary<string, object>();
        }

        internal Bundle(IDictionary<string, object> values)
        {
            map = new Dictionary<string, object>(values);
        }

        public ICollection<string> KeySet()
        {
            return map.Keys.ToList();
        }

        public bool ContainsKey(string key)
        {
            return map.ContainsKey(key);
        }

        /// <summary>
        /// Values that aren't Java objects come back wrapped, so ToString gives their text.
        /// </summary>
        public Java.Lang.Object Get(string key)
        {
            return map.TryGetValue(key, out var value) ? BoxedValue.Wrap(value) : null;
        }

        public string GetString(string key)
        {
            return map.TryGetValue(key, out var value) ? value as string : null;
        }

        public void PutString(string key, string value)
        {
            map[key] = value;
        }

        public IList<string> GetStringArrayList(string key)
        {
            return map.TryGetValue(key, out var value) ? value as IList<string> : null;
        }

        public void PutStringArrayList(string key, IList<string> value)
        {
            map[key] = value == null ? null : new List<string>(value);
        }
    }

    public sealed class StrictMode
    {
        private StrictMode()
        {
        }

        public static VmPolicy CurrentVmPolicy { get; private set; }

        public static void SetVmPolicy(VmPolicy policy)
        {
            CurrentVmPolicy = policy;
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            private VmPolicy()
            {
            }

            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        internal static readonly PowerManager Instance = new PowerManager();

        private PowerManager()
        {
        }

        public static PowerManager FromContext(Android.Content.Context context)
        {
            return Instance;
        }

        public bool IsPowerSaveMode => AndroidHost.IsPowerSaveMode;
    }

    public sealed class Message : Java.Lang.Object
    {
        private Message()
        {
        }

        public Java.Lang.Object Obj { get; set; }

        public bool IsSent { get; private set; }

        public static Message Obtain()
        {
            return new Message();
        }

        /// <summary>
        /// Unlike Android, which delivers the message to its target handler, this stub only sets
        /// IsSent.
        /// </summary>
        public void SendToTarget()
        {
            IsSent = true;
        }
    }

    /// <summary>
    /// Cancels an operation it was handed to (a fingerprint scan).
    /// </summary>
    public sealed class CancellationSignal : Java.Lang.Object
    {
        private Action onCancel;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (IsCanceled)
                return;
            IsCanceled = true;
            onCancel?.Invoke();
        }

        /// <summary>
        /// Unlike Android, where setting a listener on an already cancelled signal calls it
        /// immediately, this stub only stores the action, so it runs only on a later Cancel.
        /// </summary>
        internal void SetOnCancel(Action action)
        {
            onCancel = action;
        }
    }

    /// <summary>
    /// A thread's message queue; here only a parameter type (null means the main thread).
    /// </summary>
    public class Handler : Java.Lang.Object
    {
    }
}
