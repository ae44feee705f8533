// Stand-in for the device: an Android TV set (or, with --phone, a phone) that boots the app's
// launcher activity, feeds it what standard input says and prints the screen as text.
//
//   dotnet run --project stubs/Device -- [--phone] [--data DIR] [--mac AA:BB:CC:DD:EE:FF]
//   --data: the app's documents folder (default $TMPDIR/gestures-device); --mac: eth0's address
//   (default 02:00:00:00:00:01). The screen is 1920x1080 landscape (a phone starts in portrait).
//
// Input, one command a line (blank lines and lines starting with # are skipped):
//   KEY                 a remote key by its Android Keycode name (DpadUp DpadDown DpadLeft DpadRight
//                       DpadCenter Enter Back ProgRed ProgGreen ProgYellow ProgBlue Info Guide
//                       MediaPlayPause ChannelUp ChannelDown ...) or a digit 0..9: key down, then up
//   long KEY            long press: down with the LongPress flag, then up
//   type TEXT           sets the focused entry's text;   done: the focused entry's Completed
//   tap TEXT            taps the visible element showing TEXT (label, span, tab, row, button)
//   tap video           single tap on the video;   doubletap video: double tap
//   slide IMAGE VALUE   sets the value of the slider whose thumb image is IMAGE (e.g. volume.png 70)
//   rotate portrait|landscape   turns the phone (its screen follows unless the activity's
//                       RequestedOrientation fixes it; a TV's screen stays landscape)
//   home                the home key (pause, stop);   return: back to the app (restart, start, resume)
//   wait N              N seconds pass
//
// Output: once at start and after each command, when the app has settled and every running
// animation has advanced 1 s (each command takes 1 s of the device's time; wait N: N s), the screen:
//   --- screen ---
//   orientation: landscape|portrait  fullscreen-video: yes|no  volume: N/MAX  brightness: B  wake-locks: N
//   the page's visible elements (IsVisible up to the page, opacity > 0, centre on the screen and in
//   its ScrollViews' visible part), one line per top (8 px apart at most; the items of a tab/row
//   grid, a Grid whose first child is a BoxView, at the grid's top), left to right separated by
//   two spaces: label text (one line each line of it), [BUTTON TEXT], [image.png] for an image
//   button, <slider: VALUE>, <entry: TEXT> (password:
//   one * a character; " focused" before the ">" when focused), (file.png) for an image in a
//   tab/row grid, *TEXT* for the labels of a highlighted tab/row grid (its BoxView coloured)
//   video: MRL|none playing|paused|stopped|opening|buffering|ended|error [POSITION 0..1]
//   popup:                              each open popup, bottom first, then its lines as above
//   alert: TITLE | MESSAGE | answered BUTTON      each alert shown since the last screen (it is
//                                       answered with Accept, or Cancel when there is none)
//   crash: TYPE: MESSAGE                each exception that escaped the app's main thread
//   app: closed                         the activity finished (Back); the device then exits
//   --- end ---
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Views;
using Activity = Android.App.Activity;
using View = Xamarin.Forms.View;
using LibVLCSharp.Forms.Shared;
using LibVLCSharp.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Gestures.Device
{
    static class Program
    {
        static MainLoop Loop => Headless.Loop;

        static Activity activity;

        static bool stopped;

        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        static extern int unsetenv(string name);

        delegate void LogCallback(IntPtr avcl, int level, IntPtr format, IntPtr args);

        delegate void SetLogCallback(LogCallback callback);

        static readonly LogCallback dropLog = (avcl, level, format, args) => { };

        /// <summary>Sets (or with null removes) a variable for .NET and for native code (libvlc).</summary>
        static void SetEnv(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
            if (value == null)
                unsetenv(name);
            else
                setenv(name, value, 1);
        }

        /// <summary>
        /// Keeps libvlc quiet: no console log (VLC_VERBOSE), no display, sound to ALSA's null device;
        /// its decoders log through libavutil, which has no such switch: its log callback drops them.
        /// </summary>
        static void Quiet()
        {
            SetEnv("VLC_VERBOSE", "-1");
            SetEnv("DISPLAY", null);
            SetEnv("WAYLAND_DISPLAY", null);
            var alsa = Path.Combine(Path.GetTempPath(), "gestures-device-asound.conf");
            File.WriteAllText(alsa, "pcm.!default { type null }\n");
            SetEnv("ALSA_CONFIG_PATH", alsa);
            if (NativeLibrary.TryLoad("libavutil.so.57", out var avutil))
                Marshal.GetDelegateForFunctionPointer<SetLogCallback>(NativeLibrary.GetExport(avutil, "av_log_set_callback"))(dropLog);
        }

        static int Main(string[] args)
        {
            bool phone = false;
            string data = Path.Combine(Path.GetTempPath(), "gestures-device"), mac = "02:00:00:00:00:01";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--phone") phone = true;
                else if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--mac") mac = args[++i];
            }
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            SetEnv("XDG_DOCUMENTS_DIR", data);
            Quiet();

            Xamarin.Essentials.DeviceInfo.Platform = Xamarin.Essentials.DevicePlatform.Android;
            Xamarin.Essentials.DeviceInfo.Idiom = phone ? Xamarin.Essentials.DeviceIdiom.Phone : Xamarin.Essentials.DeviceIdiom.TV;
            Headless.CanTurn = Headless.HeldPortrait = phone;
            Java.Net.NetworkInterface.Install("eth0", mac.Split(':').Select(h => Convert.ToByte(h, 16)).ToArray());

            var launcher = Assembly.Load("Gestures.Droid").GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Categories?.Contains("android.intent.category.LEANBACK_LAUNCHER") == true));
            Step(() => Loop.Invoke(() =>
            {
                activity = (Activity)Activator.CreateInstance(launcher);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            }), 1000);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var words = line.Split(' ', 2);
                if (words[0] == "wait")
                    Step(() => Wait(double.Parse(words[1])), 0);
                else
                    Step(() => Command(words[0], words.Length > 1 ? words[1].Trim() : ""), 1000);
                if (activity.IsFinishing)
                    break;
            }
            if (!stopped)
                Loop.Invoke(() =>
                {
                    activity.PerformPause();
                    activity.PerformStop();
                });
            Settle();
            return 0;
        }

        static void Command(string verb, string rest)
        {
            switch (verb)
            {
                case "long":
                    Key(rest, KeyEventFlags.LongPress);
                    break;
                case "type":
                    Loop.Invoke(() =>
                    {
                        if (Focused() is Entry entry)
                            entry.Text = entry.MaxLength < rest.Length ? rest.Substring(0, entry.MaxLength) : rest;
                    });
                    break;
                case "done":
                    Loop.Invoke(() => (Focused() as Entry)?.SendCompleted());
                    break;
                case "tap":
                case "doubletap":
                    Loop.Invoke(() => Tap(rest, verb == "tap" ? 1 : 2));
                    break;
                case "slide":
                    var parts = rest.Split(' ');
                    Loop.Invoke(() =>
                    {
                        var slider = Headless.Page.Descendants().OfType<Slider>()
                            .FirstOrDefault(s => (s.ThumbImageSource as FileImageSource)?.File == parts[0]);
                        if (slider != null)
                            slider.Value = double.Parse(parts[1]);
                    });
                    break;
                case "rotate":
                    Loop.Invoke(() => Headless.HeldPortrait = rest == "portrait");
                    break;
                case "home":
                    Loop.Invoke(() =>
                    {
                        activity.PerformPause();
                        activity.PerformStop();
                    });
                    stopped = true;
                    break;
                case "return":
                    Loop.Invoke(() =>
                    {
                        activity.PerformRestart();
                        activity.PerformStart();
                        activity.PerformResume();
                    });
                    stopped = false;
                    break;
                default:
                    Key(verb, KeyEventFlags.None);
                    break;
            }
        }

        static void Key(string name, KeyEventFlags flags)
        {
            Keycode code;
            if (name.Length == 1 && char.IsDigit(name[0]))
                code = Keycode.Num0 + (name[0] - '0');
            else if (!Enum.TryParse(name, out code))
            {
                Console.Error.WriteLine("unknown command or key: " + name);
                return;
            }
            Loop.Invoke(() =>
            {
                // Android's own handling of an unhandled volume key: the music stream a step up or down.
                if (!activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code, flags)) && (code == Keycode.VolumeUp || code == Keycode.VolumeDown))
                {
                    var audio = (Android.Media.AudioManager)activity.GetSystemService(Android.Content.Context.AudioService);
                    audio.SetStreamVolume(Android.Media.Stream.Music, audio.GetStreamVolume(Android.Media.Stream.Music) + (code == Keycode.VolumeUp ? 1 : -1), 0);
                }
            });
            WaitDrained();
            Loop.Invoke(() =>
            {
                // Android's own handling of an unhandled Back: the activity's OnBackPressed.
                if (!activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code)) && code == Keycode.Back)
                    activity.OnBackPressed();
            });
        }

        static VisualElement Focused() =>
            Headless.Page.Descendants().Concat(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.SelectMany(p => p.Descendants()))
                .OfType<VisualElement>().FirstOrDefault(v => v.IsFocused);

        static void Tap(string text, int taps)
        {
            if (text == "video")
            {
                // The topmost touchable view over the video's centre with a recognizer for this many taps.
                var video = Headless.Page.Descendants().OfType<VideoView>().First();
                var center = Screen.Bounds(video).Center;
                var target = Screen.Items(Headless.Page).Where(i => i.Touchable && i.Bounds.Contains(center))
                    .Select(i => i.View).OfType<View>().LastOrDefault(v => Taps(v, taps).Any()) ?? video;
                foreach (var tap in Taps(target, taps).ToList())
                    tap.SendTapped(target);
                return;
            }
            var (view, span) = Screen.Find(text);
            if (span != null)
            {
                foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    tap.SendTapped((View)view);
                return;
            }
            for (Element e = view; e != null; e = e.Parent)
            {
                if (e is Button button) { button.SendClicked(); return; }
                if (e is ImageButton imageButton) { imageButton.SendClicked(); return; }
                if (e is Entry entry) { entry.Focus(); return; }
                if (e is View v && Taps(v, 1).Any())
                {
                    foreach (var tap in Taps(v, 1).ToList())
                        tap.SendTapped(v);
                    return;
                }
            }
            Console.Error.WriteLine("nothing to tap: " + text);
        }

        static System.Collections.Generic.IEnumerable<TapGestureRecognizer> Taps(View view, int taps) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == taps);

        static void Wait(double seconds)
        {
            for (int ms = 0; ms < seconds * 1000; ms += 100)
            {
                Thread.Sleep(100);
                Loop.Invoke(() => Headless.Ticker.Advance(100));
            }
        }

        /// <summary>Settles, lets animations run the given time (drawing in between), settles and prints the screen.</summary>
        static void Step(Action command, int animateMs)
        {
            command();
            Settle();
            for (int ms = 0; ms < animateMs; ms += 50)
            {
                Loop.Invoke(() => Headless.Ticker.Advance(50));
                WaitDrained();
            }
            Settle();
            string text = null;
            Loop.Invoke(() => text = Screen.Render(activity));
            Console.Write(text);
            Console.Out.Flush();
        }

        static void WaitDrained()
        {
            while (!Loop.IsDrained)
                Thread.Sleep(5);
        }

        /// <summary>
        /// Waits until the main loop and the thread pool have had nothing to do and no async
        /// operation was outstanding for 300 ms, and the video is not opening or buffering
        /// (at most 10 s of that); 30 s at most.
        /// </summary>
        static void Settle()
        {
            var clock = Stopwatch.StartNew();
            long quietSince = 0;
            while (clock.ElapsedMilliseconds < 30000)
            {
                ThreadPool.GetAvailableThreads(out int available, out _);
                ThreadPool.GetMaxThreads(out int max, out _);
                if (!Loop.IsIdle || ThreadPool.PendingWorkItemCount > 0 || available < max)
                    quietSince = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - quietSince >= 300 && (clock.ElapsedMilliseconds > 10000 || !VideoLoading()))
                    return;
                Thread.Sleep(10);
            }
        }

        static bool VideoLoading()
        {
            var state = VLCState.NothingSpecial;
            Loop.Invoke(() => state = Headless.Page?.Descendants().OfType<VideoView>().FirstOrDefault()?.MediaPlayer?.State ?? VLCState.NothingSpecial);
            return state == VLCState.Opening || state == VLCState.Buffering;
        }
    }
}
