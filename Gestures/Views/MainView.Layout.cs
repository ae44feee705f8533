using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LibVLCSharp.Shared;
using Gestures.Helpers;
using Gestures.Models;
#if VIEWMODEL_VARIANT
using Gestures.ViewModels;
#endif
using Xamarin.Essentials;
using System.Collections.Generic;

namespace Gestures.Views
{
    public partial class MainView : ContentPage
    {
#if VIEWMODEL_VARIANT
        MainViewModel ViewModel;
        LibVLCSharp.Shared.LibVLC _libVLC;
        bool IsFullScreen = false;
#endif
        bool AppOnFocus = true;
        StackLayout topBar;
        ScrollView menu;
        StackLayout channels;
        ScrollView itemList;
        ImageButton lockImage;
        Grid searchBar;
        Image imgSearch;
        LibVLCSharp.Forms.Shared.VideoView videoView;
        BoxView videoViewTabG;
        Label lblNotification;
        StackLayout stackAllList;
        ImageButton landscapeImage;
        FFImageLoading.Forms.CachedImage cachedGifFit;
        FFImageLoading.Forms.CachedImage cachedGifCenter;
        Grid chNameAndDate;
        Label lblDate;
        Grid sliderTone;
        Slider sliderToneVal;
        Grid sliderVolume;
        Slider sliderVolumeVal;
        Grid vpController;
        Button greenVp;
        ImageButton playPause;
        Button yellowVp;
        Slider vpDuration;
        Label lblNotificationFullScreen;
        Label lblInfo;
        Grid lblFncLongPress;
        Grid lblPinScreen;
        Entry pinNummer;
        Image reloadImage;
        Grid lblFncs;
#if VIEWMODEL_VARIANT
        public MainView()
        {
           
            InitializeComponent();
            LibVLCSharp.Shared.Core.Initialize();
            _libVLC = new LibVLCSharp.Shared.LibVLC();
            ViewModel = new MainViewModel();
            ViewModel.ServiceChanged += ViewModel_ServiceChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            videoView.MediaPlayer = new LibVLCSharp.Shared.MediaPlayer(_libVLC);

            this.WidthRequest = 900;
            this.HeightRequest = 600;
            this.BindingContext = ViewModel;

            // This timer runs every second for the life of the page, because the callback always
            // returns true.
            Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                ViewModel.RefreshDate();
                return true; // True = Repeat again, False = Stop the timer
            });

            // This is a single 8-second timer that fades out the channel and date bar once.
            Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 8), () => {
                chNameAndDate.FadeTo(0, 1000);
                return false; // True = Repeat again, False = Stop the timer
            });

            // Alerts are only shown while the page has focus. AppOnFocus is cleared in
            // OnDisappearing and is never set back to true in this file.
            MessagingCenter.Subscribe<BaseViewModel, ErrorHandling>(this, "ErrorOccured", async (sender, arg) =>
            {
                
                if (AppOnFocus)
                {
                    ViewModel.IsBusy = false;
                    // Errors whose title contains "key" close the PIN popup before the alert is
                    // shown.
                    if (arg.Error.Contains("key"))
                    {
                        ToPinValidation();
                        await DisplayAlert(arg.Error, arg.Message, "OK");
                    }
                    else
                    {
                        await DisplayAlert("Error", arg.Message, "OK");
                    }
                }

            });

            MessagingCenter.Subscribe<BaseViewModel,string>(this, "OpenStream", (sender,arg) =>
            {
                
                // Each OpenStream message reuses the current player and library. Only
                // ServiceChanged and ConfigButtons create new ones.
                using (var media = new Media(_libVLC, arg, FromType.FromLocation))
                    videoView.MediaPlayer.Play(media);
            });

            MessagingCenter.Subscribe<BaseViewModel>(this, "OnDeviceChanged", (sender) =>
            {
                ViewModel.Channels = null;
                ViewModel.ChannelSelected = null;
                channels.FadeTo(0, 1000);


            });

            MessagingCenter.Subscribe<BaseViewModel>(this, "EPG", (sender) =>
            {
                ViewModel.PrintEPG();
                
            });

            MessagingCenter.Subscribe<String, Gestures.Models.Types.SMS_StatusResponse>(this, "SMSretrieved", (sender, arg) =>
            {
                
                    if (arg.status_sms == Gestures.Models.Types.SMSStatus.Success)
                        ViewModel.SubTitle = arg.cc + "\n" + arg.text;
                    else if (arg.status_sms == Gestures.Models.Types.SMSStatus.Failure)
                        DisplayAlert("Error", "Device response status  failure", "Ok");

            });
           
            MessagingCenter.Subscribe<BaseViewModel, string>(this, "EPGError", (sender, arg) =>
            {
                DisplayAlert("Error", arg, "OK");

            });

        }
