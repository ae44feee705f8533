/*
 * Declares platform calls to set and read the current volume as a float.
 */
namespace Gestures.DependencyService
{
    public interface IVolumeService
    {
        void SetVolume(float volume);

        float GetCurrentVolume();
    }
}
