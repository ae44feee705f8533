/*
 * Lists the states a load can end in, including LinkNotFound and LicenceOut.
 */
namespace Gestures.Enums
{
    public enum LoadState
    {
        DemoLoaded, LinkNotFound, OthersLoaded, PlusLoaded, LicenceOut
    }
}