#endif

        private void InitializeComponent()
        {
            IsTabStop = false;
            TabIndex = -1;

            var root = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                IsTabStop = false,
                TabIndex = -1,
                CascadeInputTransparent = false,
                VerticalOptions = LayoutOptions.Fill
            };

            var background = new Image
            {
                Source = "bg2.jpg",
                Aspect = Aspect.Fill,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            SetBounds(background, ViewHelper.Fullscreen, AbsoluteLayoutFlags.All);
            root.Children.Add(background);

            topBar = new StackLayout
            {
                Padding = new Thickness(5),
                IsTabStop = false,
                HorizontalOptions = LayoutOptions.Start,
                TabIndex = -1,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            menu = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                BackgroundColor = Color.FromRgb(24, 24, 24),
                IsTabStop = false,
                Padding = new Thickness(30, 0, 0, 0),
                TabIndex = -1,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = topBar
            };
            SetBounds(menu, ViewHelper.LandscapeLayout.Menu, AbsoluteLayoutFlags.All);
            root.Children.Add(menu);

            channels = new StackLayout
            {
                IsTabStop = false,
                TabIndex = -1,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical
            };
            itemList = new ScrollView
            {
                IsTabStop = false,
                TabIndex = -1,
                Margin = new Thickness(7),
                Content = channels
            };
            SetBounds(itemList, new Rectangle(0, 0.3, 0.5, 0.55), AbsoluteLayoutFlags.All);
            root.Children.Add(itemList);

            lockImage = new ImageButton
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                TabIndex = -1,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                Source = "locked.png",
                Aspect = Aspect.AspectFit
            };
            lockImage.Clicked += lockImage_Clicked;
            SetBounds(lockImage, new Rectangle(0, 0.2, 0.4, 0.4), AbsoluteLayoutFlags.All);
            root.Children.Add(lockImage);

            searchBar = new Grid
            {
                BackgroundColor = Color.White,
                Opacity = 0.9
            };
            SetBounds(searchBar, ViewHelper.LandscapeLayout.Search, AbsoluteLayoutFlags.All);
            searchBar.GestureRecognizers.Add(CreateTap(SearchBar_Tapped));
            imgSearch = new Image
            {
                Margin = new Thickness(5, 15, 5, 15),
                Source = "isearch.png",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(imgSearch, 0);
            Grid.SetColumn(imgSearch, 0);
            searchBar.Children.Add(imgSearch);
            root.Children.Add(searchBar);

            videoView = new LibVLCSharp.Forms.Shared.VideoView
            {
                InputTransparent = true,
                BackgroundColor = Color.Black
            };
            SetBounds(videoView, new Rectangle(1, 0.33, 0.5, 0.5), AbsoluteLayoutFlags.All);
            videoView.GestureRecognizers.Add(CreateTap(VideoView_Fullscreen_Tapped_2, 2));
            videoView.GestureRecognizers.Add(CreateTap(VideoView_Tapped_1, 1));
            root.Children.Add(videoView);

            videoViewTabG = new BoxView { BackgroundColor = Color.Transparent };
            SetBounds(videoViewTabG, ViewHelper.LandscapeLayout.Video, AbsoluteLayoutFlags.All);
            videoViewTabG.GestureRecognizers.Add(CreateTap(VideoView_Fullscreen_Tapped_2, 2));
            videoViewTabG.GestureRecognizers.Add(CreateTap(VideoView_Tapped_1, 1));
            root.Children.Add(videoViewTabG);

            lblNotification = new Label
            {
                Opacity = 0,
                IsTabStop = false,
                TabIndex = -1,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                TextColor = Color.White
            };
            SetBounds(lblNotification, new Rectangle(0.6, 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            root.Children.Add(lblNotification);

            stackAllList = new StackLayout
            {
                BackgroundColor = Color.Black,
                Orientation = StackOrientation.Horizontal,
                Opacity = 0
            };
            SetBounds(stackAllList, new Rectangle(0.99, 0.86, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            root.Children.Add(stackAllList);

            landscapeImage = new ImageButton
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                InputTransparent = true,
                IsTabStop = false,
                TabIndex = -1,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0),
                Source = "logo.png",
                Aspect = Aspect.AspectFit
            };
            SetBounds(landscapeImage, ViewHelper.LandscapeLayout.ImageBelowVideo, AbsoluteLayoutFlags.All);
            root.Children.Add(landscapeImage);

            cachedGifFit = new FFImageLoading.Forms.CachedImage
            {
                IsTabStop = false,
                TabIndex = -1,
                Opacity = 0,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = LoaderGif()
            };
            SetBounds(cachedGifFit, ViewHelper.LandscapeLayout.LoadingGif, AbsoluteLayoutFlags.All);
            root.Children.Add(cachedGifFit);

            cachedGifCenter = new FFImageLoading.Forms.CachedImage
            {
                Opacity = 0,
                IsTabStop = false,
                TabIndex = -1,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = LoaderGif()
            };
            SetBounds(cachedGifCenter, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            root.Children.Add(cachedGifCenter);

            chNameAndDate = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                InputTransparent = true,
                BackgroundColor = Color.Black
            };
            SetBounds(chNameAndDate, new Rectangle(0, 0, 1, 0.15), AbsoluteLayoutFlags.All);
            var channelName = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.White
            };
            Grid.SetColumn(channelName, 0);
            AbsoluteLayout.SetLayoutBounds(channelName, new Rectangle(0, 0, 0.75, 0.15));
            chNameAndDate.Children.Add(channelName);
            lblDate = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = Color.White
            };
            Grid.SetColumn(lblDate, 1);
            chNameAndDate.Children.Add(lblDate);
            root.Children.Add(chNameAndDate);

            sliderTone = new Grid
            {
                IsVisible = false,
                BackgroundColor = Color.DarkGray,
                Opacity = 0.5
            };
            SetBounds(sliderTone, new Rectangle(0, 0, 0.2, 1), AbsoluteLayoutFlags.All);
            sliderToneVal = CreateSideSlider("summer.png");
            sliderToneVal.ValueChanged += SliderTone_ValueChanged;
            sliderTone.Children.Add(sliderToneVal);
            root.Children.Add(sliderTone);

            sliderVolume = new Grid
            {
                IsVisible = false,
                BackgroundColor = Color.DarkGray,
                Opacity = 0.5
            };
            SetBounds(sliderVolume, new Rectangle(1, 0, 0.2, 1), AbsoluteLayoutFlags.All);
            sliderVolumeVal = CreateSideSlider("volume.png");
            sliderVolumeVal.ValueChanged += SliderVolume_ValueChanged;
            sliderVolume.Children.Add(sliderVolumeVal);
            root.Children.Add(sliderVolume);

            vpController = new Grid
            {
                IsTabStop = false,
                TabIndex = -1,
                IsVisible = false,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.End
            };
            SetBounds(vpController, ViewHelper.LandscapeLayout.PlayerController, AbsoluteLayoutFlags.All);
            vpController.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            vpController.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            vpController.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            vpController.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            vpController.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            for (int column = 0; column < 5; column++)
                vpController.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var backButton = CreatePlayerImageButton("back.png");
            backButton.WidthRequest = 30;
            backButton.HeightRequest = 30;
            backButton.Clicked += back_clicked;
            AddToCell(vpController, backButton, 2, 0);

            greenVp = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsTabStop = false,
                TabIndex = -1,
                Text = "SUBT",
                TextColor = Color.Black,
                BackgroundColor = Color.Green
            };
            greenVp.Clicked += KeyListener_GreenSubtitle_BPressed;
            AddToCell(vpController, greenVp, 2, 1);

            playPause = CreatePlayerImageButton("play.png");
            playPause.StyleClass = new List<string> { "pause" };
            playPause.Clicked += BtnPlayStop_Clicked;
            AddToCell(vpController, playPause, 2, 2);

            yellowVp = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsTabStop = false,
                TabIndex = -1,
                Text = "LANG",
                TextColor = Color.Black,
                BackgroundColor = Color.Yellow
            };
            yellowVp.Clicked += KeyListener_YellowLanguage_CPressed;
            AddToCell(vpController, yellowVp, 2, 3);

            var nextButton = CreatePlayerImageButton("next.png");
            nextButton.WidthRequest = 30;
            nextButton.HeightRequest = 30;
            nextButton.Clicked += next_clicked;
            AddToCell(vpController, nextButton, 2, 4);

            vpDuration = new Slider
            {
                IsTabStop = false,
                TabIndex = -1,
                HorizontalOptions = LayoutOptions.Fill
            };
            vpDuration.ValueChanged += VpDuration_ValueChanged;
            Grid.SetRow(vpDuration, 3);
            Grid.SetColumnSpan(vpDuration, 5);
            vpController.Children.Add(vpDuration);
            root.Children.Add(vpController);

            lblNotificationFullScreen = new Label
            {
                Opacity = 0,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                IsTabStop = false,
                TabIndex = -1,
                InputTransparent = true,
                TextColor = Color.White
            };
            SetBounds(lblNotificationFullScreen, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            root.Children.Add(lblNotificationFullScreen);

            lblInfo = new Label
            {
                Opacity = 0,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                IsTabStop = false,
                TabIndex = -1,
                InputTransparent = true,
                TextColor = Color.White
            };
            SetBounds(lblInfo, new Rectangle(0.05, 0.95, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            root.Children.Add(lblInfo);

            lblFncLongPress = new Grid
            {
                InputTransparent = true,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.DarkGray,
                Opacity = 0,
                IsTabStop = false
            };
            SetBounds(lblFncLongPress, new Rectangle(0.5, 0.5, 0.3, 0.75), AbsoluteLayoutFlags.All);
            for (int row = 0; row < 6; row++)
                lblFncLongPress.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lblFncLongPress.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            lblFncLongPress.Children.Add(CreateMenuRow(0, "(i)", Color.Gray, Color.Black, "Information", Info_Tapped));
            lblFncLongPress.Children.Add(CreateMenuRow(1, "A", Color.Red, Color.White, "Mac Address", Red_Tapped));
            lblFncLongPress.Children.Add(CreateMenuRow(2, "B", Color.Green, Color.White, "Add FAV", Green_Tapped));
            lblFncLongPress.Children.Add(CreateMenuRow(3, "C", Color.Yellow, Color.Black, "Lock/Unlock", Yellow_Tapped));
            lblFncLongPress.Children.Add(CreateMenuRow(4, "D", Color.Blue, Color.White, "All List", Blue_Tapped));
            lblFncLongPress.Children.Add(CreateMenuRow(5, "0", Color.Gray, Color.Black, "Reload", Reload_Tapped));
            root.Children.Add(lblFncLongPress);

            lblPinScreen = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Opacity = 0,
                BackgroundColor = Color.DarkGray
            };
            SetBounds(lblPinScreen, new Rectangle(0.5, 0.3, 0.3, 0.75), AbsoluteLayoutFlags.All);
            lblPinScreen.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lblPinScreen.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            pinNummer = new Entry
            {
                Placeholder = "PIN",
                IsPassword = true,
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MaxLength = 6
            };
            pinNummer.Behaviors.Add(new Gestures.EntryCustom.EntryLengthValidator { MaxLength = 6, MinLength = 4 });
            AddToCell(lblPinScreen, pinNummer, 0, 0);
            root.Children.Add(lblPinScreen);

            reloadImage = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "background.png",
                InputTransparent = true,
                IsVisible = false
            };
            SetBounds(reloadImage, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
            root.Children.Add(reloadImage);

            lblFncs = new Grid
            {
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            SetBounds(lblFncs, new Rectangle(0.99, 0.95, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            lblFncs.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int column = 0; column < 13; column++)
                lblFncs.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            string platformKey = null;
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                platformKey = "MAC";
            else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                platformKey = "APPID";

            lblFncs.Children.Add(CreateBarLabel("(i)", Color.White, 0, Info_Tapped, Color.Gray));
            lblFncs.Children.Add(CreateBarLabel(" INFO", Color.White, 1, Info_Tapped));
            lblFncs.Children.Add(CreateBarLabel("A", Color.White, 2, Red_Tapped, Color.Red));
            lblFncs.Children.Add(CreateBarLabel(platformKey, Color.White, 3, Red_Tapped));
            lblFncs.Children.Add(CreateBarLabel("B", Color.White, 4, Green_Tapped, Color.Green));
            lblFncs.Children.Add(CreateBarLabel("FAV", Color.White, 5, Green_Tapped));
            lblFncs.Children.Add(CreateBarLabel("C", Color.Black, 6, Yellow_Tapped, Color.Yellow));
            lblFncs.Children.Add(CreateBarLabel("Lock/Unlock", Color.White, 7, Yellow_Tapped));
            lblFncs.Children.Add(CreateBarLabel("D", Color.White, 8, Blue_Tapped, Color.Blue));
            lblFncs.Children.Add(CreateBarLabel("All List", Color.White, 9, Blue_Tapped));
            lblFncs.Children.Add(CreateBarLabel("0", Color.White, 10, Reload_Tapped, Color.Gray));
            lblFncs.Children.Add(CreateBarLabel("RELOAD", Color.White, 11, Reload_Tapped));

            var versionText = new FormattedString();
            versionText.Spans.Add(new Span { Text = "V", BackgroundColor = Color.Green, TextColor = Color.White });
            versionText.Spans.Add(new Span { Text = " " });
            var versionSpan = new Span { TextColor = Color.White };
            versionSpan.SetBinding(Span.TextProperty, new Binding(".", source: "2.4.0"));
            versionText.Spans.Add(versionSpan);
            var versionLabel = new Label { FormattedText = versionText };
            AddToCell(lblFncs, versionLabel, 0, 12);
            root.Children.Add(lblFncs);

            Content = root;
        }

        private static void SetBounds(View view, Rectangle bounds, AbsoluteLayoutFlags flags)
        {
            AbsoluteLayout.SetLayoutBounds(view, bounds);
            AbsoluteLayout.SetLayoutFlags(view, flags);
        }

        private static void AddToCell(Grid grid, View view, int row, int column)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grid.Children.Add(view);
        }

        private static ImageSource LoaderGif()
        {
            // The loader is read from an embedded resource through the FFImageLoading converter,
            // so the resource name must match the assembly's namespace path.
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Gestures.Resources.loader.gif");
        }

        private static TapGestureRecognizer CreateTap(EventHandler handler, int taps = 1)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = taps };
            tap.Tapped += handler;
            return tap;
        }

        private static Slider CreateSideSlider(string thumbImage)
        {
            // The slider is rotated -90 degrees so it runs vertically. It starts at 50 in a range
            // of 0 to 100, which matches the step logic in the slider handlers.
            return new Slider
            {
                Rotation = -90,
                Minimum = 0,
                Maximum = 100,
                Value = 50,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumTrackColor = Color.White,
                MaximumTrackColor = Color.White,
                ThumbColor = Color.Black,
                ThumbImageSource = thumbImage
            };
        }

        private static ImageButton CreatePlayerImageButton(string source)
        {
            return new ImageButton
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = source,
                Aspect = Aspect.AspectFit,
                IsTabStop = false,
                TabIndex = -1,
                BackgroundColor = Color.Transparent
            };
        }

        /// <summary>
        /// The tap is attached to both spans, so either the key or the caption triggers the action.
        /// The space span between them is not tappable.
        /// </summary>
        private static Label CreateMenuRow(int row, string key, Color keyBackground, Color keyTextColor, string caption, EventHandler tapped)
        {
            var keySpan = new Span { Text = key, BackgroundColor = keyBackground, TextColor = keyTextColor };
            keySpan.GestureRecognizers.Add(CreateTap(tapped));
            var captionSpan = new Span { Text = caption, TextColor = Color.Black };
            captionSpan.GestureRecognizers.Add(CreateTap(tapped));

            var text = new FormattedString();
            text.Spans.Add(keySpan);
            text.Spans.Add(new Span { Text = " " });
            text.Spans.Add(captionSpan);

            var label = new Label
            {
                Margin = new Thickness(10, 2, 0, 0),
                FormattedText = text
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            return label;
        }

        private static Label CreateBarLabel(string text, Color textColor, int column, EventHandler tapped, Color? backgroundColor = null)
        {
            var label = new Label { Text = text, TextColor = textColor };
            if (backgroundColor.HasValue)
                label.BackgroundColor = backgroundColor.Value;
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);
            label.GestureRecognizers.Add(CreateTap(tapped));
            return label;
        }

