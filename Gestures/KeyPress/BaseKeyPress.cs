namespace Gestures.KeyPress
{
    /// <summary>
    /// The platform invokes keyPressed for every remote key; listeners hook themselves to it.
    /// </summary>
    public class BaseKeyPress
    {
        public static KeyPressed keyPressed;
    }
}
