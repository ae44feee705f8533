/*
 * Names the keys the app distinguishes, covering letters, arrows, media and channel keys, and a
 * long press.
 */
namespace Gestures.Enums
{
    public enum KeyList
    {
        Numbers,
        Enter,
        LeftArrow,
        RightArrow,
        Escape,
        MediaPlayPause,
        A,B,C,D,I,V,
        Zero,
        UpArrow,
        DownArrow,
        ChannelUp,
        ChannelDown,
        DpadLongPress
    }
}
