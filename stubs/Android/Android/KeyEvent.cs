// Stand-in for Android.Views.KeyEvent and its enums (Mono.Android): the key codes, actions and
// flags that MainActivity reads, with Android's own numeric values.
namespace Android.Views
{
    /// <summary>
    /// This stub has only the key codes listed, unlike Android's Keycode with many more, and
    /// DisplayLabel comes from the code alone, not from a key character map as on Android.
    /// </summary>
    public enum Keycode
    {
        Back = 4,
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23, VolumeUp = 24, VolumeDown = 25,
        A = 29, B = 30, C = 31, D = 32, H = 36, I = 37, N = 42, P = 44, V = 50,
        Enter = 66,
        MediaPlayPause = 85,
        ButtonA = 96, ButtonB = 97, ButtonL1 = 102, ButtonR1 = 103, ButtonSelect = 109,
        NumpadEnter = 160, VolumeMute = 164,
        Info = 165, ChannelUp = 166, ChannelDown = 167, Guide = 172,
        ProgRed = 183, ProgGreen = 184, ProgYellow = 185, ProgBlue = 186,
        Button2 = 189, Button3 = 190, Button7 = 194, Button8 = 195, Button9 = 196, Button10 = 197
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    [System.Flags]
    public enum KeyEventFlags
    {
        None = 0,
        LongPress = 0x80
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code, KeyEventFlags flags = KeyEventFlags.None)
        {
            Action = action;
            KeyCode = code;
            Flags = flags;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        public KeyEventFlags Flags { get; }

        public bool IsLongPress => (Flags & KeyEventFlags.LongPress) != 0;

        /// <summary>The character printed on the key: a digit or a capital letter, else '\0'.</summary>
        public char DisplayLabel
        {
            get
            {
                if (KeyCode >= Keycode.Num0 && KeyCode <= Keycode.Num9)
                    return (char)('0' + (KeyCode - Keycode.Num0));
                if (KeyCode >= Keycode.A && KeyCode <= Keycode.A + 25)
                    return (char)('A' + (KeyCode - Keycode.A));
                return '\0';
            }
        }
    }
}
