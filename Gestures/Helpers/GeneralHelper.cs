/*
 * Static wrappers look up the registered platform service through Xamarin.Forms' DependencyService
 * on every call and forward to it, so callers need no platform types.
 */
using Gestures.DependencyService;

namespace Gestures.Helpers
{
    /// <summary>
    /// The platform's services, reached through Xamarin.Forms' DependencyService.
    /// </summary>
    public static class GeneralHelper
    {
        public static string GetMacAddress()
        {
            // Returns an address set earlier through GetAppIdSetMacAddress, if there is one,
            // before reading the network interfaces.
            return Xamarin.Forms.DependencyService.Get<IMacAddress>().Get();
        }

        public static string GetAppIdSetMacAddress(string macAddress)
        {
            var service = Xamarin.Forms.DependencyService.Get<IMacAddress>();
            // Stored first, so every later GetMacAddress call returns this address too.
            service.SetMacAddress(macAddress);
            return service.GetAppId(macAddress);
        }

        public static float GetBrightness()
        {
            return Xamarin.Forms.DependencyService.Get<IBrightnessService>().GetBrightness();
        }

        public static void SetBrightness(float brightness)
        {
            Xamarin.Forms.DependencyService.Get<IBrightnessService>().SetBrightness(brightness);
        }

        public static float GetVolume()
        {
            return Xamarin.Forms.DependencyService.Get<IVolumeService>().GetCurrentVolume();
        }

        public static void SetVolume(float volume)
        {
            Xamarin.Forms.DependencyService.Get<IVolumeService>().SetVolume(volume);
        }

        public static IEventTracker GetEventTracker()
        {
            // Hands back the service itself so callers can choose a SendEvent overload.
            return Xamarin.Forms.DependencyService.Get<IEventTracker>();
        }

        public static void SetOrientation(bool portrait)
        {
            // true asks for portrait, false for landscape.
            Xamarin.Forms.DependencyService.Get<IOrientation>().Set(portrait);
        }
    }
}
