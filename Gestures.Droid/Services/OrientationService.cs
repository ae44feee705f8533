/*
 * Locks the current activity to portrait or landscape when DependencyService callers ask.
 */
using Android.Content.PM;
using Gestures.DependencyService;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Gestures.Droid.Services.OrientationService))]
namespace Gestures.Droid.Services
{
    public class OrientationService : IOrientation
    {
        public void Set(bool portraited = true)
        {
            // false gives a fixed Landscape, not an orientation that follows the sensor.
            Platform.CurrentActivity.RequestedOrientation = portraited ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;
        }
    }
}
