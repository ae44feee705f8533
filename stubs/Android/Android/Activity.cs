// Stand-in for Android's Context and Activity (Mono.Android): the system services by name and the
// activity life cycle. The device stand-in plays the system's part through the Perform* calls.
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public class Context
    {
        public const string PowerService = "power";
        public const string AudioService = "audio";

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case PowerService: return PowerManager;
                case AudioService: return AudioManager;
                default: return null;
            }
        }

        internal PowerManager PowerManager { get; } = new PowerManager();

        internal Android.Media.AudioManager AudioManager { get; } = new Android.Media.AudioManager();
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public Window Window { get; } = new Window();

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        /// <summary>Set when Back reached the activity itself: Android would close it.</summary>
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnRestart() { }

        protected virtual void OnStart() { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() { }

        public virtual void OnBackPressed()
        {
            IsFinishing = true;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            return false;
        }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformRestart() => OnRestart();

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();
    }
}
