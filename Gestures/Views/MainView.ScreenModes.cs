/*
 * Lays out the player page for landscape and portrait, each windowed or fullscreen, and handles
 * the playback buttons, the fullscreen tap, PIN entry for tab locks and the grid of channel rows.
 * LandscapeMode and PortraitMode read IsFullscreenOn, isMovie and isNotRunTV(), apply bounds from
 * ViewHelper, set visibility and opacity, and record IsLandscape. Overlays such as chNameAndDate,
 * vpController and the sliders are shown at full or half opacity and then faded out, and a tap on
 * the video brings them back or hides them. A correct PIN either rebuilds the channel rows through
 * ArrangeChannelButtons or toggles lastTabName in lockTab and saves the list as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gestures.Helpers;
using Gestures.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Gestures.Views
{
    public partial class MainView : ContentPage
    {
        /// <summary>
        /// Fills AllChannels with the offline channels grouped by Title, mapping each non-empty
        /// title to its list of entries.
        /// </summary>
        private void LoadDemoData()
        {
            try
            {
                channelModels = Extensions.LoadOffLineData();

                // GroupBy yields one group per key, so ToDictionary meets no duplicate keys. Null
                // or empty titles are filtered out first, which also keeps a null key away from
                // ToDictionary. If channelModels is null, AllChannels becomes null.
                AllChannels = channelModels?.GroupBy(x => x.Title).Distinct().Where(a => !string.IsNullOrEmpty(a.Key))
                    .ToDictionary(x => x.Key, a => a.ToList());
            }
            catch (Exception e)
            {
                // If the load throws, AllChannels keeps its earlier value.
                ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Toggles playback based on the button's ClassId.
        /// </summary>
        private void BtnPlayStop_Clicked(object sender, EventArgs e)
        {
            // A null EventArgs always resumes, so code can call this with (null, null) to force
            // playback whatever the button shows.
            if (playPause.ClassId == "play" || e == null)
            {
                Continue();
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Moves the position slider forward by 0.01 and clamps it at 1. For example, 0.995 plus
        /// 0.01 is not below 1, so the value is set to exactly 1. The change then reaches
        /// VpDuration_ValueChanged, which seeks the player.
        /// </summary>
        private void next_clicked(object sender, EventArgs e)
        {
            if (vpDuration.Value + 0.01 < 1)
                vpDuration.Value += 0.01f;
            else
                vpDuration.Value = 1;
        }

        /// <summary>
        /// Moves the slider back by 0.01 and clamps it at 0. For example, 0.004 minus 0.01 is not
        /// above 0, so the value becomes 0.
        /// </summary>
        private void back_clicked(object sender, EventArgs e)
        {
            if (vpDuration.Value - 0.01 > 0)
                vpDuration.Value -= 0.01f;
            else
                vpDuration.Value = 0;
        }

        /// <summary>
        /// Seeks the media player to the slider value, which is treated as a float position between
        /// 0 and 1.
        /// </summary>
        private void VpDuration_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // When the player already sits at this position, it is not reassigned, so a slider
            // update that only mirrors playback does not seek again.
            if (_mediaPlayer.Position == (float) e.NewValue)
            {
                return;
            }

            _mediaPlayer.Position = (float) e.NewValue;
        }

        /// <summary>
        /// Applies the landscape bounds to the menu, list and search bar, then the fullscreen or
        /// windowed video layout. Each bound is written only when it differs from the current one.
        /// </summary>
        private void LandscapeMode()
        {
            if (AbsoluteLayout.GetLayoutBounds(menu) != ViewHelper.LandscapeLayout.Menu)
            {
                AbsoluteLayout.SetLayoutBounds(menu, ViewHelper.LandscapeLayout.Menu);
            }

            if (AbsoluteLayout.GetLayoutBounds(itemList) != ViewHelper.LandscapeLayout.ItemList)
            {
                AbsoluteLayout.SetLayoutBounds(itemList, ViewHelper.LandscapeLayout.ItemList);
            }

            if (AbsoluteLayout.GetLayoutBounds(searchBar) != ViewHelper.LandscapeLayout.Search)
            {
                AbsoluteLayout.SetLayoutBounds(searchBar, ViewHelper.LandscapeLayout.Search);
            }

            // In fullscreen both video views fill the screen and lose their margins, while the
            // controller uses the portrait controller bounds.
            if (IsFullscreenOn)
            {
                videoView.Margin =
                    vpController.Margin = new Thickness(0, 0, 0, 0);

                if (AbsoluteLayout.GetLayoutBounds(videoView) != ViewHelper.Fullscreen)
                {
                    AbsoluteLayout.SetLayoutBounds(videoView, ViewHelper.Fullscreen);
                }

                if (AbsoluteLayout.GetLayoutBounds(videoViewTabG) != ViewHelper.Fullscreen)
                {
                    AbsoluteLayout.SetLayoutBounds(videoViewTabG, ViewHelper.Fullscreen);
                }

                if (AbsoluteLayout.GetLayoutBounds(vpController) != ViewHelper.PortraitLayout.PlayerController)
                {
                    AbsoluteLayout.SetLayoutBounds(vpController, ViewHelper.PortraitLayout.PlayerController);
                }

                // This bound is set every time and requires chNameAndDate to have at least one
                // child.
                AbsoluteLayout.SetLayoutBounds(chNameAndDate.Children.First(), ViewHelper.LandscapeLayout.NameDate);

                if (landscapeImage.IsVisible)
                {
                    landscapeImage.IsVisible = false;
                }

                if (lblNotification.IsVisible)
                {
                    lblNotification.IsVisible = false;
                }


                if (!lblNotificationFullScreen.IsVisible)
                {
                    lblNotificationFullScreen.IsVisible = true;
                }


                // The side labels are made invisible and lblFncs stops taking touches, so taps
                // fall through to the video.
                cachedGifFit.Opacity = 0;
                lblFncs.Opacity = 0;
                lblFncs.InputTransparent = true;
                lblInfo.Opacity = 0;
                SetDate();
                // The name and date overlay is revealed once, at full opacity, and then faded over
                // 3000 ms. After the fade IsVisible stays true, so later calls skip this block and
                // VisibleComponents restores it instead.
                if (!chNameAndDate.IsVisible)
                {
                    chNameAndDate.IsVisible = true;
                    chNameAndDate.Opacity = 1;
                    chNameAndDate.FadeTo(0, 3000, Easing.SpringIn);
                }

                searchBar.IsVisible = false;
                // The playback controller is offered only for movies.
                if (isMovie)
                {
                    if (!vpController.IsVisible)
                    {
                        vpController.IsVisible = true;
                        vpController.Opacity = 1;
                        vpController.FadeTo(0, 3000, Easing.SpringIn);
                    }
                }

                // When isNotRunTV() is true, the tone and volume sliders appear at half opacity
                // and then fade out.
                if (isNotRunTV())
                {
                    if (!sliderTone.IsVisible)
                    {
                        sliderTone.IsVisible = true;
                        sliderTone.Opacity = 0.5;
                        sliderTone.FadeTo(0, 3000, Easing.SpringIn);
                    }

                    if (!sliderVolume.IsVisible)
                    {
                        sliderVolume.IsVisible = true;
                        sliderVolume.Opacity = 0.5;
                        sliderVolume.FadeTo(0, 3000, Easing.SpringIn);
                    }
                }
            }
            else
            {
                // Windowed landscape gives the video and controller a 7-unit margin on the left,
                // top and right, and none at the bottom.
                videoView.Margin =
                    vpController.Margin = new Thickness(7, 7, 7, 0);

                if (AbsoluteLayout.GetLayoutBounds(videoView) != ViewHelper.LandscapeLayout.Video)
                {
                    AbsoluteLayout.SetLayoutBounds(videoView, ViewHelper.LandscapeLayout.Video);
                }

                if (AbsoluteLayout.GetLayoutBounds(videoViewTabG) != ViewHelper.LandscapeLayout.Video)
                {
                    AbsoluteLayout.SetLayoutBounds(videoViewTabG, ViewHelper.LandscapeLayout.Video);
                }

                if (AbsoluteLayout.GetLayoutBounds(vpController) != ViewHelper.LandscapeLayout.PlayerController)
                {
                    AbsoluteLayout.SetLayoutBounds(vpController, ViewHelper.LandscapeLayout.PlayerController);
                }

                landscapeImage.IsVisible = true;
                lblNotification.IsVisible = true;
                lblNotificationFullScreen.IsVisible = false;
                // The windowed layout hides every fullscreen-only overlay and shows the search
                // bar, the landscape image and the info labels again.
                cachedGifCenter.Opacity = 0;

                lblFncs.Opacity = 1;
                lblInfo.Opacity = 1;
                chNameAndDate.Opacity = 0;
                vpController.Opacity = 0;

                lblFncs.InputTransparent = false;
                chNameAndDate.IsVisible = false;

                vpController.IsVisible = false;
                sliderVolume.IsVisible = false;
                sliderTone.IsVisible = false;
                searchBar.IsVisible = true;
            }

            // Both video views stay visible in landscape, windowed or fullscreen.
            videoView.IsVisible = true;
            videoViewTabG.IsVisible = true;
            // IsLandscape is set in both the windowed and the fullscreen case.
            IsLandscape = true;
        }

        /// <summary>
        /// Writes the current local time into lblDate as day/month/year and 24-hour time. If
        /// formatting throws, the label is cleared.
        /// </summary>
        private void SetDate()
        {
            try
            {
                lblDate.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            }
            catch (Exception)
            {
                lblDate.Text = "";
            }
        }

        /// <summary>
        /// Portrait counterpart of LandscapeMode. Fullscreen portrait shows the video and overlays,
        /// while windowed portrait hides the video and pauses playback.
        /// </summary>
        private void PortraitMode()
        {
            if (AbsoluteLayout.GetLayoutBounds(menu) != ViewHelper.PortraitLayout.Menu)
            {
                AbsoluteLayout.SetLayoutBounds(menu, ViewHelper.PortraitLayout.Menu);
            }

            if (AbsoluteLayout.GetLayoutBounds(itemList) != ViewHelper.PortraitLayout.ItemList)
            {
                AbsoluteLayout.SetLayoutBounds(itemList, ViewHelper.PortraitLayout.ItemList);
            }

            if (AbsoluteLayout.GetLayoutBounds(searchBar) != ViewHelper.PortraitLayout.Search)
            {
                AbsoluteLayout.SetLayoutBounds(searchBar, ViewHelper.PortraitLayout.Search);
            }

            if (IsFullscreenOn)
            {
                videoView.Margin =
                    vpController.Margin = new Thickness(0, 0, 0, 0);

                if (AbsoluteLayout.GetLayoutBounds(videoView) != ViewHelper.Fullscreen)
                {
                    AbsoluteLayout.SetLayoutBounds(videoView, ViewHelper.Fullscreen);
                }

                if (AbsoluteLayout.GetLayoutBounds(videoViewTabG) != ViewHelper.Fullscreen)
                {
                    AbsoluteLayout.SetLayoutBounds(videoViewTabG, ViewHelper.Fullscreen);
                }

                if (AbsoluteLayout.GetLayoutBounds(vpController) != ViewHelper.PortraitLayout.PlayerController)
                {
                    AbsoluteLayout.SetLayoutBounds(vpController, ViewHelper.PortraitLayout.PlayerController);
                }

                // Uses the portrait position for the name and date label. Like the landscape case,
                // it requires chNameAndDate to have a child.
                AbsoluteLayout.SetLayoutBounds(chNameAndDate.Children.First(), ViewHelper.PortraitLayout.NameDate);

                // Unlike LandscapeMode, the overlay fade and controller reveal run on every
                // fullscreen call here, not only when the overlay is hidden.
                videoView.IsVisible = true;
                videoViewTabG.IsVisible = true;
                chNameAndDate.IsVisible = true;
                chNameAndDate.Opacity = 1;
                chNameAndDate.FadeTo(0, 3000, Easing.SpringIn);
                SetDate();
                searchBar.IsVisible = false;
                lblInfo.Opacity = 0;
                if (isMovie)
                {
                    vpController.IsVisible = true;
                    vpController.Opacity = 1;
                    vpController.FadeTo(0, 3000, Easing.SpringIn);
                }

                if (isNotRunTV())
                {
                    if (!sliderTone.IsVisible)
                    {
                        sliderTone.IsVisible = true;
                        sliderTone.Opacity = 0.5;
                        sliderTone.FadeTo(0, 3000, Easing.SpringIn);
                    }

                    if (!sliderVolume.IsVisible)
                    {
                        sliderVolume.IsVisible = true;
                        sliderVolume.Opacity = 0.5;
                        sliderVolume.FadeTo(0, 3000, Easing.SpringIn);
                    }
                }
            }
            else
            {
                // Windowed portrait shows no video at all, so every player overlay is hidden.
                videoView.IsVisible = false;
                videoViewTabG.IsVisible = false;

                vpController.IsVisible = false;

                sliderVolume.IsVisible = false;
                sliderTone.IsVisible = false;
                chNameAndDate.IsVisible = false;
                chNameAndDate.Opacity = 0;
                searchBar.IsVisible = true;

                // Playback is paused only when a player exists and is playing, so a stopped or
                // missing player is left alone.
                if (videoView.MediaPlayer != null && videoView.MediaPlayer.IsPlaying)
                {
                    videoView.MediaPlayer.Pause();
                }

                // lblInfo is shown when there are no groups or fewer than 10. For example, 9
                // titles show it and 10 hide it.
                if (AllChannels == null || AllChannels.Count < 10)
                {
                    lblInfo.Opacity = 1;
                }
                else
                {
                    lblInfo.Opacity = 0;
                }
            }

            // These settings apply to both portrait cases: the menu scrolls horizontally and
            // lblFncs is hidden and stops taking touches.
            landscapeImage.IsVisible = false;
            IsLandscape = false;
            lblNotification.IsVisible = false;
            lblNotificationFullScreen.IsVisible = true;
            menu.Orientation = ScrollOrientation.Horizontal;
            lblFncs.Opacity = 0;
            lblFncs.InputTransparent = true;
        }

        /// <summary>
        /// Toggles fullscreen from a tap on the video and then re-runs the layout.
        /// </summary>
        public void VideoView_Fullscreen_Tapped_2(object sender, EventArgs e)
        {
            // Fullscreen can be entered only while a player exists and is playing. Leaving
            // fullscreen is always allowed.
            if (!IsFullscreenOn)
            {
                if (videoView.MediaPlayer == null || !videoView.MediaPlayer.IsPlaying)
                {
                    return;
                }
            }

            IsFullscreenOn = !IsFullscreenOn;

            // On leaving fullscreen the name and date overlay is hidden at once. On the first
            // entry, while isPortraitPlayed is false, the orientation is set through
            // GeneralHelper.
            if (!IsFullscreenOn)
            {
                chNameAndDate.Opacity = 0;
            }
            else if (!isPortraitPlayed)
            {
                GeneralHelper.SetOrientation(true);
            }

            // Once set, isPortraitPlayed keeps the orientation call from running on later entries.
            isPortraitPlayed = true;
            // Re-runs the page's size handling with ViewHelper's stored width and height, so the
            // layout follows the new IsFullscreenOn.
            OnSizeAllocated(ViewHelper.Width, ViewHelper.Height);
        }

        /// <summary>
        /// Handles a submitted PIN. It acts only while the PIN screen is visible.
        /// </summary>
        public void pinNummer_Completed(object sender, EventArgs e)
        {
            try
            {
                if (lblPinScreen.IsVisible)
                {
                    // The PIN screen is hidden before any check, so a second call from TextChanged
                    // or Completed for the same entry does nothing.
                    lblPinScreen.IsVisible = false;
                    lblPinScreen.FadeTo(0, 250, Easing.Linear);

                    logWrite("pinNummer entered");
                    var accept = false;
                    // With isSelectPinImage set, a correct PIN unlocks the full channel list.
                    // Without it, the PIN toggles the lock on lastTabName. The flag holds for
                    // this entry only, right PIN or wrong.
                    if (isSelectPinImage)
                    {
                        isSelectPinImage = false;
                        if (!string.IsNullOrEmpty(pinNetiptv))
                        {
                            if (pinNetiptv.Equals(pinNummer.Text))
                            {
                                lockImage.IsVisible = false;
                                openLockOneTime = false;
                                // A correct PIN hides the lock image, clears openLockOneTime and
                                // rebuilds the rows for every entry in tabChannels. When no PIN is
                                // stored, this branch does nothing.
                                ArrangeChannelButtons(tabChannels.Count);
                            }
                            else
                            {
                                DisplayAlert("Wrong Pin", "Your write wrong pin", "OK");
                            }
                        }
                    }
                    else
                    {
                        // With a stored PIN, only an exact match is accepted. Without one, any
                        // text of at least four characters is accepted and saved as the new PIN;
                        // for example "1234" is saved and "123" is refused.
                        if (!string.IsNullOrEmpty(pinNetiptv))
                        {
                            if (pinNetiptv.Equals(pinNummer.Text))
                            {
                                accept = true;
                            }
                        }
                        else if (!string.IsNullOrEmpty(pinNummer.Text) &&
                                 pinNummer.Text.Length > 3)
                        {
                            accept = true;
                            pinNetiptv = pinNummer.Text;
                            WriteFile(Extensions.PIN, pinNummer.Text);
                        }
                        else
                        {
                            // Shows the alert, clears the text and returns early. The PIN screen
                            // stays hidden.
                            DisplayAlert("Pin Error", "Please enter 4-6 size pin", "OK");
                            pinNummer.Text = "";
                            return;
                        }

                        if (accept)
                        {
                            // A tab already in lockTab is unlocked by removing it, and any other
                            // tab is locked by adding it, to a new list if there is none yet.
                            if (lockTab != null &&
                                lockTab.Contains(lastTabName))
                            {
                                lockTab.Remove(lastTabName);
                            }
                            else
                            {
                                if (lockTab == null)
                                    lockTab = new List<string>();
                                lockTab.Add(lastTabName);
                            }


                            // The lock list is saved per link list, under the LOCK key followed by
                            // linkListIndex.
                            var json = JsonConvert.SerializeObject(lockTab);
                            logWrite("json data : " + json);
                            WriteFile(Extensions.LOCK + linkListIndex, json);
                            // Runs the right-key handler with null arguments once the lock list is
                            // saved.
                            KeyListener_RightPressed(null, null);
                        }
                        else
                        {
                            DisplayAlert("Wrong Pin", "Your write wrong pin", "OK");
                        }
                    }

                    // Clearing the text fires TextChanged with an empty string, which is below the
                    // four-character threshold, so it does not submit again.
                    pinNummer.Text = "";
                }
            }
            catch (Exception err)
            {
                logWrite(err.StackTrace);
                ExceptionHandler(err);
            }
        }

        /// <summary>
        /// Shows the first rows of tabChannels, at most 40: cached rows are reused, the rest blanked.
        /// </summary>
        private void ArrangeChannelButtons(int count)
        {
            // restrictedLen = min(count, 40). For example, 55 channels gives
            // 40 and 12 channels gives 12.
            if (count <= 40)
            {
                restrictedLen = count;
            }
            else
            {
                restrictedLen = 40;
            }

            // Cached cells beyond the limit are blanked (text, colour, star,
            // ClassId) rather than dropped, so the grids can be reused.
            for (int i = restrictedLen; i < cachedChannels.Count; i++)
            {
                Grid parentStack = cachedChannels[i];
                // Each cached grid must hold the BoxView at child 0, the
                // Label at child 1 and the star Image at child 2. The
                // as-casts give null otherwise.
                Label lblName = parentStack.Children[1] as Label;
                BoxView tabSelected = parentStack.Children[0] as BoxView;
                lblName.Text = string.Empty;
                (parentStack.Children[2] as Image).Source = null;
                tabSelected.BackgroundColor = Color.Transparent;
                tabSelected.ClassId = parentStack.ClassId = string.Empty;
            }

            // Builds or refreshes one row for each index from 0 up to the limit.
            for (int i = 0; i < restrictedLen; i++)
            {
                NewChannelButton(i);
            }

            // When isNotRunTV() is true, cached rows past the limit are removed outright, in
            // addition to being blanked.
            if (isNotRunTV() && cachedChannels.Count > restrictedLen)
            {
                RemoveChannelButton(restrictedLen, cachedChannels.Count);
            }

            // After the decrement, restrictedLen holds the index of the last
            // kept row: 40 channels gives 39, 12 channels gives 11.
            restrictedLen--;

            // Scrolls the first row into view without animation. The scroll is not awaited.
            if (channels.Children.Any())
            {
                itemList.ScrollToAsync(channels.Children.First(), ScrollToPosition.MakeVisible,
                    false);
            }
        }

        /// <summary>
        /// When isNotRunTV() is false, the PIN is submitted automatically once four or more
        /// characters have been typed, with no separate confirm step.
        /// </summary>
        public void pinNummer_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!isNotRunTV())
            {
                if (pinNummer.Text.Length > 3)
                {
                    logWrite("pinNummer entered");
                    pinNummer_Completed(null, null);
                }
            }
        }

        /// <summary>
        /// A tap on the video refreshes the date, shows or hides the overlays, and hides the search
        /// bar.
        /// </summary>
        private void VideoView_Tapped_1(object sender, EventArgs e)
        {
            SetDate();
            VisibleComponents();
            HideSearchBar();
        }

        /// <summary>
        /// In fullscreen, works as a toggle for the overlays: fully faded overlays are shown again
        /// and fade over 10 seconds, while visible ones fade out within 500 ms.
        /// </summary>
        private void VisibleComponents()
        {
            logWrite("IsFullscreenOn " + IsFullscreenOn.ToString());
            logWrite("VisibleComponents");
            // Requires the first child of chNameAndDate to be a Label, because its Text is read
            // directly.
            logWrite("name : " + (chNameAndDate.Children.First() as Label).Text);
            logWrite("lbldate : " + lblDate.Text);
            if (!IsFullscreenOn)
            {
                return;
            }

            logWrite("chNameAndDate.Opacity : " + chNameAndDate.Opacity);
            logWrite("chNameAndDate.IsVisible : " + chNameAndDate.IsVisible);
            // Only an opacity of zero or less counts as hidden, so a tap during an earlier fade
            // takes the fade-out branch.
            if (chNameAndDate.Opacity <= 0)
            {
                if (isMovie)
                {
                    vpController.Opacity = 1;
                    vpController.FadeTo(0, 10000, Easing.SpringIn);
                }

                chNameAndDate.Opacity = 1;
                chNameAndDate.FadeTo(0, 10000, Easing.Linear);

                // The sliders return at half opacity, as in the layout methods, and only when
                // isNotRunTV() is true.
                if (isNotRunTV())
                {
                    sliderTone.Opacity = 0.5;
                    sliderTone.FadeTo(0, 10000, Easing.SpringIn);
                    sliderVolume.Opacity = 0.5;
                    sliderVolume.FadeTo(0, 10000, Easing.SpringIn);
                }
            }
            else
            {
                // The quick fade-out also covers vpController and the sliders when they are not in
                // use, which leaves them at opacity zero.
                vpController.FadeTo(0, 500, Easing.Linear);
                chNameAndDate.FadeTo(0, 500, Easing.SpringIn);
                sliderTone.FadeTo(0, 500, Easing.SpringIn);
                sliderVolume.FadeTo(0, 500, Easing.SpringIn);
            }
        }
    }
}
