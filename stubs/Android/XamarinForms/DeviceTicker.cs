// Stand-in for the Xamarin.Forms Android platform: the animation ticker (Android's choreographer), a frame
// every 16 ms on the main thread while an animation runs.
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class DeviceTicker : Ticker
    {
        private const int FrameMilliseconds = 16;
        private static int enabledCount;
        private readonly DeviceLooper looper;
        private Timer timer;

        public DeviceTicker(DeviceLooper looper)
        {
            this.looper = looper;
        }

        /// <summary>
        /// No animation is running.
        /// </summary>
        public static bool IsIdle => Volatile.Read(ref enabledCount) == 0;

        protected override void EnableTimer()
        {
            if (timer != null)
                return;
            Interlocked.Increment(ref enabledCount);
            timer = new Timer(_ => looper.Post(() =>
            {
                if (timer != null)
                    SendSignals(-1);
            }), null, FrameMilliseconds, FrameMilliseconds);
        }

        protected override void DisableTimer()
        {
            if (timer == null)
                return;
            timer.Dispose();
            timer = null;
            Interlocked.Decrement(ref enabledCount);
        }
    }
}
