using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Net.Core.SystemEx
{
    /// <summary>
    /// Reads the current IPv4 address, and stores a static address and mask for the network
    /// adapter in the registry, where they take effect at the next restart.
    /// </summary>
    public class IPHelper
    {
        private const string INTERFACES_KEY = "SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\";

        /// <summary>
        /// The first non-loopback IPv4 address of an adapter that is up, or an empty text.
        /// </summary>
        public static string GetIPAddress()
        {
            UnicastIPAddressInformation address = GetAdapters()
                .SelectMany(adapter => adapter.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? string.Empty : address.Address.ToString();
        }

        public static bool SetIPAddress(string ipAddress)
        {
            return WriteAdapterValue("IPAddress", ipAddress);
        }

        public static bool SetSubnetMask(string subnetMask)
        {
            return WriteAdapterValue("SubnetMask", subnetMask);
        }

        private static NetworkInterface[] GetAdapters()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToArray();
        }

        private static bool WriteAdapterValue(string name, string value)
        {
            IPAddress address;
            NetworkInterface adapter = GetAdapters().FirstOrDefault();
            if (adapter == null || value == null || value.Split('.').Length != 4 ||
                !IPAddress.TryParse(value, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                return false;

            RegistryHelper registry = new RegistryHelper();
            registry.SubKey = INTERFACES_KEY + adapter.Id;
            return registry.Write("EnableDHCP", 0) && registry.Write(name, value);
        }
    }
}
