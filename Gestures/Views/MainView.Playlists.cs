/*
 * Loads the channel playlists for the main page and shows licence and list messages. GetListData
 * sends the device MAC address to the server and gets back a licence expiry date and a
 * newline-separated list of playlist URLs. ReloadData (or GetLink for the current index) downloads
 * the playlist at linkListIndex and parses it with a demo, "m3u_plus" or plain parser. It groups
 * the channels by Title into AllChannels and records the outcome in loadState. Per-list favorite
 * and lock files and a shared pin file are read from local storage before parsing. SetDataToUI
 * must run after a load, because it builds the category bar from AllChannels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gestures.Enums;
using Gestures.Helpers;
using Gestures.Models;
using Gestures.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Gestures.Views
{
    public partial class MainView : ContentPage
    {
        /// <summary>
        /// Full reload: fetches the server data, loads the first playlist, rebuilds the list
        /// selector and picks the info message. Every exception ends in ExceptionHandler, so a
        /// failed reload can leave the earlier channels in place.
        /// </summary>
        public void ReloadData()
        {
            try
            {
                // A reload always starts again from the first playlist, whichever list was
                // selected before.
                linkListIndex = 0;
                GetListData();

                // When the first entry equals Extensions.ERR_MSG, no playlist is loaded and only
                // the search bar is hidden.
                if (links.FirstOrDefault() != Extensions.ERR_MSG)
                {
                    // If GetListData could not parse the expiry date, licenceDate is
                    // DateTime.MinValue and this goes to the expired branch. If the server
                    // returned nothing, licenceDate keeps its earlier value.
                    if (licenceDate >= DateTime.Now)
                    {


                        // Downloads the raw playlist text for the selected entry.
                        var Link = HttpClientHelper.Get(links[linkListIndex]);




                        // Favorites, pin and lock data are read before parsing because the
                        // favorite list is passed into the parsers. Only the favorite list is
                        // returned; the other two set fields.
                        var favoriteList = getFavoriteFile();
                        getPinFile();
                        getLockFile();


                        // An empty download, the demo address itself or the error marker all fall
                        // back to the demo playlist, and the state records that no real link was
                        // found.
                        if (Link == string.Empty || Link == "http://tvlists.example/demo.m3u" || Link == Extensions.ERR_MSG)
                        {


                            Link = HttpClientHelper.Get("http://tvlists.example/demo.m3u");
                            channelModels = Extensions.ToChannelsDemo(Link);
                            // Channels are grouped by Title, and groups with a null or empty title
                            // are dropped. For example, titles News, News, Sports and "" give
                            // {News: 2 channels, Sports: 1}. If the parser returns null,
                            // AllChannels becomes null through the null-conditional operator, and
                            // SetDataToUI handles that case.
                            AllChannels = channelModels?.GroupBy(x => x.Title).Distinct()
                                        .Where(a => !string.IsNullOrEmpty(a.Key)).ToDictionary(x => x.Key,
                                            a => a.ToList());
                            loadState = LoadState.LinkNotFound;


                        }
                        else if (links[linkListIndex].Contains("m3u_plus"))
                        {
                            channelModels = Extensions.ToChannelsPlus(Link, links[linkListIndex], favoriteList);
                            AllChannels = channelModels?.GroupBy(x => x.Title).Distinct()
                                        .Where(a => !string.IsNullOrEmpty(a.Key)).ToDictionary(x => x.Key,
                                            a => a.ToList());
                            loadState = LoadState.PlusLoaded;


                        }
                        else
                        {
                            channelModels = Extensions.ToChannels(Link, links[linkListIndex], favoriteList);
                            AllChannels = channelModels?.GroupBy(x => x.Title).Distinct()
                                        .Where(a => !string.IsNullOrEmpty(a.Key)).ToDictionary(x => x.Key,
                                            a => a.ToList());
                            loadState = LoadState.OthersLoaded;
                        }



                        // The selector labels are rebuilt only on this in-licence path; the
                        // expired branch leaves them unchanged.
                        ArrangeAllList();
                        // A single demo-address entry means GetListData had no usable server data.
                        // This overrides the state set by the parse above with LinkNotFound.
                        if (links.Length == 1 && links[0] == "http://tvlists.example/demo.m3u")
                        {
                            // diffDays is the number of days until expiry. For example, an expiry
                            // 3 days away gives 3, so InLicence shows the trial and payment text.
                            // At 8 or more, the shorter list-error text is shown.
                            if (diffDays < 8)
                            {
                                InLicence();
                            }
                            else
                            {
                                InLicenceErrorList();
                            }

                            loadState = LoadState.LinkNotFound;
                        }
                        else
                        {
                            // A real list loaded, so the info label is hidden.
                            RemoveErrorMessage();
                        }

                    }





                    else
                    {
                        {
                            // The licence has expired, so only the demo playlist is parsed and the
                            // expired message is shown, whatever the server list holds.
                            var Link = HttpClientHelper.Get("http://tvlists.example/demo.m3u");
                            channelModels = Extensions.ToChannelsDemo(Link);
                            AllChannels = channelModels?.GroupBy(x => x.Title).Distinct()
                                        .Where(a => !string.IsNullOrEmpty(a.Key)).ToDictionary(x => x.Key,
                                            a => a.ToList());

                            OutLicence();
                            loadState = LoadState.LicenceOut;
                        }



                    }

                }


                // The search bar is hidden after every reload attempt that does not throw,
                // including the ERR_MSG case.
                SearchBarIsHidden = true;


            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }


        /// <summary>
        /// Fills links, licenceDate and diffDays from the server. After this method links is always
        /// assigned, because both the fallback branch and the catch set it.
        /// </summary>
        private void GetListData()
        {
            try
            {
                var token = HttpClientHelper.Token("token");
                // The MAC address is the key the server uses to find this device's playlists and
                // licence.
                var response = HttpClientHelper.Get("getMacData/" + GeneralHelper.GetMacAddress());
                // The server can answer with the demo address instead of JSON, and that answer is
                // treated the same as no data.
                if (!string.IsNullOrEmpty(response) && !response.Equals("http://tvlists.example/demo.m3u"))
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<WebsiteData>(response);
                    // Reset first so that a failed TryParse leaves MinValue, which ReloadData then
                    // treats as expired.
                    licenceDate = DateTime.MinValue;
                    DateTime.TryParse(data.expireDate, out licenceDate);
                    // diffDays is negative once the date has passed. For example, an expiry 10
                    // days ago gives about -10.
                    var a = licenceDate.Subtract(DateTime.Now);
                    diffDays = a.TotalDays;
                    // Each line of urlList is one playlist, and its position becomes the
                    // linkListIndex used for file names. A trailing newline produces an empty last
                    // entry.
                    links = data.urlList.Split('\n');
                }
                else
                {
                    // This single-element array holding the demo address is what ReloadData later
                    // detects as "no list".
                    links = "http://tvlists.example/demo.m3u".Split('\n');
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
                // Malformed JSON or a null result from the server also falls back to the demo
                // entry.
                links = "http://tvlists.example/demo.m3u".Split('\n');
            }
        }

        /// <summary>
        /// Returns the saved favorites for the current list, or null. ReadFile is outside the try,
        /// so an exception it throws reaches the caller's handler.
        /// </summary>
        private List<Gestures.Models.ChannelModel> getFavoriteFile()
        {
            // Favorites are stored per list index. For example, index 2 reads Extensions.FAV
            // followed by "2".
            var all_favorite_file = ReadFile(Extensions.FAV + linkListIndex);
            try
            {
                if (!string.IsNullOrEmpty(all_favorite_file))
                {
                    var favoritelist_temp = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Gestures.Models.ChannelModel>>(all_favorite_file);
                    // The saved favorites are used only when the first entry's SequenceNumber
                    // equals the current playlist URL, which ties them to the URL they were saved
                    // with. An empty saved list throws on [0], so the catch returns null.
                    if (links[linkListIndex].Equals(favoritelist_temp[0].SequenceNumber))
                    {
                        return favoritelist_temp;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }

            return null;
        }

        /// <summary>
        /// Loads lockTab for the current list index. An empty file or a parse failure gives an
        /// empty list.
        /// </summary>
        private void getLockFile()
        {
            var all_lock_file = ReadFile(Extensions.LOCK + linkListIndex);
            try
            {
                if (!string.IsNullOrEmpty(all_lock_file))
                {
                    // If the file content deserializes to null, lockTab is set to null and the
                    // method returns early.
                    lockTab = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(all_lock_file);
                    return;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }

            lockTab = new List<string>();
        }

        /// <summary>
        /// Hides the info label by clearing its text and setting opacity to zero; the label stays
        /// in the layout.
        /// </summary>
        private void RemoveErrorMessage()
        {
            lblInfo.FormattedText = "";
            lblInfo.BackgroundColor = Color.Transparent;
            lblInfo.Opacity = 0;
        }

        /// <summary>
        /// Message for the in-licence case when fewer than 8 days remain. Blank spans at half size
        /// act as spacers, the MAC address is 1.1 times larger so it stands out, and the notes are
        /// 0.8 times the size. All sizes are relative to lblInfo.FontSize.
        /// </summary>
        private void InLicence()
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span
            {
                Text = "Use the following TV MAC address to upload your playlist\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "and to pay for the application\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "http://tvlists.example/upload\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "http://tvlists.example/payment\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "\n",
                FontSize = lblInfo.FontSize * 0.5
            });
            formattedString.Spans.Add(new Span
            {
                Text = GeneralHelper.GetMacAddress() + "\n",
                FontSize = lblInfo.FontSize * 1.1
            });

            formattedString.Spans.Add(new Span
            {
                Text = "\n",
                FontSize = lblInfo.FontSize * 0.5
            });
            formattedString.Spans.Add(new Span
            {
                Text = "Limited test period are 7 days.\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "For activation pay 5,79€ with Paypal or Credit Card on website.\n",
                FontSize = lblInfo.FontSize * 0.8
            });

            formattedString.Spans.Add(new Span
            {
                Text = "StreamBox application does not include any channels and no information will be\n",
                FontSize = lblInfo.FontSize * 0.8
            });
            formattedString.Spans.Add(new Span
            {
                Text = "provided about where you can get channels or channel packages\n",
                FontSize = lblInfo.FontSize * 0.8
            });
            lblInfo.FormattedText = formattedString;
            lblInfo.BackgroundColor = Color.Transparent;
            lblInfo.Opacity = 1;
        }

        /// <summary>
        /// Message for a missing or unusable list when diffDays is 8 or more. It has the same
        /// layout as InLicence but no payment lines and no trial-period note.
        /// </summary>
        private void InLicenceErrorList()
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span
            {
                Text = "You don't have a list or your list is wrong\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "Use the following TV MAC address to upload your playlist.\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "http://tvlists.example/upload\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "\n",
                FontSize = lblInfo.FontSize * 0.5
            });
            formattedString.Spans.Add(new Span
            {
                Text = GeneralHelper.GetMacAddress() + "\n",
                FontSize = lblInfo.FontSize * 1.1
            });

            formattedString.Spans.Add(new Span
            {
                Text = "\n",
                FontSize = lblInfo.FontSize * 0.5
            });
            formattedString.Spans.Add(new Span
            {
                Text = "StreamBox application does not include any channels and no information will be\n",
                FontSize = lblInfo.FontSize * 0.8
            });
            formattedString.Spans.Add(new Span
            {
                Text = "provided about where you can get channels or channel packages\n",
                FontSize = lblInfo.FontSize * 0.8
            });

            lblInfo.FormattedText = formattedString;
            lblInfo.BackgroundColor = Color.Transparent;
            lblInfo.Opacity = 1;
        }

        /// <summary>
        /// Message for an expired licence. It matches InLicence except that the trial note says the
        /// test period has finished.
        /// </summary>
        private void OutLicence()
        {
            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span
            {
                Text = "Use the following TV MAC address to upload your playlist\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "and to pay for the application\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "http://tvlists.example/upload\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "http://tvlists.example/payment\n"
            });
            formattedString.Spans.Add(new Span
            {
                Text = "\n",
                FontSize = lblInfo.FontSize * 0.5
            });
            formattedString.Spans.Add(new Span
            {
                Text = GeneralHelper.GetMacAddress() + "\n",
                FontSize = lblInfo.FontSize * 1.1
            });

            formattedString.Spans.Add(new Span
            {
                Text = "\n",
                FontSize = lblInfo.FontSize * 0.5
            });
            formattedString.Spans.Add(new Span
            {
                Text = "Limited test period finished\n",
                FontSize = lblInfo.FontSize * 0.8
            });
            formattedString.Spans.Add(new Span
            {
                Text = "For activation pay 5,79€ with Paypal or Credit Card on website.\n",
                FontSize = lblInfo.FontSize * 0.8
            });
            formattedString.Spans.Add(new Span
            {
                Text = "StreamBox application does not include any channels and no information will be\n",
                FontSize = lblInfo.FontSize * 0.8
            });
            formattedString.Spans.Add(new Span
            {
                Text = "provided about where you can get channels or channel packages\n",
                FontSize = lblInfo.FontSize * 0.8
            });
            lblInfo.FormattedText = formattedString;
            lblInfo.BackgroundColor = Color.Transparent;
            lblInfo.Opacity = 1;
        }



        /// <summary>
        /// Loads the playlist at the current linkListIndex without checking the licence, rebuilding
        /// the selector or changing the message. A caller switching lists sets linkListIndex first;
        /// an index out of range is caught and sent to ExceptionHandler.
        /// </summary>
        public void GetLink()
        {
            try
            {
                var Link = HttpClientHelper.Get(links[linkListIndex]);
                var favoriteList = getFavoriteFile();
                getLockFile();
                getPinFile();


                // The fallback and parser choice here follow the same rules as in ReloadData, so
                // the two blocks must be kept in step.
                if (Link == string.Empty || Link == "http://tvlists.example/demo.m3u" || Link == Extensions.ERR_MSG)
                {
                    Link = HttpClientHelper.Get("http://tvlists.example/demo.m3u");
                    channelModels = Extensions.ToChannelsDemo(Link);
                    AllChannels = channelModels?.GroupBy(x => x.Title).Distinct()
                                        .Where(a => !string.IsNullOrEmpty(a.Key)).ToDictionary(x => x.Key,
                                            a => a.ToList());
                    loadState = LoadState.LinkNotFound;
                }
                else if (links[linkListIndex].Contains("m3u_plus"))
                {
                    channelModels = Extensions.ToChannelsPlus(Link, links[linkListIndex], favoriteList);
                    AllChannels = channelModels?.GroupBy(x => x.Title).Distinct()
                                        .Where(a => !string.IsNullOrEmpty(a.Key)).ToDictionary(x => x.Key,
                                            a => a.ToList());
                    loadState = LoadState.PlusLoaded;
                }
       
                else
                {
                    channelModels = Extensions.ToChannels(Link, links[linkListIndex], favoriteList);
                    AllChannels = channelModels?.GroupBy(x => x.Title).Distinct()
                                        .Where(a => !string.IsNullOrEmpty(a.Key)).ToDictionary(x => x.Key,
                                            a => a.ToList());
                    loadState = LoadState.OthersLoaded;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Reads the single PIN file, which is shared by all lists rather than stored per index.
        /// </summary>
        private void getPinFile()
        {
            try
            {
                pinNetiptv = ReadFile(Extensions.PIN);
                // Any exception from reading or trimming, including a null read result, leaves the
                // PIN as an empty string.
                pinNetiptv = pinNetiptv.Trim();
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
                pinNetiptv = "";
            }

        }



        /// <summary>
        /// Rebuilds the list-selector row: a leading caption, then one numbered label per playlist.
        /// </summary>
        public void ArrangeAllList()
        {
            stackAllList.Children.Clear();
            // InputTransparent lets taps on the caption pass through to the views behind it.
            stackAllList.Children.Add(new Label
            {

                Text = "Press Key Load List ",
                TextColor = Color.White,
                InputTransparent = true


            });
            // Labels are numbered from 1, and ClassId holds the same number as text. For example,
            // three links give "1 - ", "2 - " and "3"; the last label has no separator.
            for (int i = 0; i < links.Length; i++)
            {
                Label label = new Label
                {
                    ClassId = ((i + 1).ToString()),
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.NoWrap,

                };
                if (i == links.Length - 1)
                {
                    label.Text = ((i + 1).ToString());
                }
                else { label.Text = (i + 1) + " - "; }

                // The same AllListTab recognizer instance is attached to every label.
                label.GestureRecognizers.Add(AllListTab);

                stackAllList.Children.Add(label);
            }



        }


        /// <summary>
        /// Shows the message for a missing list using the same diffDays threshold as ReloadData.
        /// </summary>
        private void UrlIsNotFound()
        {
            if (diffDays < 8)
            {
                InLicence();
            }
            else
            {
                InLicenceErrorList();
            }
        }

        /// <summary>
        /// Builds the category bar from AllChannels, with one tappable grid per title group in
        /// dictionary order.
        /// </summary>
        public void SetDataToUI()
        {
            try
            {
                // With no channels, the message is shown and LoadDemoData is called. The loop
                // below reads AllChannels, so an exception there still goes to ExceptionHandler.
                if (AllChannels == null)
                {
                    UrlIsNotFound();
                    LoadDemoData();
                }


                topBar.Children.Clear();

                for (int i = 0; i < AllChannels.Keys.Count; i++)
                {
                    var item = AllChannels.ElementAt(i);
                    // The auto-width single column makes each cell as wide as its label.
                    var gridLayout = new Grid()
                    {
                        Padding = 5,
                        IsTabStop = false,
                        TabIndex = -1,
                        ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) }
                    }
                    };

                    // The box and the label share cell (0,0). The box is added first, so it sits
                    // behind the text and acts as the rounded highlight.
                    var boxView = new BoxView()
                    {

                        CornerRadius = 4,
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                        HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                        IsTabStop = false,
                        TabIndex = -1
                    };

                    var label1 = new Label()
                    {
                        Text = item.Key,
                        VerticalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                        HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, false),
                        TextColor = Color.White,
                        Margin = new Thickness(5, 0, 5, 0),
                        LineBreakMode = LineBreakMode.NoWrap,
                        IsTabStop = false,
                        TabIndex = -1
                    };


                    // The first category starts highlighted, with a light box and gray text.
                    if (i == 0)
                    {
                        boxView.BackgroundColor = Color.WhiteSmoke;
                        label1.TextColor = Color.Gray;


                    }

                    gridLayout.Children.Add(boxView, 0, 0);
                    gridLayout.Children.Add(label1, 0, 0);



                    // All category cells share one CategoryGesture instance.
                    gridLayout.GestureRecognizers.Add(this.CategoryGesture);

                    try
                    {
                        // If adding a cell fails, that category is skipped and the loop continues.
                        topBar.Children.Add(gridLayout);
                    }
                    catch
                    {

                    }



                }
                // On the first build only, a tap on the first category is simulated to select it.
                // The flag is cleared even when the bar is empty.
                if (firstOpenFlag)
                {
                    if (topBar.Children.Any())
                    {
                        Category_Tapped(topBar.Children.First(), null);
                    }
                    firstOpenFlag = false;
                }

                // The message for a missing link is shown again after the bar is rebuilt.
                if (loadState == LoadState.LinkNotFound)
                {
                    UrlIsNotFound();
                }

            }
            catch (Exception e)
            {
                ExceptionHandler(e);
            }
        }
    }
}
