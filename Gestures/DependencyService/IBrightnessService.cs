/*
 * Declares platform calls to read and set screen brightness as a float.
 */
namespace Gestures.DependencyService
{
    public interface IBrightnessService
    {
        void SetBrightness(float brightness);
        float GetBrightness();
    }
}
