// Stand-in for Plugin.Connectivity's platform implementation (Xam.Plugin.Connectivity), not served by any
// registry: answers the phone's network state, which the device sets (on until it says off).
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// The phone's network, set by the device (network on|off). Static, so it outlives the
        /// instances that CrossConnectivity.Dispose drops.
        /// </summary>
        public static bool IsNetworkOn { get; set; } = true;

        public bool IsConnected => IsNetworkOn;

        /// <summary>
        /// Holds no listener or handle: the state is read afresh on each IsConnected.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
