// Stand-in for the device's display and touch screen: what the page and popups show, as text, and
// finding what a finger would touch. Runs on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LibVLCSharp.Forms.Shared;
using LibVLCSharp.Shared;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Gestures.Device
{
    /// <summary>
    /// Turns the shown page, popups, alerts and crashes into the printed text screen, and finds
    /// what a tap lands on. Items walks the tree in drawing order. It multiplies opacity down the
    /// tree, keeps elements whose centre lies inside the screen narrowed by each enclosing
    /// ScrollView, and carries input transparency down. Bounds places an element by folding in its
    /// ancestors' positions, anchor-relative scale, translation and scroll offsets. Lines groups
    /// text whose tops are within 8 px. Find searches popups topmost first, then the page. Render
    /// empties the alert and crash lists after printing them, so each appears once.
    /// </summary>
    static class Screen
    {
        /// <summary>A visible element with where it is and what it shows.</summary>
        public sealed class Item
        {
            public VisualElement View;
            public Rectangle Bounds;
            public double Top;
            public List<string> Lines = new List<string>();
            public bool Touchable;
        }

        public static string Render(Android.App.Activity activity)
        {
            var audio = (Android.Media.AudioManager)activity.GetSystemService(Android.Content.Context.AudioService);
            var power = (Android.OS.PowerManager)activity.GetSystemService(Android.Content.Context.PowerService);
            var music = Android.Media.Stream.Music;
            var page = Headless.Page;
            var video = page?.Descendants().OfType<VideoView>().FirstOrDefault();
            var screen = Headless.Screen.Bounds;
            bool full = video != null && Items(page).Any(i => i.View == video) && Covers(Bounds(video), screen);
            var text = new StringBuilder("--- screen ---\n");
            text.Append($"orientation: {(Headless.Screen.Portrait ? "portrait" : "landscape")}  fullscreen-video: {(full ? "yes" : "no")}  volume: {audio.GetStreamVolume(music)}/{audio.GetStreamMaxVolume(music)}  brightness: {activity.Window.Attributes.ScreenBrightness:0.##}  wake-locks: {power.Held}\n");
            Lines(page, text);
            text.Append("video: " + Video(video?.MediaPlayer) + "\n");
            foreach (var popup in PopupNavigation.PopupStack)
            {
                text.Append("popup:\n");
                Lines(popup, text);
            }
            foreach (var alert in Headless.Alerts)
                text.Append($"alert: {OneLine(alert.Title)} | {OneLine(alert.Message)} | answered {alert.Accept ?? alert.Cancel}\n");
            Headless.Alerts.Clear();
            lock (Headless.Loop.Crashes)
            {
                foreach (var e in Headless.Loop.Crashes)
                    text.Append($"crash: {e.GetType().Name}: {OneLine(e.Message)}\n");
                Headless.Loop.Crashes.Clear();
            }
            if (activity.IsFinishing)
                text.Append("app: closed\n");
            return text.Append("--- end ---\n").ToString();
        }

        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace('\n', ' ').Trim();

        static string Video(MediaPlayer player)
        {
            if (player == null)
                return "none stopped";
            string state;
            switch (player.State)
            {
                case VLCState.Opening: state = "opening"; break;
                case VLCState.Buffering: state = "buffering"; break;
                case VLCState.Playing: state = "playing"; break;
                case VLCState.Paused: state = "paused"; break;
                case VLCState.Ended: state = "ended"; break;
                case VLCState.Error: state = "error"; break;
                default: state = "stopped"; break;
            }
            using (var media = player.Media)
                return (media?.Mrl ?? "none") + " " + state + (state == "playing" || state == "paused" ? $" {player.Position:0.00}" : "");
        }

        static bool Covers(Rectangle r, Rectangle screen) =>
            r.X <= screen.X + 1 && r.Y <= screen.Y + 1 && r.Right >= screen.Right - 1 && r.Bottom >= screen.Bottom - 1;

        /// <summary>Groups the printed lines by their top (half a line apart at most), left to right.</summary>
        static void Lines(Page page, StringBuilder text)
        {
            var parts = new List<(double Top, double Left, string Text)>();
            foreach (var item in Items(page))
                for (int i = 0; i < item.Lines.Count; i++)
                    parts.Add((item.Top + i * item.Bounds.Height / item.Lines.Count, item.Bounds.X, item.Lines[i]));
            parts.Sort((a, b) => a.Top != b.Top ? a.Top.CompareTo(b.Top) : a.Left.CompareTo(b.Left));
            for (int start = 0; start < parts.Count;)
            {
                int end = start;
                while (end < parts.Count && parts[end].Top - parts[start].Top <= 8)
                    end++;
                var line = parts.Skip(start).Take(end - start).OrderBy(p => p.Left).Select(p => p.Text);
                text.Append(string.Join("  ", line) + "\n");
                start = end;
            }
        }

        /// <summary>The visible elements of a page in tree (drawing) order.</summary>
        public static List<Item> Items(Page page)
        {
            var items = new List<Item>();
            if (page != null)
                Walk(page, 1, Headless.Screen.Bounds, false, null, false, items);
            return items;
        }

        // A row/tab grid (first child a BoxView, highlighted when coloured) prints as one line at its top.
        static void Walk(VisualElement view, double opacity, Rectangle clip, bool highlighted, double? rowTop, bool transparent, List<Item> items)
        {
            opacity *= view.Opacity;
            if (!view.IsVisible || opacity <= 0 || view.Width <= 0 || view.Height <= 0)
                return;
            var bounds = Bounds(view);
            if (view is Grid grid && grid.Children.FirstOrDefault() is BoxView box)
            {
                rowTop = bounds.Y;
                highlighted = box.IsVisible && (box.BackgroundColor.A > 0 || box.Color.A > 0);
            }
            bool touchable = !transparent && !view.InputTransparent;
            var center = bounds.Center;
            if (clip.Contains(center))
            {
                var item = new Item { View = view, Bounds = bounds, Top = rowTop ?? bounds.Y, Touchable = touchable };
                switch (view)
                {
                    case Label label:
                        var lines = (Headless.TextOf(label) ?? "").Replace("\r", "").TrimEnd('\n').Split('\n');
                        item.Lines.AddRange(lines.Where(l => l.Trim().Length > 0).Select(l => highlighted ? "*" + l.Trim() + "*" : l.Trim()));
                        break;
                    case Button button:
                        item.Lines.Add("[" + button.Text + "]");
                        break;
                    case ImageButton imageButton:
                        item.Lines.Add("[" + (imageButton.Source as FileImageSource)?.File + "]");
                        break;
                    case Slider slider:
                        item.Lines.Add($"<slider: {slider.Value:0.##}>");
                        break;
                    case Entry entry:
                        var shown = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                        item.Lines.Add("<entry: " + shown + (entry.IsFocused ? " focused" : "") + ">");
                        break;
                    case Image image when rowTop != null:
                        var source = (image.Source as FileImageSource)?.File;
                        if (!string.IsNullOrEmpty(source))
                            item.Lines.Add("(" + source + ")");
                        break;
                }
                items.Add(item);
            }
            if (view is ScrollView)
                clip = clip.Intersect(bounds);
            transparent |= view.InputTransparent && (!(view is Layout layout) || layout.CascadeInputTransparent);
            foreach (var child in ((Element)view).LogicalChildren.OfType<VisualElement>())
                Walk(child, opacity, clip, highlighted, rowTop, transparent, items);
        }

        /// <summary>Where the element is on the screen: its ancestors' positions, scale, translation and scrolling.</summary>
        public static Rectangle Bounds(VisualElement view)
        {
            // Rotation is not applied here, though Android's Forms renderers draw elements
            // rotated, so a rotated element keeps the bounds of its unrotated box.
            var r = new Rectangle(0, 0, view.Width, view.Height);
            for (var e = view; e != null && !(e is Page); e = e.Parent as VisualElement)
            {
                double sx = e.Scale * e.ScaleX, sy = e.Scale * e.ScaleY;
                double ax = e.AnchorX * e.Width, ay = e.AnchorY * e.Height;
                r = new Rectangle(ax + (r.X - ax) * sx + e.X + e.TranslationX, ay + (r.Y - ay) * sy + e.Y + e.TranslationY, r.Width * sx, r.Height * sy);
                if (e.Parent is ScrollView scroll)
                    r = r.Offset(-scroll.ScrollX, -scroll.ScrollY);
            }
            return r;
        }

        /// <summary>The touchable element showing the text (a tapped span's label too), topmost first: popups, then the page.</summary>
        public static (VisualElement View, Span Span) Find(string text)
        {
            var pages = PopupNavigation.PopupStack.Reverse().Cast<Page>().Append(Headless.Page);
            foreach (var page in pages)
            {
                var items = Items(page).Where(i => i.Touchable).Reverse().ToList();
                foreach (var item in items)
                {
                    if (item.View is Label label && label.FormattedText != null)
                    {
                        var span = label.FormattedText.Spans.FirstOrDefault(s => s.Text?.Trim() == text && s.GestureRecognizers.Any());
                        if (span != null)
                            return (label, span);
                    }
                }
                var found = items.FirstOrDefault(i => i.Lines.Any(l => l.Trim('*', '[', ']') == text))
                    ?? items.FirstOrDefault(i => i.Lines.Any(l => l.Contains(text)));
                if (found != null)
                    return (found.View, null);
            }
            return (null, null);
        }
    }
}
