using Gestures.Enums;

namespace Gestures.KeyPress
{
    /// <summary>
    /// Declares the key-press handler signature, passing both the KeyList value and the typed
    /// character.
    /// </summary>
    public delegate void KeyPressed(KeyList keycode, char key);
}
