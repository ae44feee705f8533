// Stand-in for Android.Views.Window (Mono.Android): its flags, its layout parameters (screen
// brightness) and the decor view's system UI visibility, with Android's own values.
using System;

namespace Android.Views
{
    /// <summary>
    /// Window here only stores its flags and layout parameters; Android's Window also applies them,
    /// changing the real screen's brightness or bars.
    /// </summary>
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800
    }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 0x1,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LightNavigationBar = 0x10,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        Immersive = 0x800,
        ImmersiveSticky = 0x1000,
        LightStatusBar = 0x2000
    }

    [Flags]
    public enum StatusBarVisibility
    {
    }

    public class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }

        /// <summary>0..1, or -1: the system's brightness.</summary>
        public float ScreenBrightness { get; set; } = -1f;
    }

    public class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class Window
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public View DecorView { get; } = new View();

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
        }

        public void AddFlags(WindowManagerFlags flags) => SetFlags(flags, flags);

        public void ClearFlags(WindowManagerFlags flags) => SetFlags(0, flags);
    }
}
