// Stand-in for Plugin.Connectivity's IConnectivity (Xam.Plugin.Connectivity), not served by any registry:
// the connection state that CrossConnectivity.Current gives.
using System;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity : IDisposable
    {
        bool IsConnected { get; }
    }
}
