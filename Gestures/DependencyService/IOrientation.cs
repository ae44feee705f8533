/*
 * Declares an orientation switch; calling Set with no argument passes true for portraited.
 */
namespace Gestures.DependencyService
{
    public interface IOrientation
    {
        void Set(bool portraited = true);
    }
}
