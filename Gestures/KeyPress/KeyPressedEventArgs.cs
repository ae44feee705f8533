using System;

namespace Gestures.KeyPress
{
    /// <summary>
    /// Carries the digit of a number key.
    /// </summary>
    public class KeyPressedEventArgs : EventArgs
    {
        public char key { get; set; }
    }
}
