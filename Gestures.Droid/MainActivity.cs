/*
 * Hosts the Xamarin.Forms IPTV app on Android: it initialises Forms and the popup, image and
 * LibVLC renderers, keeps the display awake, switches to immersive fullscreen and loads App. On a
 * TV idiom it takes over key dispatch and turns remote, keyboard and gamepad keys into KeyList
 * values raised through BaseKeyPress.keyPressed, with Back keys routed through the same
 * OnBackPressed used by the system. Lifecycle overrides drive playback through the shared
 * App.View: OnStop may force-stop and releases the wake lock, OnRestart acquires it again, and
 * OnResume either continues or replays the stream. The acquire in OnCreate and OnRestart must stay
 * paired with the release in OnStop.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using FFImageLoading.Forms.Platform;
using Rg.Plugins.Popup;
using Xamarin.Forms.Platform.Android;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using LibVLCSharp.Forms.Shared;
using LibVLCSharp.Shared;
using Gestures.Enums;
using Gestures.KeyPress;

namespace Gestures.Droid
{
    /// <summary>
    /// Listing these configuration changes makes Android deliver them to the running activity
    /// instead of recreating it, so rotating or attaching a keyboard does not rerun OnCreate. The
    /// LEANBACK_LAUNCHER filter is what shows the activity in the Android TV launcher.
    /// </summary>
    [Activity(Label = "Net ipTV", Icon = "@drawable/app_icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Navigation | ConfigChanges.KeyboardHidden)]
    [IntentFilter(new[] { Android.Content.Intent.ActionMain }, AutoVerify = true, Categories = new[] { "android.intent.category.LEANBACK_LAUNCHER" })]
    public class MainActivity : FormsAppCompatActivity
    {
        // Holds DeviceInfo.Idiom as text, set in OnCreate and compared with "TV" by IsRunTV.
        String Idiom;
        // Set by a centre-button long press and cleared by the next Up event of the Enter key
        // group.
        private bool longPress;
        private List<int> connected_devices = new List<int>();
        private int current_device_id = -1;
        // Created and first acquired in OnCreate, released in OnStop and acquired again in
        // OnRestart.
        private PowerManager.WakeLock wakeLock;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These layout resources are assigned before base.OnCreate, which builds the tab bar
            // and toolbar from them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            Popup.Init(this, savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);
            LibVLCSharpFormsRenderer.Init();

            // KeepScreenOn plus a wake lock keeps the display from sleeping during playback. The
            // lock is released when the activity stops and acquired again when it restarts.
            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
            var powerManager = (PowerManager)GetSystemService(PowerService);

            // A ScreenDim lock taken with no timeout stays held until Release is called in OnStop.
            wakeLock = powerManager.NewWakeLock(
                WakeLockFlags.ScreenDim, "videoLock");
            wakeLock.Acquire();

            //set fullscreen
            int uiOptions = (int)Window.DecorView.SystemUiVisibility;

            // Each flag is ORed into the current visibility bits, so existing bits are kept;
            // ImmersiveSticky lets a swipe show the bars briefly before they hide again.
            uiOptions |= (int)SystemUiFlags.HideNavigation;
            uiOptions |= (int)SystemUiFlags.LayoutFullscreen;
            uiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
            uiOptions |= (int)SystemUiFlags.Fullscreen;
            uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
            uiOptions |= (int)SystemUiFlags.LowProfile;
            uiOptions |= (int)SystemUiFlags.Immersive;
            uiOptions |= (int)SystemUiFlags.LightStatusBar;
            uiOptions |= (int)SystemUiFlags.LightNavigationBar;

            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            // Until this assignment Idiom is null, so any key event arriving earlier takes the
            // non-TV path.
            Idiom = DeviceInfo.Idiom.ToString();
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
            // Forms.Init has to run before LoadApplication creates the App and its pages.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        // Checks run in a fixed order: fullscreen video is left and stopped first, then the top
        // popup is closed, and only when neither applies does the default back handling run. On TV
        // the Back, ButtonB and Button2 keys also arrive here through _ManageKeyPress.
        public override void OnBackPressed()
        {
            if (App.View.IsFullscreenOn)
            {
                App.View.VideoView_Fullscreen_Tapped_2(null, null);
                App.View.Stop();
            }
            else if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Any())
            {
                // The returned task is not awaited, so HideSearchBar runs while the popup's close
                // animation may still be going.
                Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, true);
                App.View.HideSearchBar();
              
            }
            else
            {
                base.OnBackPressed();
            }           
        }       
        // On TV every key event but the volume keys counts as handled and never reaches the base
        // dispatcher. That covers both Down and Up events and keys with no mapping. The volume keys
        // go on to the system, which sets the volume.
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (IsRunTV() && e.KeyCode != Keycode.VolumeUp && e.KeyCode != Keycode.VolumeDown && e.KeyCode != Keycode.VolumeMute) {
                _ManageKeyPress(e.KeyCode, e);
            }
            else {
                return base.DispatchKeyEvent(e);
            }
            return true;
        }

        // Idiom is null until OnCreate sets it, and Equals would throw on null. The catch
        // treats that case as not-a-TV, so key events go through the normal path.
        private bool IsRunTV()
        {
            try
            {
                if (Idiom.Equals("TV"))
                {
                    return true;
                }
            }catch(Exception ex)
            {

            }
            return false;
        }
       
        // The first if/else-if chain handles the long press, the Enter group and the Back group;
        // every later check is independent and fires only on Down. Held keys produce repeated Down
        // events, so arrows and channel keys fire again for each repeat. For example, holding
        // centre gives Down events, one flagged IsLongPress that sends DpadLongPress, then an Up
        // that only clears longPress.
        private void _ManageKeyPress(Keycode keyCode, KeyEvent e)
        {
            
            // A long press of the centre button opens the channel list and sets longPress. The Up
            // event that follows then skips Enter, so one long press does not also
            // confirm.
            if (e.KeyCode == Keycode.DpadCenter && e.IsLongPress)  
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.DpadLongPress, e.DisplayLabel);
                longPress = true;                   
            }
            else if (keyCode == Keycode.Enter || keyCode == Keycode.DpadCenter
             || keyCode == Keycode.NumpadEnter || keyCode == Keycode.ButtonSelect
             || keyCode == Keycode.Button9 || keyCode == Keycode.Button10) {
                if (e.Action == KeyEventActions.Up)
                {
                    if(!longPress)
                        BaseKeyPress.keyPressed.Invoke(KeyList.Enter, e.DisplayLabel);
                    longPress = false;
                }
            }
            else if (keyCode == Keycode.Back || keyCode == Keycode.ButtonB || keyCode == Keycode.Button2)
            {
                    
                // Acting only on Down means one physical press triggers one back step; the
                // matching Up is swallowed by DispatchKeyEvent returning true.
                if (e.Action == KeyEventActions.Down)
                {
                    OnBackPressed();
                }
            }
            if (keyCode == Keycode.DpadDown && e.Action == KeyEventActions.Down)
            {
                //DPAD_DOWN
                BaseKeyPress.keyPressed.Invoke(KeyList.DownArrow, e.DisplayLabel);                
            }
            // Right arrow sends KeyList.LeftArrow and left arrow sends KeyList.RightArrow. Listeners
            // depend on this swapped mapping, so a direction cannot be changed on one side only.
            if (keyCode == Keycode.DpadRight && e.Action == KeyEventActions.Down)
            {
                //DPAD_RIGHT
                BaseKeyPress.keyPressed.Invoke(KeyList.LeftArrow, e.DisplayLabel);                
            }
            if (keyCode == Keycode.DpadLeft && e.Action == KeyEventActions.Down)
            {
                //DPAD_LEFT
                BaseKeyPress.keyPressed.Invoke(KeyList.RightArrow, e.DisplayLabel);
            }
            if (keyCode == Keycode.DpadUp && e.Action == KeyEventActions.Down)
            {
                //DPAD_UP
                BaseKeyPress.keyPressed.Invoke(KeyList.UpArrow, e.DisplayLabel);
            }            
            // Letter keys and the coloured programme keys share a KeyList value, so a keyboard A
            // and the red remote key behave the same.
            if ((keyCode == Keycode.A || keyCode == Keycode.ProgRed) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.A, e.DisplayLabel);
            }
            if ((keyCode == Keycode.B || keyCode == Keycode.ProgGreen) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.B, e.DisplayLabel);
            }            
            if ((keyCode == Keycode.C || keyCode == Keycode.ProgYellow) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.C, e.DisplayLabel);
            }
            if ((keyCode == Keycode.D || keyCode == Keycode.ProgBlue) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.D, e.DisplayLabel);
            }            
            if ((keyCode == Keycode.I || keyCode == Keycode.Info) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.I, e.DisplayLabel);
            }            
            if ((keyCode == Keycode.V || keyCode == Keycode.Guide) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.V, e.DisplayLabel);
            }
            // ButtonA, P and Button3 map to play/pause here rather than to Enter.
            if ((keyCode == Keycode.MediaPlayPause || keyCode == Keycode.ButtonA || keyCode == Keycode.P || keyCode == Keycode.Button3) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.MediaPlayPause, e.DisplayLabel);
            }
            // ChannelUp, H, R1 and Button8 all map to ChannelUp; the ChannelDown group mirrors
            // this with N, L1 and Button7.
            if ((keyCode == Keycode.ChannelUp || keyCode == Keycode.H || keyCode == Keycode.ButtonR1 || keyCode == Keycode.Button8) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.ChannelUp, e.DisplayLabel);
            }
            if ((keyCode == Keycode.ChannelDown || keyCode == Keycode.N || keyCode == Keycode.ButtonL1 || keyCode == Keycode.Button7) && e.Action == KeyEventActions.Down)
            {
                BaseKeyPress.keyPressed.Invoke(KeyList.ChannelDown, e.DisplayLabel);
            }

            // The 0 key sends Zero and every other digit sends Numbers, with the label carrying
            // which digit it was.
            if(e.DisplayLabel == '0' && e.Action == KeyEventActions.Down)
            {
                //Numbers
                BaseKeyPress.keyPressed.Invoke(KeyList.Zero, e.DisplayLabel);
            }
            else if (Char.IsDigit(e.DisplayLabel) && e.Action == KeyEventActions.Down)
            {
                //Numbers
                BaseKeyPress.keyPressed.Invoke(KeyList.Numbers, e.DisplayLabel);
            }            
        }

        // The event is logged first, then getPlayMedia decides between Continue and
        // PlayStreamAgain before the base resume runs.
        protected override void OnResume()
        {
            App.View.logWrite("OnResume");
            if (App.View.getPlayMedia())
                App.View.Continue();
            else
                App.View.PlayStreamAgain();
            base.OnResume();
        }

        // StopVideo runs before the wake lock is released, so playback ends while the lock is
        // still held.
        protected override void OnStop()
        {
            App.View.logWrite("OnStop");
            StopVideo();
            wakeLock.Release();
            base.OnStop();
        }

        // OnRestart runs only after a stop, before OnStart and OnResume, so this acquire matches
        // the release in OnStop; the first start is covered by the acquire in OnCreate.
        protected override void OnRestart()
        {
            wakeLock.Acquire();
            base.OnRestart();
        }

        // ForceStop runs only when getPlayMedia is false, which mirrors OnResume, where that same
        // false result leads to PlayStreamAgain instead of Continue.
        public void StopVideo()
        {
            if(!App.View.getPlayMedia())
                App.View.ForceStop();
        }
    }   
}