#if VIEWMODEL_VARIANT
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Tone")
                ChangeSliderValue(ViewModel.Tone, sliderToneVal);
            if (e.PropertyName == "Volume")
                ChangeSliderValue(ViewModel.Volume, sliderVolumeVal);

            if (e.PropertyName == "NewNotification")
            {
                if (!string.IsNullOrEmpty(ViewModel.NewNotification))
                {
                    this.Dispatcher.BeginInvokeOnMainThread(() => {
                        lblNotification.Text = ViewModel.NewNotification;
                        lblNotification.FadeTo(1, 500);
                    });
                }
            }
            if (e.PropertyName == "SubTitle" || e.PropertyName == "Language")
            {
                lblNotificationFullScreen.Text = ViewModel.SubTitle + "\n" + ViewModel.Language;
            }

        }

        private void ChangeSliderValue(double val, Slider slider)
        {
            slider.Value = val;
        }

        private void ViewModel_ServiceChanged(object sender, EventArgs e)
        {
            try
            {
                // A fresh LibVLC and MediaPlayer are built on every service change, once the
                // earlier instances are disposed. A failure goes to ExceptionHandler.
                videoView.MediaPlayer?.Dispose();
                _libVLC?.Dispose();
                _libVLC = new LibVLCSharp.Shared.LibVLC();
                videoView.MediaPlayer = new LibVLCSharp.Shared.MediaPlayer(_libVLC);
                // The Media can be disposed right after Play because the player keeps its own
                // reference. The same pattern is used in the OpenStream handler and in
                // ConfigButtons.
                using (var media = new Media(_libVLC, ViewModel.URI, FromType.FromLocation))
                {
                    videoView.MediaPlayer.Play(media);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }

        }

        private async void Info_Tapped(object sender, EventArgs e)
        {
            ToPinValidation();
            string phrase = ViewModel.CurrentDeviceID;
            // The clipboard is written only when its text differs from the device id, and the
            // alert reports which case happened.
            var result = await Clipboard.GetTextAsync();
            if (result != phrase)
            {
                await Clipboard.SetTextAsync(phrase);
                await DisplayAlert("[Info]", "This device Id was copied in Clipboard.Please share with us to configure. Device Id : " + phrase, "OK");
            }
            else
                await DisplayAlert("[Info]", "The device Id was already copied in Clipboard.Please share with us to configure. Device Id : " + phrase, "OK");


        }

        private void Red_Tapped(object sender, EventArgs e)
        {
            ControlButton("A");
        }

        private void Green_Tapped(object sender, EventArgs e)
        {
            ControlButton("B");
        }

        private void Yellow_Tapped(object sender, EventArgs e)
        {
            ControlButton("C");
        }

        private void Blue_Tapped(object sender, EventArgs e)
        {
            ControlButton("D");
        }

        private async void Reload_Tapped(object sender, EventArgs e)
        {
            ToPinValidation();
            
            await ViewModel.GetIxdaroEPG();
        }

#endif

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AppOnFocus = false;
            // Playback is stopped only when the player is playing. The player itself stays
            // allocated for when the page returns.
            if (videoView.MediaPlayer.IsPlaying) {
                videoView.MediaPlayer.Stop();
            }
        }

