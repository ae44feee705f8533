/*
 * Handles remote-control keys and the matching on-screen taps for the main channel page. The keys
 * cover channel paging, play and fullscreen, audio and subtitle cycling, favourites, reloading,
 * switching link lists, the search popup and a long-press function menu. The handlers share page
 * state. gridIndex is the selected row in channels, lastFocusedItemGrid the focused row, and
 * lastTabName the open tab. IsFullscreenOn, IsLongPress and SearchBarIsHidden pick what a key
 * does. Each colour-button tap forwards to its key handler, so both paths run the same logic.
 * Exceptions in most handlers go to ExceptionHandler, which never rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Gestures.Helpers;
using Gestures.KeyPress;
using Gestures.Models;
using LibVLCSharp.Shared;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Gestures.Views {
	public partial class MainView : ContentPage {
		/// <summary>
		/// Moves the selection one row back, so gridIndex decreases. From row 0 or -1 it wraps to
		/// the last channel after building any missing rows. In fullscreen the newly selected
		/// channel starts playing.
		/// </summary>
		void channelUp() {
			// While the lock image is shown, the key opens the PIN prompt instead of changing
			// channel.
			if (lockImage.IsVisible) {
				pinNummerSelected();
				return;
			}

			logWrite("gridIndex " + gridIndex.ToString());
			Grid chGrid;
			if(gridIndex == -1 || gridIndex == 0) {
				if (createAllChannelButton()) {
					return;
				}
				// Wrap target is the last channel; with 120 channels gridIndex becomes 119.
				gridIndex = tabChannels.Count - 1;

				// This wraps to tabChannels.Count - 1, so it relies on every row having a child in
				// channels, which createAllChannelButton has just ensured.
				itemList.ScrollToAsync(channels.Children[gridIndex], ScrollToPosition.Start, false);
				chGrid = channels.Children[gridIndex] as Grid;
				Ch_Tapped(chGrid, null);
				ItemList_Scrolled(null, null);
			} else {
				itemList.ScrollToAsync(channels.Children[gridIndex - 1], ScrollToPosition.Start, false);
				// The pre-decrement makes the scroll target and the tapped row the same index;
				// from gridIndex 5 both use row 4.
				chGrid = channels.Children[--gridIndex] as Grid;
				Ch_Tapped(chGrid, null);
			}

			if (IsFullscreenOn) {
				// The link is recorded before OnEnterAction because KeyListener_EPressed compares
				// lastPlayUrl with the focused row to choose between starting playback and
				// toggling fullscreen.
				lastPlayUrl = lastFocusedItemGrid.ClassId;
				OnEnterAction(chGrid);
			}
		}

		/// <summary>
		/// Returns false once buttons from restrictedLen to the end exist. Returns true (the caller
		/// aborts) when isNotRunTV() is true or 300 or more buttons would be needed.
		/// </summary>
		bool createAllChannelButton () {
			// Builds buttons for rows restrictedLen..end. With restrictedLen 50 and 200 channels
			// it creates 150 buttons and returns false; at 300 or more missing rows nothing is
			// built.
			if(!isNotRunTV() && tabChannels.Count - restrictedLen < 300) {
				for (int i = restrictedLen; i < tabChannels.Count; i++) {
					NewChannelButton(i);
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Outside fullscreen this pages back by as many rows as fit in the list. With a height of
		/// 600 and rows of 60 that is 10 rows: from row 25 it moves to row 15, and from row 7
		/// nothing happens because there is no wrap.
		/// </summary>
		void KeyListener_ChannelDownPressed(object sender, EventArgs e) {
			try {
				if (IsFullscreenOn) {
					channelDown();
				} else {
					// First() throws on an empty list, and the catch below hands that to
					// ExceptionHandler.
					var ch = channels.Children.First();
					if(ch != null) {
						int ChannelCount = (int)(itemList.Height / ch.Height);

						if (gridIndex - ChannelCount < 0) {
							return;
						}

						gridIndex -= ChannelCount;
						itemList.ScrollToAsync(channels.Children[gridIndex], ScrollToPosition.Start, false);
						Ch_Tapped(channels.Children[gridIndex], null);
					}
				}
			} catch (Exception i) {
				ExceptionHandler(i);
			}
		}
		/// <summary>
		/// Outside fullscreen this pages forward by one screenful of rows and wraps to row 0 past
		/// the end. With 30 rows and a page of 10, row 25 goes to 0 and row 12 goes to 22.
		/// </summary>
		void KeyListener_ChannelUpPressed(object sender, EventArgs e) {
			try {
				if (IsFullscreenOn) {
					channelUp();
				} else {
					var ch = channels.Children.First();
					if (ch != null) {
						int ChannelCount = (int)(itemList.Height / ch.Height);
						for (int i = 0; i < ChannelCount; i++) {
							ItemList_Scrolled(null, null);
						}

						if (gridIndex + ChannelCount >= channels.Children.Count) {
							gridIndex = 0;
						} else {
							gridIndex += ChannelCount;
						}
						itemList.ScrollToAsync(channels.Children.ElementAt(gridIndex), ScrollToPosition.Start, false);
						Ch_Tapped(channels.Children.ElementAt(gridIndex), null);
					}
				}				
			} catch (Exception i) {
				ExceptionHandler(i);
			}
		}
		void KeyListener_EPressed (object sender, EventArgs e) {
			try {
				// The key is resolved in priority order: open long-press menu, then visible search
				// bar, then a search result playing, then normal play or fullscreen.
				if (IsLongPress) {
					InvisibleLongPress();
					// functionsHelperIndex 0 to 5 map to Info, Red, Green, Yellow, Blue and
					// Reload; any other value only closes the menu.
					if (functionsHelperIndex == 0) {
						Info_Tapped(null, null);
					} else if (functionsHelperIndex == 1) {
						Red_Tapped(null, null);
					} else if (functionsHelperIndex == 2) {
						Green_Tapped(null, null);
					} else if (functionsHelperIndex == 3) {
						Yellow_Tapped(null, null);
					} else if (functionsHelperIndex == 4) {
						Blue_Tapped(null, null);
					} else if (functionsHelperIndex == 5) {
						Reload_Tapped(null, null);
					}
					return;
				}
				if (!SearchBarIsHidden) {
					SearchBar_Tapped(null, null);
					// Marks that playback came from search, so the next press only toggles
					// fullscreen.
					searchResultPlaying = true;
					return;
				}

				if (searchResultPlaying) {
					VideoView_Fullscreen_Tapped_2(null, null);
					searchResultPlaying = false;
					return;
				}
				// Playback restarts when nothing has played yet, the focus moved to another link,
				// there is no player, or it is not playing. Otherwise the focused channel is
				// already playing and the key toggles fullscreen.
				if (lastPlayUrl == null || lastFocusedItemGrid.ClassId != lastPlayUrl || videoView.MediaPlayer == null || !videoView.MediaPlayer.IsPlaying) {
					lastPlayUrl = lastFocusedItemGrid.ClassId;
					OnEnterAction(lastFocusedItemGrid);

				} else {
					VideoView_Fullscreen_Tapped_2(null, null);
				}

			} catch (Exception err) {
				ExceptionHandler(err);
			}
		}
		void KeyListener_MediaPlayPause(object sender, EventArgs e) {
			// With no player yet, play/pause is ignored.
			if (videoView.MediaPlayer == null) {
				return;
			}
			if (videoView.MediaPlayer.IsPlaying) {
				Stop();
			} else {
				Continue();
			}
		}
		void KeyListener_YellowLanguage_CPressed(object sender, EventArgs e) {
			try {
				// In fullscreen this cycles the audio track; otherwise it opens the PIN prompt,
				// except on the favourites tab.
				if (IsFullscreenOn) {
					if (videoView.MediaPlayer == null || videoView.MediaPlayer.AudioTrackCount == 0) {
						return;
					}
					int id = GetExistIdLang();
					videoView.MediaPlayer.SetAudioTrack(id);
					// Shows the chosen track's name, fading it in over 5 seconds and then out over
					// 5 seconds.
					lblInfo.Text = videoView.MediaPlayer.AudioTrackDescription.Where(x => x.Id == id).FirstOrDefault().Name;
					lblInfo.FadeTo(1, 5000, Easing.Linear).ContinueWith(x => lblInfo.FadeTo(0, 5000, Easing.Linear));
					HideSearchBar();
				} else {
					if (lastTabName.Equals(Extensions.FAV)) {
						return;
					}

					lblPinScreen.IsVisible = true;
					lblPinScreen.FadeTo(1, 250, Easing.Linear);
					pinNummer.Focus();
				}


			}catch(Exception err) {
				ExceptionHandler(err);
			}
		}
		void KeyListener_BlueAllList_DPressed(object sender, EventArgs e) {
			// Toggles the all-list panel. Showing it starts a 20-second fade to zero, and once
			// opacity reaches zero the next press shows it again. InputTransparent stops the
			// hidden panel from catching taps.
			if(stackAllList.Opacity > 0) {
				stackAllList.InputTransparent = true;
				stackAllList.Opacity = 0;
			} else {
				stackAllList.Opacity = 1;
				stackAllList.FadeTo(0, 20000, Easing.Linear);
				stackAllList.InputTransparent = false;
			}
			HideSearchBar();
		}
		
		void KeyListener_GreenSubtitle_BPressed(object sender, EventArgs e) {
			try {
				// In fullscreen this cycles subtitles; otherwise it toggles the focused channel as
				// a favourite.
				if (IsFullscreenOn) {
					if (videoView.MediaPlayer == null || videoView.MediaPlayer.SpuCount == 0) {
						return;
					}
					int id = GetExistIdSpu();
					videoView.MediaPlayer.SetSpu(id);
					lblInfo.Text = videoView.MediaPlayer.SpuDescription.Where(x => x.Id == id).FirstOrDefault().Name;
					lblInfo.FadeTo(1, 5000, Easing.Linear).ContinueWith(x => lblInfo.FadeTo(0, 5000, Easing.Linear));
					HideSearchBar();
				} else {
					// The code reads the row's parts by position: child 1's ClassId is the channel
					// name, child 2 is the favourite icon, and the grid's own ClassId is the link.
					string channelName = lastFocusedItemGrid.Children[1].ClassId;
					// In the FAVORITE tab the copy is removed from favourites and the flag is
					// cleared on the channel in its source tab (favChannel.TabName).
					if (Extensions.FAV.Equals(lastTabName)) {
							
						if (channelName.Equals(Extensions.FAV)) {
							return;
						}
						// The favourites copy is removed first; TabName then leads to the same
						// channel in its source tab, whose flag decides between clearing and
						// re-adding.
						var favChannel = AllChannels[lastTabName].Find(p => p.Name == channelName);

						AllChannels[lastTabName].Remove(favChannel);

						var normalChannel = AllChannels[favChannel.TabName].Find(p => p.Name == channelName);
						var favChannels = AllChannels[Extensions.FAV];
						if (normalChannel.IsFavorite) {
							normalChannel.IsFavorite = false;
							(lastFocusedItemGrid.Children[2] as Image).Source = null;
						} else {
							normalChannel.IsFavorite = true;
							ChannelModel newChannel = new ChannelModel {
								Name = channelName,
								Title = Extensions.FAV,
								Link = lastFocusedItemGrid.ClassId,
								TabName = favChannel.TabName,
								IsFavorite = true
							};
							favChannels.Add(newChannel);
							(lastFocusedItemGrid.Children[2] as Image).Source = favImage;
						}
						// The favourites list is saved under FAV plus linkListIndex, so each link
						// list keeps its own favourites file.
						string json = JsonConvert.SerializeObject(favChannels);
						AllChannels[Extensions.FAV] = favChannels;
						logWrite("json data : " + json);
						WriteFile(Extensions.FAV + linkListIndex, json);
					} else {

						var channel = AllChannels[lastTabName].Find(p => p.Name == channelName);
						var favChannels = AllChannels[Extensions.FAV];
						if (channel.IsFavorite) {
							channel.IsFavorite = false;
							(lastFocusedItemGrid.Children[2] as Image).Source = null;
							var favChannel = AllChannels[Extensions.FAV].Find(p => p.Name == channelName);
							favChannels.Remove(favChannel);
						}else {
							channel.IsFavorite = true;
							ChannelModel newChannel = new ChannelModel {
								Name = channelName,
								Title = Extensions.FAV,
								Link = lastFocusedItemGrid.ClassId,
								TabName = channel.TabName,
								IsFavorite = true
							};
							favChannels.Add(newChannel);
							(lastFocusedItemGrid.Children[2] as Image).Source = favImage;
						}
						string json = JsonConvert.SerializeObject(favChannels);
						AllChannels[Extensions.FAV] = favChannels;
						logWrite("json data : " + json);
						WriteFile(Extensions.FAV + linkListIndex, json);
					}
					// On the favourites tab the tab is rebuilt through its top-bar entry, so a
					// removed channel disappears from the list.
					if (Extensions.FAV.Equals(lastTabName)) {
						Category_Tapped(topBar.Children[titleIndex], new EventArgs());
					}
					HideSearchBar();
				}
			}catch(Exception err) {
				ExceptionHandler(err);
			}
		}
		void KeyListener_GrayInfo_IPressed(object sender, EventArgs e) {
			// Builds the help text: each colour letter is a coloured span followed by a space and
			// its description.
			FormattedString formatTxt = new FormattedString();

			formatTxt.Spans.Add(new Span {
				Text = "CHANNEL+/CHANNEL-: switches page\n"
			});
			formatTxt.Spans.Add(new Span {
				Text = "A",
				BackgroundColor = Color.Red
			});
			formatTxt.Spans.Add(new Span {
				Text = " "
			});
			formatTxt.Spans.Add(new Span {
				Text = "Shows device mac address.\n"
			});


			formatTxt.Spans.Add(new Span {
				Text = "B",
				BackgroundColor = Color.Green
			});
			formatTxt.Spans.Add(new Span {
				Text = " "
			});
			formatTxt.Spans.Add(new Span {
				Text = "Change language in movie if any exist.\n"
			});
			formatTxt.Spans.Add(new Span {
				Text = "C",
				BackgroundColor = Color.Yellow,
				TextColor = Color.Black
			});
			formatTxt.Spans.Add(new Span {
				Text = " "
			});
			formatTxt.Spans.Add(new Span {
				Text = "Change subtitle in movie if any exist.\n"
			});
			formatTxt.Spans.Add(new Span {
				Text = "D",
				BackgroundColor = Color.Blue
			});
			formatTxt.Spans.Add(new Span {
				Text = " "
			});
			formatTxt.Spans.Add(new Span {
				Text = "Change your list\n"
			});

			lblInfo.FormattedText = formatTxt;
			LblInfoFadeOut();
			HideSearchBar();

		}
		/// <summary>
		/// Shows the reload indicator, reloads the data, then rebuilds the UI. Both steps are
		/// posted to the main thread, the reload first and then the rebuild.
		/// </summary>
		void KeyListener_Reload_ZeroPressed (object sender, EventArgs e) {
			reloadImage.IsVisible = true;
			Task.Run(() => {
				Device.BeginInvokeOnMainThread(() => {
					ReloadData();
				});
			}).ContinueWith(a => {
				Device.BeginInvokeOnMainThread(() => {
					try {
						// firstOpenFlag stays true only while SetDataToUI runs. The bars and the
						// cache are emptied first so the rebuild starts clean, and gridIndex 0
						// points at the new first row.
						firstOpenFlag = true;
						topBar.Children.Clear();
						channels.Children.Clear();
						cachedChannels.Clear();
						SetDataToUI();
						firstOpenFlag = false;
						Stop();
						videoView.MediaPlayer?.Stop();
						reloadImage.IsVisible = false;
						gridIndex = 0;
						stackAllList.Opacity = 0;

					} catch (Exception err) {
						ExceptionHandler(err);
					}

				});


			});
			HideSearchBar();
		}
		void KeyListener_RedMac_APressed(object sender, EventArgs e) {
			FormattedString formatTxt = new FormattedString();

			formatTxt.Spans.Add(new Span {
				Text = GeneralHelper.GetMacAddress() + "\n"
			});
			lblInfo.FormattedText = formatTxt;
			LblInfoFadeOut();
			HideSearchBar();
		}

		void LblInfoFadeOut () {
			lblInfo.Opacity = 1;
			lblInfo.FadeTo(0, 30000, Easing.SpringIn);
		}
		void KeyListener_GrayVersion_VPressed(object sender, EventArgs e) {
			lblInfo.Text = "2.4.0";
			LblInfoFadeOut();
			HideSearchBar();
		}
		void KeyListener_NumPressed(object sender, EventArgs e) {
		
			try {
				// The key's digit is compared with the number of links. For example, key '3' with
				// three links is accepted and selects linkListIndex 2.
				if (links.Length >= char.GetNumericValue((e as KeyPressedEventArgs).key)) {
					// Digits are 1-based on the remote but linkListIndex is 0-based.
					linkListIndex = (int)char.GetNumericValue((e as KeyPressedEventArgs).key) - 1;
					reloadImage.IsVisible = true;
					// GetLink runs on a worker thread, and the UI rebuild that follows is posted
					// back to the main thread.
					Task.Run(() => {
						GetLink();
					}).ContinueWith(a => {
						firstOpenFlag = true;
						Device.BeginInvokeOnMainThread(() => {
							topBar.Children.Clear();
							channels.Children.Clear();
							cachedChannels.Clear();
							SetDataToUI();
							firstOpenFlag = false;
							Stop();
							videoView.MediaPlayer?.Stop();
							reloadImage.IsVisible = false;
							gridIndex = 0;
							stackAllList.Opacity = 0;
						});
					});
				}
				HideSearchBar();
			} catch(Exception err) {
				ExceptionHandler(err);
			}
		}

		/// <summary>
		/// Returns the next audio track id in ascending order, wrapping to the first. With ids [-1,
		/// 1, 2] and the current track 2, index 2 plus 1 reaches the count, so -1 is returned; a
		/// current id not in the list gives IndexOf -1, so ids[0] is returned.
		/// </summary>
		int GetExistIdLang () {
			List<int> ids = videoView.MediaPlayer.AudioTrackDescription.Select(x => x.Id).OrderBy(x => x).ToList();
			int currIndex = ids.IndexOf(videoView.MediaPlayer.AudioTrack);
			if(currIndex + 1 >= ids.Count) {
				return ids.First();
			} else {
				return ids[++currIndex];
			}
		}
		/// <summary>
		/// Same stepping as GetExistIdLang, applied to subtitle ids.
		/// </summary>
		int GetExistIdSpu () {
			List<int> ids = videoView.MediaPlayer.SpuDescription.Select(x => x.Id).OrderBy(x => x).ToList();
			int currIndex = ids.IndexOf(videoView.MediaPlayer.Spu);
			if (currIndex + 1 >= ids.Count) {
				return ids.First();
			} else {
				return ids[++currIndex];
			}
		}
		/// <summary>
		/// The on-screen colour buttons reuse the key handlers so both inputs behave the same.
		/// </summary>
		void Info_Tapped (object sender, EventArgs e) {
			KeyListener_GrayInfo_IPressed(sender, e);
		}
		void Red_Tapped (object sender, EventArgs e) {
			KeyListener_RedMac_APressed(sender, e);
		}
		void Green_Tapped (object sender, EventArgs e) {
			KeyListener_GreenSubtitle_BPressed(sender, e);

		}
		void Yellow_Tapped (object sender, EventArgs e) {
			KeyListener_YellowLanguage_CPressed(sender, e);
		}
		void Blue_Tapped (object sender, EventArgs e) {
			KeyListener_BlueAllList_DPressed(sender, e);
		}
		void Reload_Tapped (object sender, EventArgs e) {
			KeyListener_Reload_ZeroPressed(sender, e);
		}
		void AllListTab_Tapped (object sender, EventArgs e) {
			// The label's ClassId starts with the digit of its link list, which is passed on as if
			// that key were pressed.
			Label label = sender as Label;
			KeyListener_NumPressed(sender, new KeyPressedEventArgs { key = label.ClassId[0] });
		}

		/// <summary>
		/// Opens search as a popup over the page, with playback stopped. Key bindings are removed
		/// while it is open, and its Disappearing event runs OnAppearing again when it closes.
		/// </summary>
		void SearchBar_Tapped (object sender, EventArgs e) {
			try {
				ShowSearchBar();
				searchView = new SearchView(channelModels);
				UnbindKeyButtons();
				searchView.Disappearing += (object objSender, EventArgs eventE) => {
					OnAppearing();
				};
				searchView.PlayFlag = false;
				videoView.MediaPlayer?.Stop();
				Navigation.PushPopupAsync(searchView);
			} catch (Exception err) {
				ExceptionHandler(err);
			}
		}
		/// <summary>
		/// Showing doubles the width and hiding halves it. The SearchBarIsHidden guard keeps the
		/// two paired so the width does not drift.
		/// </summary>
		public void ShowSearchBar () {
			if (!SearchBarIsHidden) {
				return;
			}
			// Showing doubles the width and hiding halves it. The SearchBarIsHidden guard keeps the
			// two paired so the width does not drift.
			searchBar.LayoutTo(new Rectangle(0, 0, searchBar.Width * 2, searchBar.Bounds.Height), 100, Easing.Linear);
			searchBar.Opacity = 1;
			SearchBarIsHidden = false;
		}
		public void HideSearchBar () {
			if (SearchBarIsHidden) {
				return;
			}
			searchBar.Opacity = 0.9;
			searchBar.LayoutTo(new Rectangle(0, 0, searchBar.Width / 2, searchBar.Bounds.Height), 100, Easing.Linear);
			SearchBarIsHidden = true;
		}
		/// <summary>
		/// In debug the stack trace is logged; otherwise the exception is mailed over SMTP. Any
		/// failure while reporting is swallowed, so callers' catch blocks never throw again.
		/// </summary>
		public void ExceptionHandler (Exception ex) {
			try {
				if (isDebug) {
					logWrite(ex.StackTrace);
				} else {
					using MailMessage msg = new MailMessage();
					using SmtpClient smtpServer = new SmtpClient("smtp.gmail.com");

					msg.From = new MailAddress("error.reports@mail.example");
					msg.To.Add("error.reports@mail.example");
					msg.Subject = "Net IpTV Error : " + ex.Message;
					msg.Body = ex.ToString();

					smtpServer.Port = 587;
					smtpServer.EnableSsl = true;
					smtpServer.UseDefaultCredentials = false;
					smtpServer.Credentials = new System.Net.NetworkCredential("error.reports@mail.example", "<SMTP_PASSWORD>");

					smtpServer.Send(msg);
				}
			} catch (Exception) {
			}
		}

		void MainKeyListener_DpadLongPressed (object sender, EventArgs e) {
			// A long press toggles the function menu. While it is open IsLongPress is set, so the
			// next E key runs the highlighted function.
			if (!lblFncLongPress.IsVisible) {
				IsLongPress = true;
				lblFncLongPress.IsVisible = true;
				lblFncLongPress.FadeTo(1, 250, Easing.Linear);
				lblFncLongPress.InputTransparent = true;
			} else {
				InvisibleLongPress();
			}

		}

		void InvisibleLongPress () {
			IsLongPress = false;
			lblFncLongPress.IsVisible = false;
			lblFncLongPress.FadeTo(0, 250, Easing.Linear);
			lblFncLongPress.InputTransparent = false;
		}
		/// <summary>
		/// Highlights the last span of the menu entry at functionsHelperIndex. SetPrevOnFncHelper
		/// clears that same index, so it belongs before the index changes and this call after.
		/// </summary>
		void SetCurrentOnFncHelper () {
			Label currentNoHelper = lblFncLongPress.Children[functionsHelperIndex] as Label;
			currentNoHelper.FormattedText.Spans.Last().BackgroundColor = Color.Black;
			currentNoHelper.FormattedText.Spans.Last().TextColor = Color.White;
		}
		void SetPrevOnFncHelper () {
			Label prevNoHelper = lblFncLongPress.Children[functionsHelperIndex] as Label;
			prevNoHelper.FormattedText.Spans.Last().BackgroundColor = Color.Transparent;
			prevNoHelper.FormattedText.Spans.Last().TextColor = Color.Black;
		}
		/// <summary>
		/// Output is written only when isDebug is set.
		/// </summary>
		public void logWrite(string mesg) {
			if (isDebug) {
				Console.Write("NETIPTV : ");
				Console.WriteLine(mesg);
			}
		}

		void lockImage_Clicked(object sender, EventArgs e) {
			pinNummerSelected();
		}

		void pinNummerSelected () {
			lblPinScreen.IsVisible = true;
			lblPinScreen.FadeTo(1, 250, Easing.Linear);
			pinNummer.Focus();
			// isSelectPinImage records that the PIN prompt came from the lock; the yellow-key path
			// does not set it.
			isSelectPinImage = true;
		}

		void SliderVolume_ValueChanged(object sender, ValueChangedEventArgs e) {
			try {
				// The slider's double value is narrowed to float for the helper; failures go to
				// ExceptionHandler.
				GeneralHelper.SetVolume((float)e.NewValue);
			}catch(Exception ex) {
				ExceptionHandler(ex);
			}
		}

		void SliderTone_ValueChanged(object sender, ValueChangedEventArgs e) {
			try {
				GeneralHelper.SetBrightness((float)e.NewValue);
			} catch (Exception ex) {
				ExceptionHandler(ex);
			}
		}
	}
}
