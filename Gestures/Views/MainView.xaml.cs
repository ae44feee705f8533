/*
 * Code-behind for a video player page that streams channel links through LibVLC. The constructor
 * wires tap gestures, logs device info, loads data, binds remote-control keys and, on Android,
 * starts a background check that derives an app id from the device MAC address, stores it in a
 * file under the Documents folder and then triggers a reload. Playback goes through Stream, which
 * builds a fresh Media and MediaPlayer for a link, and then Play, which subscribes to buffering
 * and starts the player; Play relies on Stream having run first. Stop, ForceStop and Continue act
 * on the current player, and buffering events toggle the loading indicators.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using static System.Net.WebRequestMethods;
using System.Net;
using Newtonsoft.Json;
using Gestures.Models;
using Gestures.Helpers;
using Gestures.Enums;
using System.Net.Http;
using Gestures.KeyPress;
using Rg.Plugins.Popup.Services;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using LibVLCSharp.Shared;

namespace Gestures.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : ContentPage
    {
        #region Properties
        private int _timeoutCounter = 0;

        public bool IsFullscreenOn { get; set; }

        private int gridIndex;

        private int linkListIndex;

        private int restrictedLen;

        private int titleIndex;

        private bool isMovie;

        private bool isPortraitPlayed = false;

        private bool searchResultPlaying = false;

        public bool SearchBarIsHidden { get; set; } = false;

        public bool IsLongPress { get; set; } = false;

        private LoadState loadState;

        private string lastTabName = "";

        private string pinNetiptv = "";

        public bool firstOpenFlag = false;

        private string[] links;

        private IList<string> titles { get; set; }

        private IList<ChannelModel> channelModels { get; set; }

        private IList<ChannelModel> tabChannels { get; set; }

        private int functionsHelperIndex;

        private Dictionary<string, List<ChannelModel>> AllChannels;

        private Grid lastTopFocusedGrid;

        private Grid lastFocusedItemGrid;

        private DateTime licenceDate;

        private TapGestureRecognizer ChGesture;

        private TapGestureRecognizer CategoryGesture;

        private TapGestureRecognizer AllListTab;

        private List<string> lockTab = new List<string>();

        private MainKeyListener mainKeyListener;

        /// <summary>
        /// Created once on the first Stream call and reused for every later link.
        /// </summary>
        private LibVLC _libVLC;

        /// <summary>
        /// Replaced on every Stream call, together with the player built from it.
        /// </summary>
        private Media _media;

        private MediaPlayer _mediaPlayer;

        public bool isDebug { get; set; }

        private Timer _timeoutTimer = null;

        SearchView searchView = null;

        /// <summary>
        /// Starts empty in the constructor.
        /// </summary>
        private List<Grid> cachedChannels;

        /// <summary>
        /// Days until the expiry date from the last response ControlJsonData parsed; overwritten on
        /// each successful parse.
        /// </summary>
        private double diffDays;

        /// <summary>
        /// Static, so every instance shares the last link; PlayStreamAgain does nothing while it is
        /// null.
        /// </summary>
        public static string lastPlayUrl = null;

        private bool openLockOneTime;

        private bool isSelectPinImage;

        public const double opacitySlider = 0.5;

        /// <summary>
        /// Set in the constructor from DeviceInfo and shared by every instance.
        /// </summary>
        public static DevicePlatform DevicePlatform;

        public bool IsLandscape { get; set; } = false;

        public bool IsChannel { get; set; } = false;

        #endregion

        #region Methods
        public MainView()
        {
            // The whole setup runs in one try, so the first exception skips every later step and
            // goes to ExceptionHandler.
            try
            {
                // The client is obtained and given its token before ReloadData and the MAC check
                // make requests.
                HttpClientHelper.GetInstance();
                HttpClientHelper.Token("token");
                // topBar is built before InitializeComponent runs.
                topBar = new StackLayout
                {
                    Padding = 5,
                    IsTabStop = false,
                    HorizontalOptions = LayoutOptions.Start,
                    TabIndex = -1,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };
                InitializeComponent();
                cachedChannels = new List<Grid>();
                AllListTab = new TapGestureRecognizer();
                AllListTab.Tapped += AllListTab_Tapped;
                ChGesture = new TapGestureRecognizer();
                ChGesture.Tapped += Ch_Tapped;

                CategoryGesture = new TapGestureRecognizer();
                CategoryGesture.Tapped += Category_Tapped;
                if (isDebug)
                {
                    GeneralHelper.GetBrightness();
                    var volume = GeneralHelper.GetVolume();
                    logWrite("volume : " + volume.ToString());
                }

                DevicePlatform = DeviceInfo.Platform;
                logWrite("platform : " + DevicePlatform.ToString());

                Idiom = DeviceInfo.Idiom.ToString();
                logWrite("idiom  : " + Idiom);
                ReloadData();
                isRunAndroid();
                itemList.Scrolled += ItemList_Scrolled;
                BindKeyButtons();
                SetCurrentOnFncHelper();
                // ControlMacAddress is async void and not awaited, so the constructor returns as
                // soon as that method reaches its first delay.
                GoogleProcess();
                GeneralHelper.GetEventTracker().OpenApp(DevicePlatform.ToString());
                if (isRunAndroid())
                {
                    ControlMacAddress();
                }

            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
        }

        private async void ControlMacAddress()
        {
            try
            {
                // Both branches clear isMacAddress, so one pass normally ends the loop; the 1
                // second delay runs before the first MAC read.
                while (isMacAddress)
                {
                    logWrite("controlMacAddress");
                    await Task.Delay(1000);
                    string macData = GeneralHelper.GetMacAddress();
                    bool isOK = false;
                    // With a MAC, the server is asked whether this device is accepted. readMAC
                    // holds the stored id from before any write in this pass, so the comparisons
                    // below see the earlier value. An empty or "bs"-prefixed stored value is first
                    // replaced by the id derived from the device MAC.
                    if (!string.IsNullOrEmpty(macData))
                    {
                        HttpClientHelper.Token("token");
                        string jsonData = HttpClientHelper.Get("getMacData/" + GeneralHelper.GetMacAddress());
                        isOK = ControlJsonData(jsonData);
                        string readMAC = ReadAppMAC();
                        if (string.IsNullOrEmpty(readMAC))
                        {
                            string strAppId = GeneralHelper.GetAppIdSetMacAddress(macData);
                            WriteAppMAC(strAppId);
                        }
                        else if (readMAC.StartsWith("bs"))
                        {
                            string strAppId = GeneralHelper.GetAppIdSetMacAddress(macData);
                            WriteAppMAC(strAppId);
                        }
                        // When the device MAC differs from the stored value, the device MAC wins
                        // if the server accepts it. Otherwise the stored value is checked with the
                        // server and rewritten only if it is accepted. If neither is accepted the
                        // file keeps what was written above.
                        if (!macData.Equals(readMAC))
                        {
                            if (isOK)
                            {
                                string strAppId = GeneralHelper.GetAppIdSetMacAddress(macData);
                                WriteAppMAC(strAppId);
                            }
                            else
                            {
                                jsonData = HttpClientHelper.Get("getMacData/" + readMAC);
                                isOK = ControlJsonData(jsonData);
                                if (isOK)
                                {
                                    string strAppId = GeneralHelper.GetAppIdSetMacAddress(readMAC);
                                    WriteAppMAC(strAppId);
                                }
                            }
                        }
                        else
                        {
                            string strAppId = GeneralHelper.GetAppIdSetMacAddress(macData);
                            WriteAppMAC(strAppId);
                        }
                        isMacAddress = false;
                        // The reload handler is called directly with null sender and args once the
                        // id is written.
                        KeyListener_Reload_ZeroPressed(null, null);
                    }
                    else
                    {
                        // Without a MAC address the id is still derived from whatever
                        // GetMacAddress returned, written and followed by the same reload.
                        string strAppId = GeneralHelper.GetAppIdSetMacAddress(macData);
                        WriteAppMAC(strAppId);
                        isMacAddress = false;
                        KeyListener_Reload_ZeroPressed(null, null);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Returns true only for a non-empty response other than one fixed string, whose expireDate
        /// parses and lies more than 10 days ahead. For example, an expiry 15 days out gives
        /// diffDays ≈ 15 and true, while 5 days gives false. An unparseable date leaves
        /// DateTime.MinValue, a hugely negative difference and false. Any parse exception also
        /// yields false.
        /// </summary>
        private bool ControlJsonData(string jsonData)
        {
            try
            {
                if (!string.IsNullOrEmpty(jsonData) && !jsonData.Equals("http://torvodex.example/torvodex.m3u"))
                {
                    WebsiteData websiteData = JsonConvert.DeserializeObject<WebsiteData>(jsonData);
                    DateTime expireDate = DateTime.MinValue;
                    DateTime.TryParse(websiteData.expireDate, out expireDate);
                    TimeSpan diffResult = expireDate.Subtract(DateTime.Now);
                    diffDays = diffResult.TotalDays;
                    if (diffDays > 10)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
            return false;
        }

        public void WriteAppMAC(string macAppData)
        {
            try
            {
                WriteFile(Extensions.MAC_APP, macAppData);
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }

        }
        /// <summary>
        /// WriteFile stores the value with WriteLine, so a trailing newline comes back. Replacing
        /// newlines and trimming turns "abc\n" into "abc", so the value compares equal to a raw MAC
        /// string. A read failure returns "" after ExceptionHandler.
        /// </summary>
        public string ReadAppMAC()
        {
            try
            {
                return ReadFile(Extensions.MAC_APP).Replace('\n', ' ').Trim();
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
            return "";
        }

        public void WriteFile(string fileName, string writeData)
        {
            try
            {
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                logWrite("Write file path :" + documentsPath);
                string filePath = Path.Combine(documentsPath, fileName);
                logWrite("Write file filePath :" + filePath);
                logWrite("Write file writeData :" + writeData);
                // append false overwrites the file, so it only ever holds the latest value.
                using (StreamWriter outputFile = new StreamWriter(filePath, false))
                {
                    outputFile.WriteLine(writeData);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }

        }
        /// <summary>
        /// A missing file makes StreamReader throw; the catch passes it to ExceptionHandler and the
        /// method returns "".
        /// </summary>
        public string ReadFile(string fileName)
        {
            try
            {
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                logWrite("Read file path :" + documentsPath);
                string filePath = Path.Combine(documentsPath, fileName);
                logWrite("Read file filePath :" + filePath);
                string result = "";
                using (StreamReader streamReader = new StreamReader(filePath))
                {
                    result = streamReader.ReadToEnd();
                    logWrite("Read file streamReader :" + result);
                }
                return result;
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
            return "";
        }

        public void BindKeyButtons()
        {
            // Remote-key events and pin text changes are subscribed only when isNotRunTV() returns
            // false; pinNummer.Completed is subscribed in every case.
            if (!isNotRunTV())
            {
                mainKeyListener = new MainKeyListener();
                mainKeyListener.ListenKeys();
                mainKeyListener.LeftPressed += KeyListener_LeftPressed;
                mainKeyListener.RightPressed += KeyListener_RightPressed;
                mainKeyListener.UpPressed += KeyListener_UpPressed;
                mainKeyListener.DownPressed += KeyListener_DownPressed;
                mainKeyListener.EPressed += KeyListener_EPressed;
                mainKeyListener.MediaPlayPause += KeyListener_MediaPlayPause;
                mainKeyListener.APressed += KeyListener_RedMac_APressed;
                mainKeyListener.BPressed += KeyListener_GreenSubtitle_BPressed;
                mainKeyListener.CPressed += KeyListener_YellowLanguage_CPressed;
                mainKeyListener.DPressed += KeyListener_BlueAllList_DPressed;
                mainKeyListener.IPressed += KeyListener_GrayInfo_IPressed;
                mainKeyListener.VPressed += KeyListener_GrayVersion_VPressed;
                mainKeyListener.ZeroPressed += KeyListener_Reload_ZeroPressed;
                mainKeyListener.ChannelUpPressed += KeyListener_ChannelUpPressed;
                mainKeyListener.ChannelDownPressed += KeyListener_ChannelDownPressed;
                mainKeyListener.NumPressed += KeyListener_NumPressed;
                mainKeyListener.DpadLongPressed += MainKeyListener_DpadLongPressed;
                pinNummer.TextChanged += pinNummer_TextChanged;
            }
            pinNummer.Completed += pinNummer_Completed;
        }

        /// <summary>
        /// Mirrors BindKeyButtons and nulls the listener afterwards. On the branch where keys were
        /// bound it must follow a BindKeyButtons call, because it dereferences mainKeyListener.
        /// </summary>
        public void UnbindKeyButtons()
        {
            if (!isNotRunTV())
            {
                mainKeyListener.LeftPressed -= KeyListener_LeftPressed;
                mainKeyListener.RightPressed -= KeyListener_RightPressed;
                mainKeyListener.UpPressed -= KeyListener_UpPressed;
                mainKeyListener.DownPressed -= KeyListener_DownPressed;
                mainKeyListener.EPressed -= KeyListener_EPressed;
                mainKeyListener.MediaPlayPause -= KeyListener_MediaPlayPause;
                mainKeyListener.APressed -= KeyListener_RedMac_APressed;
                mainKeyListener.BPressed -= KeyListener_GreenSubtitle_BPressed;
                mainKeyListener.CPressed -= KeyListener_YellowLanguage_CPressed;
                mainKeyListener.DPressed -= KeyListener_BlueAllList_DPressed;
                mainKeyListener.IPressed -= KeyListener_GrayInfo_IPressed;
                mainKeyListener.VPressed -= KeyListener_GrayVersion_VPressed;
                mainKeyListener.ZeroPressed -= KeyListener_Reload_ZeroPressed;
                mainKeyListener.ChannelUpPressed -= KeyListener_ChannelUpPressed;
                mainKeyListener.ChannelDownPressed -= KeyListener_ChannelDownPressed;
                mainKeyListener.NumPressed -= KeyListener_NumPressed;
                mainKeyListener.DpadLongPressed -= MainKeyListener_DpadLongPressed;
                mainKeyListener = null;
                pinNummer.TextChanged -= pinNummer_TextChanged;
            }
            pinNummer.Completed -= pinNummer_Completed;
        }

        /// <summary>
        /// Every scroll event pre-increments restrictedLen and passes the new value, e.g. 3 becomes
        /// 4, to NewChannelButton. The only skip is when the current tab is in lockTab and
        /// openLockOneTime is true.
        /// </summary>
        void ItemList_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (lockTab == null || (!lockTab.Contains(lastTabName) || !openLockOneTime))
            {
                NewChannelButton(++restrictedLen);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // After the first open the UI is rebuilt. Otherwise, on return from the search page
            // with a selection and PlayFlag set, the same case-insensitive substring filter is
            // applied again and the chosen item is played. For example, with "news" over "BBC
            // News", "Sky", "news24", index 1 picks "news24".
            if (firstOpenFlag)
            {
                SetDataToUI();
            }
            else
            {
                if (searchView != null && searchView.SelectedItemIndex != -1)
                {
                    if (searchView.SelectedItemIndex < channelModels.Count)
                    {
                        if (searchView.PlayFlag)
                        {
                            ChannelModel model = channelModels.Where(x => x.Name.IndexOf(searchView.SearchText, StringComparison.OrdinalIgnoreCase) >= 0).ElementAt(searchView.SelectedItemIndex);
                            OnSearchEnterAction(model.Name, model.Link);
                        }
                    }
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Equal width and height count as portrait. The search bar is hidden after every size
            // change.
            if (width > height)
            {
                LandscapeMode();
            }
            else
            {
                PortraitMode();
            }
            HideSearchBar();
        }

        private void Stream(string link)
        {
            try
            {
                // The old player is stopped first. On Android, from the second call on, the old
                // player and media are also disposed before new ones replace them.
                if (_mediaPlayer != null)
                {
                    _mediaPlayer.Stop();
                }
                if (_libVLC == null)
                {
                    _libVLC = new LibVLC();
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    _mediaPlayer.Dispose();
                    _media.Dispose();
                }

                // FromLocation treats the trimmed link as a URL.
                _media = new Media(_libVLC, link.Trim(), FromType.FromLocation);

                _mediaPlayer = new MediaPlayer(_media);
                videoView.MediaPlayer = _mediaPlayer;

                // A link ending in .mp4 or .mkv is treated as a film: the seek slider is reset and
                // enabled and the controls are shown. Anything else counts as live, with the
                // controls hidden.
                if (Regex.IsMatch(link.Trim(), @"\.(mp4|mkv)$"))
                {
                    vpDuration.Value = 0;
                    isMovie = true;
                    vpDuration.IsEnabled = true;
                    vpController.Opacity = 1;
                    isPlayMedia = true;
                }
                else
                {
                    isMovie = false;
                    vpController.Opacity = 0;
                    vpDuration.IsEnabled = false;
                    isPlayMedia = false;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Reports whether the current link was classed as a film by Stream.
        /// </summary>
        public bool getPlayMedia()
        {
            return isPlayMedia;
        }

        public void Play()
        {
            // Stream creates a new player on each call, so this subscribes to that player; calling
            // Play again on the same player adds a second handler.
            try
            {
                // LibVLC raises Buffering on its own thread; the handler changes views, so it runs
                // on the main thread.
                _mediaPlayer.Buffering += (s, e) => Device.BeginInvokeOnMainThread(() => _mediaPlayer_Buffering(s, e));
                videoView.MediaPlayer.Play();
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Order matters: Stream must build the player before BtnPlayStop_Clicked and Play, which
        /// use it.
        /// </summary>
        public void PlayStreamAgain()
        {
            if (lastPlayUrl != null)
            {
                Retry();
                SetDate();
                Stream(lastPlayUrl);
                BtnPlayStop_Clicked(null, null);
                Play();
            }
        }

        /// <summary>
        /// Pauses rather than stops, so a film keeps its position for Continue. The button shows
        /// the play icon with ClassId "play" while paused, and both loading indicators are hidden.
        /// </summary>
        public void Stop()
        {
            try
            {
                playPause.Source = "play.png";
                playPause.ClassId = "play";
                if (_mediaPlayer != null)
                {
                    _mediaPlayer.SetPause(true);
                }
                cachedGifCenter.Opacity = 0;
                cachedGifFit.Opacity = 0;

            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Fully stops the player and hides the loading indicators without touching the play/pause
        /// button.
        /// </summary>
        public void ForceStop()
        {
            try
            {
                if (_mediaPlayer != null)
                {
                    _mediaPlayer.Stop();
                }
                cachedGifCenter.Opacity = 0;
                cachedGifFit.Opacity = 0;
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Resumes a paused player and switches the button to the pause icon with ClassId "stop".
        /// </summary>
        public void Continue()
        {
            playPause.Source = "pause.png";
            playPause.ClassId = "stop";
            if (_mediaPlayer != null)
            {
                _mediaPlayer.SetPause(false);
            }
        }

        private void _mediaPlayer_Buffering(object sender, MediaPlayerBufferingEventArgs e)
        {
            //https://docs.videolan.org/vlc-android/javadoc/org/videolan/libvlc/interfaces/IMedia.Event.html
            if (e.Cache < 100)
            {
                if (IsFullscreenOn)
                {
                    cachedGifCenter.SetIsLoading(true);
                    cachedGifCenter.Opacity = 1;
                }
                else if (IsLandscape)
                {
                    cachedGifFit.SetIsLoading(true);
                    cachedGifFit.Opacity = 1;
                }
            }
            else
            {
                cachedGifCenter.Opacity = 0;
                cachedGifCenter.SetIsLoading(false);
                cachedGifFit.Opacity = 0;
                cachedGifFit.SetIsLoading(false);
            }
        }
        #endregion
    }
}
