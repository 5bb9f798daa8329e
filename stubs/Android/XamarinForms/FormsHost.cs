// Stand-in for the Xamarin.Forms Android platform: its system side, which nothing in the app calls. The
// program that plays the device (stubs/Device, the tests) reads here what the platform shows besides pages
// (the busy indicator, the views a page lays over its content) and reaches the main thread through which
// all input must go.
using System;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsHost
    {
        private static DeviceLooper mainThread;
        private static int busyCount;

        /// <summary>
        /// The device's main thread; Forms.Init starts it if the host has not.
        /// </summary>
        public static DeviceLooper MainThread
        {
            get
            {
                if (mainThread == null)
                    Interlocked.CompareExchange(ref mainThread, new DeviceLooper(), null);
                return mainThread;
            }
        }

        /// <summary>
        /// The activity that loaded the Forms application, until it is destroyed.
        /// </summary>
        public static FormsAppCompatActivity CurrentActivity { get; internal set; }

        /// <summary>
        /// Raised on the main thread when a page on screen lays a view over its content: a later
        /// child of the grid that is the page's content (the framework's toasts and slide menus).
        /// </summary>
        public static event EventHandler<View> LayerShown;

        /// <summary>
        /// A page of the activity has IsBusy set: the platform shows its progress indicator.
        /// </summary>
        public static bool IsBusy => Volatile.Read(ref busyCount) > 0;

        internal static void SetBusy(bool enabled)
        {
            int count = Volatile.Read(ref busyCount);
            Volatile.Write(ref busyCount, System.Math.Max(0, enabled ? count + 1 : count - 1));
        }

        internal static void OnLayerShown(View layer)
        {
            LayerShown?.Invoke(null, layer);
        }

        internal static void ResetBusy()
        {
            Volatile.Write(ref busyCount, 0);
        }
    }
}
