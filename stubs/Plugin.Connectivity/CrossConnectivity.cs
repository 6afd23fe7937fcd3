// Stands in for Xam.Plugin.Connectivity: IsConnected answers from the machine's network interfaces.
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();

        class ConnectivityImplementation : IConnectivity
        {
            public bool IsConnected
            {
                get { return NetworkInterface.GetIsNetworkAvailable(); }
            }
        }
    }
}
