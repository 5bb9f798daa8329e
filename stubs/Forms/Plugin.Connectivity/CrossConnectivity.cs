// Stand-in for Plugin.Connectivity's CrossConnectivity (Xam.Plugin.Connectivity), not served by any registry:
// the shared connectivity instance, made on first use and dropped by Dispose.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static readonly object sync = new object();
        private static IConnectivity current;

        public static IConnectivity Current
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                        current = new ConnectivityImplementation();
                    return current;
                }
            }
        }

        /// <summary>
        /// Disposes the shared instance; the next read of Current makes a new one.
        /// </summary>
        public static void Dispose()
        {
            lock (sync)
            {
                if (current != null)
                {
                    current.Dispose();
                    current = null;
                }
            }
        }
    }
}
