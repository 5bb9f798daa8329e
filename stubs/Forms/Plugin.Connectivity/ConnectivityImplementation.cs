// Stand-in for Plugin.Connectivity's platform implementation (Xam.Plugin.Connectivity), not served by any
// registry: reads this machine's network state through System.Net.NetworkInformation.
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// True when an interface other than loopback or a tunnel is up and holds an address that
        /// reaches beyond its own link, as a phone with an active Wi-Fi or mobile connection.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback || nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                        continue;
                    if (nic.OperationalStatus != OperationalStatus.Up && nic.OperationalStatus != OperationalStatus.Unknown)
                        continue;

                    foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            return true;
                        if (address.Address.AddressFamily == AddressFamily.InterNetworkV6 && !address.Address.IsIPv6LinkLocal)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Holds no listener or handle: the state is read afresh on each IsConnected.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
