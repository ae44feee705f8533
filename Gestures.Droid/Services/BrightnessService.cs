/*
 * Registered for DependencyService, it scales brightness between the page and the current
 * activity's window.
 */
using Gestures.DependencyService;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Gestures.Droid.Services.BrightnessService))]
namespace Gestures.Droid.Services
{
    /// <summary>
    /// The window's screen brightness (0..1) on the page's 0..100 scale.
    /// </summary>
    public class BrightnessService : IBrightnessService
    {
        public void SetBrightness(float brightness)
        {
            var window = Platform.CurrentActivity.Window;
            var lp = window.Attributes;
            // The page's 50 becomes 0.5.
            lp.ScreenBrightness = brightness / 100;
            // Assigning Attributes back applies the change to the window.
            window.Attributes = lp;
        }

        public float GetBrightness()
        {
            // With no value set the window reports -1, so this returns -100.
            return Platform.CurrentActivity.Window.Attributes.ScreenBrightness * 100;
        }
    }
}
