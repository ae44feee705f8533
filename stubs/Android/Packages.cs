// Stand-in for the Android Init calls of Rg.Plugins.Popup, Xamarin.Essentials, FFImageLoading.Forms
// and LibVLCSharp.Forms. Only Essentials keeps anything used here: the current activity.
using Android.App;
using Android.Content;
using Android.OS;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace LibVLCSharp.Forms.Shared
{
    public static class LibVLCSharpFormsRenderer
    {
        public static void Init()
        {
        }
    }
}
