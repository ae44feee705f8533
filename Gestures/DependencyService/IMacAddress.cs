/*
 * Declares reading and storing a MAC address, and getting an app id for a given address.
 */
namespace Gestures.DependencyService
{
    public interface IMacAddress
    {
        string Get();

        void SetMacAddress(string macAddress);

        string GetAppId(string macAddress);
    }
}
