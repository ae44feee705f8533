/*
 * Runs tab and channel-row navigation on the main page: Category_Tapped picks a tab, loads its
 * rows into tabChannels and builds or reuses one grid per row, and Ch_Tapped moves the focus or
 * plays a row. The arrow and channel keys step through tabs and rows through these two methods,
 * keeping titleIndex, gridIndex, lastTopFocusedGrid, lastFocusedItemGrid and lastPlayUrl in step.
 * The Up and Down keys instead cycle a six-entry helper while a long press is active. Playback
 * goes through OnSearchEnterAction, and Retry restarts a stream that stalls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gestures.Helpers;
using Gestures.Models;
using LibVLCSharp.Shared;
using Xamarin.Forms;

namespace Gestures.Views
{
    public partial class MainView : ContentPage
    {
        #region Properties
        /// <summary>
        /// Compared with "TV" by isNotRunTV and sent with the app_start event.
        /// </summary>
        private string Idiom;

        private bool isPlayMedia;

        private bool isMacAddress = true;

        /// <summary>
        /// The star shown in the third column of favourite rows.
        /// </summary>
        private ImageSource favImage = "star.png";
        #endregion

        #region Methods
        public bool isNotRunTV()
        {
            // Also true while Idiom is still null.
            return Idiom != "TV";
        }

        public bool isRunAndroid()
        {
            return Device.RuntimePlatform == Device.Android;
        }

        /// <summary>
        /// Opens the category of a tab grid (BoxView, then Label with the category's key). A locked
        /// category shows the lock and no rows until its PIN is entered.
        /// </summary>
        void Category_Tapped(object sender, EventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                // Highlight has to run before lastTopFocusedGrid is overwritten, or the old tab
                // would stay highlighted.
                Highlight(lastTopFocusedGrid, grid);
                Label label = grid.Children[1] as Label;
                lastTopFocusedGrid = grid;
                // The arrow handlers step to the neighbouring tab from this index.
                titleIndex = topBar.Children.IndexOf(grid);
                lastTabName = label.Text;
                tabChannels = AllChannels[lastTabName];
                menu.ScrollToAsync(grid, ScrollToPosition.MakeVisible, false);

                bool locked = lockTab.Contains(lastTabName);
                lockImage.IsVisible = locked;
                if (locked)
                {
                    openLockOneTime = true;
                }
                // A locked tab gets zero rows, so no channel is shown or reachable until the PIN
                // is entered.
                ArrangeChannelButtons(locked ? 0 : tabChannels.Count);
                gridIndex = 0;
                // The first row is only focused, because e is null; nothing starts playing.
                if (!locked && channels.Children.Any())
                {
                    Ch_Tapped(channels.Children.First(), null);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler(err);
            }
        }

        /// <summary>
        /// Highlights a tab or row grid (BoxView, Label) as SetDataToUI does the first tab, and
        /// clears the one highlighted before.
        /// </summary>
        static void Highlight(Grid previous, Grid grid)
        {
            // previous is null before the first highlight.
            if (previous != null && previous != grid)
            {
                (previous.Children[0] as BoxView).BackgroundColor = Color.Transparent;
                (previous.Children[1] as Label).TextColor = Color.White;
            }
            (grid.Children[0] as BoxView).BackgroundColor = Color.WhiteSmoke;
            (grid.Children[1] as Label).TextColor = Color.Gray;
        }

        /// <summary>
        /// Shows row i of tabChannels, reusing its cached grid: BoxView, Label (the name, also its
        /// ClassId), Image (the favourite star); the grid's ClassId is the link.
        /// </summary>
        void NewChannelButton(int i)
        {
            // Out-of-range indexes are ignored, so callers can ask past the end safely.
            if (tabChannels == null || i < 0 || i >= tabChannels.Count)
            {
                return;
            }
            Grid grid;
            // Existing grids are reused by position. A new grid is appended to both channels and
            // cachedChannels, so the two lists keep the same order.
            if (i < cachedChannels.Count)
            {
                grid = cachedChannels[i];
            }
            else
            {
                grid = new Grid
                {
                    Padding = 5,
                    IsTabStop = false,
                    TabIndex = -1,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The BoxView spans both columns, so it is the background behind the name and the
                // star.
                grid.Children.Add(new BoxView { CornerRadius = 4, BackgroundColor = Color.Transparent }, 0, 2, 0, 1);
                grid.Children.Add(new Label
                {
                    TextColor = Color.White,
                    Margin = new Thickness(5, 0, 5, 0),
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.Center
                }, 0, 0);
                grid.Children.Add(new Image { WidthRequest = 24, HeightRequest = 24 }, 1, 0);
                grid.GestureRecognizers.Add(ChGesture);
                channels.Children.Add(grid);
                cachedChannels.Add(grid);
            }
            ChannelModel channel = tabChannels[i];
            Label label = grid.Children[1] as Label;
            // The name is kept in the label's ClassId, where the green-key handler reads it back.
            label.Text = label.ClassId = channel.Name;
            // Ch_Tapped and the Enter key compare this link with lastPlayUrl.
            grid.ClassId = channel.Link;
            (grid.Children[2] as Image).Source = channel.IsFavorite ? favImage : null;
        }

        void RemoveChannelButton(int from, int to)
        {
            // Runs backwards so each RemoveAt leaves the indexes still to be removed in place.
            // Removes from up to, but not including, to; from 2 to 5 removes 4, 3, 2.
            for (int i = to - 1; i >= from; i--)
            {
                channels.Children.Remove(cachedChannels[i]);
                cachedChannels.RemoveAt(i);
            }
        }

        /// <summary>
        /// Moves the focus to a row. Called from code with e null to move the focus only; a tap
        /// also does what Enter does on that row.
        /// </summary>
        void Ch_Tapped(object sender, EventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                Highlight(lastFocusedItemGrid, grid);
                lastFocusedItemGrid = grid;
                // gridIndex is the row's position among the children of channels.
                gridIndex = channels.Children.IndexOf(grid);
                if (e == null)
                {
                    return;
                }
                // A different link, or nothing playing, starts this row. Tapping the row already
                // playing switches to fullscreen.
                if (lastPlayUrl == null || grid.ClassId != lastPlayUrl || videoView.MediaPlayer == null || !videoView.MediaPlayer.IsPlaying)
                {
                    OnEnterAction(grid);
                }
                else
                {
                    VideoView_Fullscreen_Tapped_2(null, null);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler(err);
            }
        }

        /// <summary>
        /// LeftArrow comes from the right key: the next tab, or the search bar hidden again.
        /// </summary>
        void KeyListener_LeftPressed(object sender, EventArgs e)
        {
            try
            {
                if (!SearchBarIsHidden)
                {
                    HideSearchBar();
                }
                else if (titleIndex + 1 < topBar.Children.Count)
                {
                    Category_Tapped(topBar.Children[titleIndex + 1], null);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler(err);
            }
        }

        /// <summary>
        /// RightArrow comes from the left key: the previous tab, or the search bar from the first.
        /// </summary>
        void KeyListener_RightPressed(object sender, EventArgs e)
        {
            try
            {
                // From the first tab the key opens the search bar instead of wrapping.
                if (titleIndex == 0)
                {
                    ShowSearchBar();
                }
                else
                {
                    Category_Tapped(topBar.Children[titleIndex - 1], null);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler(err);
            }
        }

        void KeyListener_UpPressed(object sender, EventArgs e)
        {
            try
            {
                if (IsLongPress)
                {
                    SetPrevOnFncHelper();
                    // Adding 5 modulo 6 steps back one entry with wrap-around, so 0 becomes 5.
                    functionsHelperIndex = (functionsHelperIndex + 5) % 6;
                    SetCurrentOnFncHelper();
                }
                else
                {
                    channelUp();
                }
            }
            catch (Exception err)
            {
                ExceptionHandler(err);
            }
        }

        void KeyListener_DownPressed(object sender, EventArgs e)
        {
            try
            {
                if (IsLongPress)
                {
                    SetPrevOnFncHelper();
                    // Steps forward one entry; 5 wraps to 0.
                    functionsHelperIndex = (functionsHelperIndex + 1) % 6;
                    SetCurrentOnFncHelper();
                }
                else
                {
                    channelDown();
                }
            }
            catch (Exception err)
            {
                ExceptionHandler(err);
            }
        }

        /// <summary>
        /// The mirror of channelUp: from the last row it wraps to the first.
        /// </summary>
        void channelDown()
        {
            // A locked tab has no rows, so the key opens PIN entry.
            if (lockImage.IsVisible)
            {
                pinNummerSelected();
                return;
            }

            // The last row, or an empty tab where Count - 1 is -1, wraps to row 0.
            if (gridIndex >= tabChannels.Count - 1)
            {
                gridIndex = 0;
            }
            else
            {
                gridIndex++;
                // ItemList_Scrolled is called when gridIndex runs past the grids built so far,
                // before that child is read.
                if (gridIndex >= channels.Children.Count)
                {
                    ItemList_Scrolled(null, null);
                }
            }
            Grid chGrid = channels.Children[gridIndex] as Grid;
            itemList.ScrollToAsync(chGrid, ScrollToPosition.MakeVisible, false);
            Ch_Tapped(chGrid, null);

            // In fullscreen the newly focused channel starts playing at once.
            if (IsFullscreenOn)
            {
                lastPlayUrl = lastFocusedItemGrid.ClassId;
                OnEnterAction(chGrid);
            }
        }

        void OnEnterAction(Grid grid)
        {
            OnSearchEnterAction((grid.Children[1] as Label).Text, grid.ClassId);
        }

        /// <summary>
        /// Plays a channel: its name goes to the full-screen bar, then the stream starts.
        /// </summary>
        void OnSearchEnterAction(string name, string link)
        {
            lastPlayUrl = link;
            (chNameAndDate.Children.First() as Label).Text = name;
            PlayStreamAgain();
            HideSearchBar();
        }

        /// <summary>
        /// Streams lastPlayUrl again, a few times at most, while it is still opening or failed.
        /// </summary>
        void Retry()
        {
            // Disposing the old timer keeps only one retry loop running.
            _timeoutTimer?.Dispose();
            _timeoutCounter = 0;
            // Ticks after 8 s and every 8 s after that on a pool thread; each tick is posted to
            // the main thread before touching the player.
            _timeoutTimer = new Timer(state => Device.BeginInvokeOnMainThread(() =>
            {
                var state = _mediaPlayer?.State;
                // Stops once the player is neither opening, buffering nor failed, or has no player
                // (state null). It also stops on the fourth tick, so there are at most three
                // restarts, at 8, 16 and 24 s.
                if ((state != VLCState.Opening && state != VLCState.Buffering && state != VLCState.Error) || ++_timeoutCounter > 3)
                {
                    _timeoutTimer?.Dispose();
                    return;
                }
                Stream(lastPlayUrl);
                Play();
            }), null, 8000, 8000);
        }

        void GoogleProcess()
        {
            // Sends one app_start event carrying the platform and the idiom.
            GeneralHelper.GetEventTracker().SendEvent("app_start", new Dictionary<string, string>
            {
                { "platform", DevicePlatform.ToString() },
                { "idiom", Idiom }
            });
        }
        #endregion
    }
}
