// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: loads the application and
// tells it the activity's life cycle (start, sleep, resume) as the Forms Android platform does.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Pages appear only through Headless.Show, posted on the first resume, while Forms' own
    /// activity renders MainPage with native Android views.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started, paused, stopped, shown;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Headless.Activity = this;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
            else if (stopped)
            {
                stopped = false;
                application?.SendResume();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            paused = false;
            if (!shown && application?.MainPage != null)
            {
                shown = true;
                Headless.Loop.Post(() => Headless.Show(application.MainPage));
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (paused)
            {
                stopped = true;
                application?.SendSleep();
            }
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }
}