#if VIEWMODEL_VARIANT
        private void ControlButton(string value) {

            
            ViewModel.GetDaidServiceList = true;
            // With no services loaded, the PIN popup is shown instead of checking the PIN. That
            // keeps the ServiceList lookup in ConfigButtons from running on an empty list.
            if (ViewModel.ServiceList.Count == 0)
            {
                PinValidation();
                
                
            }
            else
            {
                PinInnerValidation(value);
            }
            
        }

        protected void PinInnerValidation(string value)
        {
            // The PIN is compared as an integer. Leading zeros are lost this way, so "0123" and
            // "123" both parse to 123. An empty or non-numeric entry fails TryParse and counts as
            // a wrong PIN.
            var isInt = int.TryParse(pinNummer.Text, out int intPin);
            if (isInt && ViewModel.PIN_Key == intPin)
            {
                ConfigButtons($"rcb{value}");
                pinNummer.Text = "";
                ViewModel.ClosePopup(lblFncLongPress);
            }
            else
            {

                ViewModel.IsBusy = false;
                DisplayAlert("Pin Numb","Wrong pin","ok");
                PinValidation();
            }
        }
        protected void PinValidation()
        {
            lblFncLongPress.IsVisible = true;
            lblFncLongPress.FadeTo(1, 500);
        }
        protected void ToPinValidation()
        {
            ViewModel.ClosePopup(lblFncLongPress);
        }
        private void ConfigButtons(string btn_id) {

            // The indexer needs the key to exist. For example, value "A" looks up "rcbA", and a
            // missing key throws from a tap handler.
            var service = ViewModel.ServiceList[btn_id];
            videoView.MediaPlayer?.Dispose();
            _libVLC?.Dispose();
            _libVLC = new LibVLCSharp.Shared.LibVLC();
            videoView.MediaPlayer = new LibVLCSharp.Shared.MediaPlayer(_libVLC);
            using (var media = new Media(_libVLC, service.Uri, FromType.FromLocation))
                videoView.MediaPlayer.Play(media);
            // Channels is set to null before the new list so a PropertyChanged fires even when the
            // new list looks equal. ChannelSelected is cleared first so no selection points into
            // the old list.
            ViewModel.ChannelSelected = null;
            ViewModel.Language = "";
            ViewModel.SubTitle = "";
            ViewModel.Channels = null;
            ViewModel.ChannelSelected = null;
            ViewModel.Channels = new Models.Channels(service.Items);
            ViewModel.LblInfoText = service.Name;
            channels.FadeTo(0, 1000);
            ViewModel.NewNotification = null;
            // The date is only filled when it is empty, so a day the user already picked is kept.
            if (string.IsNullOrEmpty(ViewModel.propertyDay))
                ViewModel.propertyDay = DateTime.Now.ToShortDateString();
        }
        /// <summary>
        /// Activa la opción del pin 
        /// </summary>
        private async void lockImage_Clicked(object sender, EventArgs e)
        {
            if (await ViewModel.LockMenu() == true)
            {
                ToPinValidation();
            }
            else
                PinValidation();

        }
        private void back_clicked(object sender, EventArgs e)
        {
            // Time is in milliseconds, so this jumps back 5 s. The slider is then moved to match,
            // which runs VpDuration_ValueChanged and writes the same time back.
            videoView.MediaPlayer.Time -= 5000;
            vpDuration.Value = videoView.MediaPlayer.Time;
        }

        private void next_clicked(object sender, EventArgs e)
        {
            videoView.MediaPlayer.Time += 5000;
            vpDuration.Value = videoView.MediaPlayer.Time;
        }
        //MENU
        private void SearchBar_Tapped(object sender, EventArgs e)
        {
            ViewModel.GetSymelorChannelList.Execute(null);
        }
        //bttn1
        private void KeyListener_GreenSubtitle_BPressed(object sender, EventArgs e)
        {
           
        }
        //btn3
        private async void KeyListener_YellowLanguage_CPressed(object sender, EventArgs e)
        {

        }

        private async void VideoView_Fullscreen_Tapped_2(object sender, EventArgs e)
        {
            if (lblFncLongPress.IsVisible == false)
            {
                if (!IsFullScreen)
                {
                    // Only the enter branch awaits the status bar change. Leaving fullscreen fires
                    // it without waiting.
                    await DataState.ShowStatusBarAsync(false);
                    ViewModel.CertainCtrsClosed();
                    videoView.ScaleTo(2, 500);
                    // The -360 offset is a fixed pixel value tied to the layout at 2x scale.
                    videoView.TranslateTo(0, -360, 500);
                    landscapeImage.IsVisible = false;

                }
                else
                {
                    DataState.ShowStatusBarAsync(true);
                    videoView.ScaleTo(1, 500);
                    videoView.TranslateTo(0, 0, 500);
                    landscapeImage.IsVisible = true;
                }
                // The flag flips only after the animations have been started. A second double tap
                // during the 500 ms animation reverses them.
                IsFullScreen = !IsFullScreen;
            }
            else
            {
                // A double tap while the PIN popup is visible closes it instead of toggling
                // fullscreen.
                ToPinValidation();
            }
            
        }

        private void VpDuration_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            
         // Seeking is skipped while busy or not playing. This way programmatic slider updates made
         // during loading do not move the stream.
         if(videoView.MediaPlayer.IsPlaying && ViewModel.IsBusy ==false)
            videoView.MediaPlayer.Time = (long)e.NewValue;
        }

        private void BtnPlayStop_Clicked(object sender, EventArgs e)
        {
            
            if (videoView.MediaPlayer.IsPlaying && ViewModel.IsBusy == false)
            {
                playPause.Source = "play.png";               
                videoView.MediaPlayer.Pause();
            }
                
            else
            {
                // Play() can start asynchronously, so IsPlaying may still be false here. In that
                // case the icon is left unchanged.
                videoView.MediaPlayer.Play();
                if (videoView.MediaPlayer.IsPlaying)
                    playPause.Source = "pause.png";
           
            }
           

        }

       
        private void SliderTone_ValueChanged(object sender, ValueChangedEventArgs e)
        {
           
            var slider = (Slider)sender;
            // Returning when the slider already equals the view model value stops the loop.
            // Without it, every write to slider.Value below would call this handler again and keep
            // shifting the value.
            if (slider.Value == ViewModel.SliderToneValue)
                return;
            if (slider.Value > ViewModel.SliderToneValue)
            {
                    // Only upward moves are cut by 10; downward moves pass unchanged. Example: the
                    // view model holds 50 and the user drags to 70, so 60 is sent.
                    slider.Value = slider.Value - 10;
            }

            // Without the clamp, a slider at or above Minimum keeps Value minus Minimum, and
            // because Minimum is 0 that leaves the value unchanged. Example: 70 is first cut to 60
            // at the step above, then stays 60. Setting Value here raises ValueChanged again, and
            // it settles once it equals SliderToneValue or stops moving.
            slider.Value = slider.Value < slider.Minimum ? slider.Minimum : slider.Value - slider.Minimum;
            ViewModel.ChangeTone((int)slider.Value);
            
        }

        private void SliderVolume_ValueChanged(object sender,ValueChangedEventArgs e)
        {
            var slider = (Slider)sender;
            // This early return ends the re-entry caused by setting slider.Value inside this
            // handler, including the set made by ChangeSliderValue when Volume changes.
            if (slider.Value == ViewModel.SliderVolumeValue)
                return;
            if (slider.Value > ViewModel.SliderVolumeValue)
            {
                    slider.Value = slider.Value - 10;
            }

            // Same rule as the tone slider. Minimum is 0, so any value at or above it is kept, and
            // each write raises ValueChanged again until it matches SliderVolumeValue.
            slider.Value = slider.Value < slider.Minimum ? slider.Minimum : slider.Value - slider.Minimum;
            ViewModel.ChangeVolume((int)slider.Value);
        }
#endif
    }


}
