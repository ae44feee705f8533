/*
 * Starts the Xamarin.Forms app by initializing the LibVLCSharp core, building one MainView stored
 * in a static property as the main page, and stopping that view on sleep.
 */
using Gestures.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gestures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static MainView View { get; set; }
        public App()
        {
            InitializeComponent();
            // Core initialization runs before MainView is constructed on the next line.
            LibVLCSharp.Shared.Core.Initialize();
            View = new MainView();
            View.firstOpenFlag = true;
            MainPage = View;
        }
        protected override void OnSleep()
        {
            View.Stop();
            base.OnSleep();
        }
    }
}
