using System.Linq;
using Gestures.DependencyService;
using Java.Net;

[assembly: Xamarin.Forms.Dependency(typeof(Gestures.Droid.Services.MacAddressService))]
namespace Gestures.Droid.Services
{
    /// <summary>
    /// The hardware address of eth0, else wlan0, as AA:BB:CC:DD:EE:FF, unless one was set.
    /// </summary>
    public class MacAddressService : IMacAddress
    {
        string chosen;

        public string Get()
        {
            if (chosen != null)
                return chosen;
            var mac = NetworkInterface.GetByName("eth0")?.GetHardwareAddress()
                ?? NetworkInterface.GetByName("wlan0")?.GetHardwareAddress();
            return mac == null ? "" : string.Join(":", mac.Select(b => b.ToString("X2")));
        }

        public void SetMacAddress(string macAddress)
        {
            chosen = macAddress;
        }

        // On Android the app id is the address itself.
        public string GetAppId(string macAddress)
        {
            return macAddress;
        }
    }
}
