// Stand-in for java.net.NetworkInterface (Mono.Android): the device's interfaces by name, which the
// device stand-in sets with Install; none by default.
using System.Collections.Generic;

namespace Java.Net
{
    public class NetworkInterface
    {
        static readonly Dictionary<string, NetworkInterface> installed = new Dictionary<string, NetworkInterface>();

        readonly byte[] mac;

        NetworkInterface(byte[] mac)
        {
            this.mac = mac;
        }

        public static void Install(string name, byte[] mac)
        {
            installed[name] = new NetworkInterface(mac);
        }

        public static NetworkInterface GetByName(string name) => installed.GetValueOrDefault(name);

        public byte[] GetHardwareAddress() => mac;
    }
}
