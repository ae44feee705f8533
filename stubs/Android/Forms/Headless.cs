// Stand-in for what the Forms Android platform's renderers do, seen from outside: the screen, the
// page and the popups laid out on it, every element platform-enabled, focus and scroll requests
// answered, alerts shown and answered. The device stand-in drives and reads it.
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;
using ScreenOrientation = Android.Content.PM.ScreenOrientation;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Lays out the shown page and each popup over a fixed 1920 x 1080 or 1080 x 1920 screen and
    /// marks every element platform-enabled, so Forms treats them as rendered with no native view
    /// behind them. On each idle pass of the main loop it drops popups no longer on the stack. When
    /// the screen can turn, it follows the held orientation, or the activity's RequestedOrientation
    /// when that is set, and lays the page and popups out again.
    /// </summary>
    public static class Headless
    {
        static readonly List<Page> popups = new List<Page>();

        static Headless()
        {
            Loop.Idle = OnIdle;
            PopupNavigation.Showing = ShowPopup;
        }

        public static MainLoop Loop { get; } = new MainLoop();

        public static ManualTicker Ticker { get; } = new ManualTicker();

        public static ScreenInfo Screen { get; } = new ScreenInfo();

        public static FormsAppCompatActivity Activity { get; internal set; }

        /// <summary>The application's page once it is shown.</summary>
        public static Page Page { get; private set; }

        /// <summary>Alerts shown so far; the device clears it after printing them.</summary>
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        /// <summary>Whether the screen turns with the device and the activity's requests (a phone).</summary>
        public static bool CanTurn { get; set; }

        /// <summary>How the device is held; the screen follows unless the activity fixes it.</summary>
        public static bool HeldPortrait { get; set; }

        public static string TextOf(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        internal static void Show(Page page)
        {
            Page = page;
            Enable(page);
            page.SendAppearing();
            page.Layout(Screen.Bounds);
        }

        internal static void ShowAlert(AlertArguments alert)
        {
            Loop.Post(() =>
            {
                Alerts.Add(alert);
                // On Android an alert waits for the user's button; here it is answered at once:
                // Accept (true) when it has one, otherwise Cancel (false).
                alert.SetResult(alert.Accept != null);
            });
        }

        static void ShowPopup(PopupPage popup)
        {
            popups.Add(popup);
            Enable(popup);
            popup.Layout(Screen.Bounds);
        }

        static void OnIdle()
        {
            popups.RemoveAll(p => !PopupNavigation.PopupStack.Contains(p));

            bool portrait = HeldPortrait;
            if (CanTurn && Activity != null && Activity.RequestedOrientation != ScreenOrientation.Unspecified)
                portrait = Activity.RequestedOrientation == ScreenOrientation.Portrait;
            if (CanTurn && portrait != Screen.Portrait)
            {
                Screen.Turn(portrait);
                Page?.Layout(Screen.Bounds);
                foreach (var popup in popups)
                    popup.Layout(Screen.Bounds);
            }
        }

        static void Enable(Element root)
        {
            root.DescendantAdded -= OnDescendantAdded;
            root.DescendantAdded += OnDescendantAdded;
            Attach(root);
            foreach (var element in root.Descendants())
                Attach(element);
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e) => Attach(e.Element);

        static void Attach(Element element)
        {
            if (element is VisualElement view)
            {
                view.IsPlatformEnabled = true;
                view.FocusChangeRequested -= OnFocusChangeRequested;
                view.FocusChangeRequested += OnFocusChangeRequested;
            }
            if (element is ScrollView scrollView)
            {
                scrollView.ScrollToRequested -= OnScrollToRequested;
                scrollView.ScrollToRequested += OnScrollToRequested;
            }
        }

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var view = (VisualElement)sender;
            if (e.Focus)
            {
                var focused = Page?.Descendants().Concat(popups.SelectMany(p => p.Descendants()))
                    .OfType<VisualElement>().FirstOrDefault(v => v.IsFocused && v != view);
                focused?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            e.Result = true;
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
        }

        // Like the renderer: scrolled on the main loop after the request, clamped to the content.
        static void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var scrollView = (ScrollView)sender;
            Loop.Post(() =>
            {
                var to = e.Mode == ScrollToMode.Element
                    ? scrollView.GetScrollPositionForElement((VisualElement)e.Element, e.Position)
                    : new Point(e.ScrollX, e.ScrollY);
                var content = scrollView.ContentSize;
                double x = scrollView.Orientation == ScrollOrientation.Vertical ? 0 : Clamp(to.X, content.Width - scrollView.Width);
                double y = scrollView.Orientation == ScrollOrientation.Horizontal ? 0 : Clamp(to.Y, content.Height - scrollView.Height);
                scrollView.SetScrolledPosition(x, y);
                scrollView.SendScrollFinished();
            });
        }

        static double Clamp(double value, double max) => System.Math.Max(0, System.Math.Min(value, max));
    }

    /// <summary>The screen: 1920 x 1080 landscape or 1080 x 1920 portrait, scaling 1.</summary>
    public sealed class ScreenInfo : DeviceInfo
    {
        public bool Portrait { get; private set; }

        public Rectangle Bounds => new Rectangle(Point.Zero, ScaledScreenSize);

        public override Size PixelScreenSize => ScaledScreenSize;

        public override Size ScaledScreenSize => Portrait ? new Size(1080, 1920) : new Size(1920, 1080);

        public override double ScalingFactor => 1;

        internal void Turn(bool portrait)
        {
            Portrait = portrait;
            CurrentOrientation = portrait ? DeviceOrientation.Portrait : DeviceOrientation.Landscape;
        }
    }
}
