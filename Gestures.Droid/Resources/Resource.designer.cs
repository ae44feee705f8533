// Written by hand for the build without Android: Android's build makes this file from Resources/
// (layout/Tabbar.xml, layout/Toolbar.xml), with these ids.

namespace Gestures.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            // aapt resource value: 0x7F0B0000
            public const int Tabbar = 2131427328;

            // aapt resource value: 0x7F0B0001
            public const int Toolbar = 2131427329;
        }
    }
}
