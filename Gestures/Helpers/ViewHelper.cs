/*
 * Supplies the main page's current size and fixed rectangles for placing views, with separate sets
 * for landscape and portrait. Every rectangle value lies between 0 and 1, so each reads as a
 * fraction of the parent rather than as device units. For example, Fullscreen spans the whole
 * parent and Hide has no size.
 */
using Xamarin.Forms;

namespace Gestures.Helpers
{
    public class ViewHelper
    {
        /// <summary>
        /// Throws if there is no main page yet; the value is in device-independent units.
        /// </summary>
        public static double Width => Application.Current.MainPage.Width;
        /// <summary>
        /// Like Width, this reads the main page on every access, so it follows later size changes
        /// of that page.
        /// </summary>
        public static double Height => Application.Current.MainPage.Height;
        /// <summary>
        /// These fields are public and not readonly, so an assignment anywhere changes the value
        /// for every later reader.
        /// </summary>
        public static Rectangle Hide = new Rectangle(0, 0, 0, 0);
        public static Rectangle Fullscreen = new Rectangle(0, 0, 1, 1);


        public class LandscapeLayout
        {
            public static Rectangle Menu = new Rectangle(0, 0, 1, 0.15);
            public static Rectangle Search = new Rectangle(0, 0, 0.03, 0.15);
            public static Rectangle ItemList = new Rectangle(0, 0.33, 0.5, 0.55);
            public static Rectangle Video = new Rectangle(1, 0.3, 0.5, 0.5);
            public static Rectangle ImageBelowVideo = new Rectangle(1, 1, 0.5, 0.35);
            /// <summary>
            /// LoadingGif repeats Video's rectangle, so the loading image covers exactly the video
            /// area.
            /// </summary>
            public static Rectangle LoadingGif = new Rectangle(1, 0.3, 0.5, 0.5);
            public static Rectangle PlayerController = new Rectangle(1, 0.6, 0.5, 0.125);
            /// <summary>
            /// Both notification rectangles set only a position; their width and height are zero,
            /// as in Hide.
            /// </summary>
            public static Rectangle Notification = new Rectangle(0.6, 0.2, 0, 0);
            public static Rectangle NotificationFullScreen = new Rectangle(0.01, 0.01, 0, 0);
            public static Rectangle NameDate = new Rectangle(0, 0, 0.9, 0.15);
        }

        /// <summary>
        /// Portrait defines no Video, LoadingGif, ImageBelowVideo or Notification rectangles.
        /// </summary>
        public class PortraitLayout
        {
            public static Rectangle Menu = new Rectangle(0, 0, 1, 0.1);
            public static Rectangle Search = new Rectangle(0, 0, 0.05, 0.1);
            public static Rectangle ItemList = new Rectangle(0, 1, 1, 0.9);
            public static Rectangle PlayerController = new Rectangle(1, 1, 1, 0.25);
            public static Rectangle NotificationFullScreen = new Rectangle(0.5, 0.01, 0, 0);
            public static Rectangle NameDate = new Rectangle(0, 0, 0.9, 0.15);
        }
    }
}
