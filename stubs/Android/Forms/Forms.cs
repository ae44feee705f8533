// Stand-in for Xamarin.Forms.Forms (the Forms Android platform's Init): installs a headless
// platform: platform services on the main loop, the screen, the idiom, system resources, alerts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Init installs headless services and ignores its bundle, while Forms' own Android Init sets
    /// up the platform that renders native views.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new HeadlessServices(activity.GetType().Assembly);
            Headless.Screen.Turn(Headless.CanTurn && Headless.HeldPortrait);
            Device.Info = Headless.Screen;
            var idiom = Xamarin.Essentials.DeviceInfo.Idiom;
            Device.SetIdiom(idiom.Equals(Xamarin.Essentials.DeviceIdiom.TV) ? TargetIdiom.TV : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            if (!IsInitialized)
                MessagingCenter.Subscribe<Page, AlertArguments>(Headless.Screen, Page.AlertSignalName, (page, alert) => Headless.ShowAlert(alert));
            IsInitialized = true;
        }
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class HeadlessServices : IPlatformServices
    {
        readonly Assembly activityAssembly;

        public HeadlessServices(Assembly activityAssembly) => this.activityAssembly = activityAssembly;

        public bool IsInvokeRequired => !Headless.Loop.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Headless.Loop.Post(action);

        public Ticker CreateTicker() => Headless.Ticker;

        public Assembly[] GetAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Append(activityAssembly).Distinct().ToArray();

        /// <summary>
        /// Hashing throws here, while Forms on Android returns a hash of the input.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        /// <summary>Every call asks for NamedSize.Default.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        /// <summary>
        /// StartTimer throws here, while Forms on Android calls the callback each interval until it
        /// returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        /// <summary>Text measured plainly: 0.6 × font size a character, 1.2 × font size a line.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated from text length and fixed numbers, not measured by native
            // Android controls as in Forms.
            switch (view)
            {
                case Label label:
                    return Text(Headless.TextOf(label), label.FontSize, label.LineBreakMode, widthConstraint);
                case Button button:
                    var b = Text(button.Text, button.FontSize, LineBreakMode.NoWrap, widthConstraint);
                    return new SizeRequest(new Size(b.Request.Width + 32, 48));
                case Entry entry:
                    return new SizeRequest(new Size(Math.Max(200, Text(entry.Text, entry.FontSize, LineBreakMode.NoWrap, widthConstraint).Request.Width), 48));
                case Slider _:
                    return new SizeRequest(new Size(200, 40));
                default:
                    return new SizeRequest(new Size(40, 40));
            }
        }

        static SizeRequest Text(string text, double fontSize, LineBreakMode mode, double widthConstraint)
        {
            if (string.IsNullOrEmpty(text))
                return new SizeRequest(Size.Zero);
            double size = fontSize > 0 ? fontSize : 14, charWidth = size * 0.6;
            bool wrap = mode == LineBreakMode.WordWrap || mode == LineBreakMode.CharacterWrap;
            int perLine = wrap && widthConstraint < 1e6 ? Math.Max(1, (int)(widthConstraint / charWidth)) : 1 << 20;
            var lines = text.TrimEnd('\n').Split('\n');
            int count = lines.Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
            int chars = lines.Max(l => Math.Min(l.Length, perLine));
            return new SizeRequest(new Size(chars * charWidth, count * size * 1.2));
        }
    }
}
