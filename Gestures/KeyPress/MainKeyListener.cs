/*
 * Joins the shared static keyPressed delegate and re-raises each KeyList code it knows as its own
 * event, so a subscriber attaches to one key instead of switching on codes.
 */
using System;
using Gestures.Enums;

namespace Gestures.KeyPress
{
    /// <summary>
    /// Turns each mapped remote key into an event of its own.
    /// </summary>
    public class MainKeyListener : BaseKeyPress
    {
        /// <summary>
        /// Every event here passes EventArgs.Empty except NumPressed, which passes
        /// KeyPressedEventArgs with the digit.
        /// </summary>
        public event EventHandler LeftPressed;
        public event EventHandler RightPressed;
        public event EventHandler UpPressed;
        public event EventHandler DownPressed;
        public event EventHandler EPressed;
        public event EventHandler MediaPlayPause;
        public event EventHandler APressed;
        public event EventHandler BPressed;
        public event EventHandler CPressed;
        public event EventHandler DPressed;
        public event EventHandler IPressed;
        public event EventHandler VPressed;
        public event EventHandler ZeroPressed;
        public event EventHandler ChannelUpPressed;
        public event EventHandler ChannelDownPressed;
        public event EventHandler NumPressed;
        public event EventHandler DpadLongPressed;

        /// <summary>
        /// No event fires until this is called. Each call adds one more subscription, so two calls
        /// raise each event twice per key; this class never removes it, and the static delegate
        /// keeps the listener alive.
        /// </summary>
        public void ListenKeys()
        {
            keyPressed += OnKeyPressed;
        }

        private void OnKeyPressed(KeyList keycode, char key)
        {
            // Codes with no case here, and events with no subscriber, are dropped silently.
            switch (keycode)
            {
                case KeyList.LeftArrow: LeftPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.RightArrow: RightPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.UpArrow: UpPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.DownArrow: DownPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.Enter: EPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.MediaPlayPause: MediaPlayPause?.Invoke(this, EventArgs.Empty); break;
                case KeyList.A: APressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.B: BPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.C: CPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.D: DPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.I: IPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.V: VPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.Zero: ZeroPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.ChannelUp: ChannelUpPressed?.Invoke(this, EventArgs.Empty); break;
                case KeyList.ChannelDown: ChannelDownPressed?.Invoke(this, EventArgs.Empty); break;
                // Only here is the key character used; handlers must cast the EventArgs to
                // KeyPressedEventArgs to read it.
                case KeyList.Numbers: NumPressed?.Invoke(this, new KeyPressedEventArgs { key = key }); break;
                // A long press on the directional pad arrives as its own code, apart from the
                // arrow codes.
                case KeyList.DpadLongPress: DpadLongPressed?.Invoke(this, EventArgs.Empty); break;
            }
        }
    }
}
