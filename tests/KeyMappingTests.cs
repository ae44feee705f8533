/*
 * Sends Android key events to MainActivity.DispatchKeyEvent and records which MainKeyListener
 * events fire. This checks that each remote key on a TV reaches exactly one handler. Press
 * subscribes to every public event of the listener through reflection, so a new event is covered
 * without changing the helper. Each theory row sends a Down and an Up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Views;
using Gestures.Droid;
using Gestures.KeyPress;
using Xunit;

namespace Gestures.Tests
{
    /// <summary>MainActivity's remote keys on a TV, through the key listener to the page's events.</summary>
    public class KeyMappingTests
    {
        static List<string> Press(params KeyEvent[] events)
        {
            var activity = new MainActivity();
            // The private Idiom field is set to "TV" through reflection, so the activity takes its
            // TV key path with no device.
            typeof(MainActivity).GetField("Idiom", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(activity, "TV");
            var raised = new List<string>();
            var listener = new MainKeyListener();
            foreach (var ev in typeof(MainKeyListener).GetEvents())
            {
                string name = ev.Name;
                // Events that carry a key are recorded as name:key, for example NumPressed:7; the
                // others are recorded by name only.
                ev.AddEventHandler(listener, new EventHandler((s, e) =>
                    raised.Add(e is KeyPressedEventArgs k ? name + ":" + k.key : name)));
            }
            // BaseKeyPress.keyPressed is static and shared. It is cleared before ListenKeys and
            // restored in finally, so this test's listener does not stay on it afterwards, even
            // when an assertion fails.
            var saved = BaseKeyPress.keyPressed;
            BaseKeyPress.keyPressed = null;
            listener.ListenKeys();
            try
            {
                // Every event, Down and Up, must be reported as handled.
                foreach (var e in events)
                    Assert.True(activity.DispatchKeyEvent(e));
            }
            finally
            {
                BaseKeyPress.keyPressed = saved;
            }
            return raised;
        }

        static KeyEvent[] Click(Keycode code) =>
            new[] { new KeyEvent(KeyEventActions.Down, code), new KeyEvent(KeyEventActions.Up, code) };

        /// <summary>
        /// DpadRight maps to LeftPressed and DpadLeft to RightPressed, and both DpadCenter and
        /// Enter map to EPressed. Comparing with a one-item array proves each Down/Up pair fires
        /// only once.
        /// </summary>
        [Theory]
        [InlineData(Keycode.DpadRight, "LeftPressed")]
        [InlineData(Keycode.DpadLeft, "RightPressed")]
        [InlineData(Keycode.DpadUp, "UpPressed")]
        [InlineData(Keycode.DpadDown, "DownPressed")]
        [InlineData(Keycode.DpadCenter, "EPressed")]
        [InlineData(Keycode.Enter, "EPressed")]
        [InlineData(Keycode.MediaPlayPause, "MediaPlayPause")]
        [InlineData(Keycode.ProgRed, "APressed")]
        [InlineData(Keycode.ProgGreen, "BPressed")]
        [InlineData(Keycode.ProgYellow, "CPressed")]
        [InlineData(Keycode.ProgBlue, "DPressed")]
        [InlineData(Keycode.Info, "IPressed")]
        [InlineData(Keycode.Guide, "VPressed")]
        [InlineData(Keycode.ChannelUp, "ChannelUpPressed")]
        [InlineData(Keycode.ChannelDown, "ChannelDownPressed")]
        [InlineData(Keycode.Num0, "ZeroPressed")]
        [InlineData(Keycode.Num7, "NumPressed:7")]
        public void EachRemoteKeyReachesItsHandlerOnce(Keycode code, string handler)
        {
            Assert.Equal(new[] { handler }, Press(Click(code)));
        }
    }
}
