/*
 * Registered for DependencyService, it converts between the page's percentage and the music
 * stream's whole volume steps.
 */
using System;
using Android.Content;
using Android.Media;
using Gestures.DependencyService;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Gestures.Droid.Services.VolumeService))]
namespace Gestures.Droid.Services
{
    /// <summary>
    /// The music stream's volume on the page's 0..100 scale.
    /// </summary>
    public class VolumeService : IVolumeService
    {
        /// <summary>
        /// Fetched again on every use from whichever activity is current.
        /// </summary>
        static AudioManager Audio => (AudioManager)Platform.CurrentActivity.GetSystemService(Context.AudioService);

        public void SetVolume(float volume)
        {
            var max = Audio.GetStreamMaxVolume(Stream.Music);
            // With 15 steps, 50 gives Math.Round(7.5) = 8.
            Audio.SetStreamVolume(Stream.Music, (int)Math.Round(volume * max / 100), 0);
        }

        public float GetCurrentVolume()
        {
            // Step 8 of 15 then reads back as 53.33, not 50.
            return Audio.GetStreamVolume(Stream.Music) * 100f / Audio.GetStreamMaxVolume(Stream.Music);
        }
    }
}
