/*
 * Each change of the entry's text rebuilds the rows and highlights the first. Keys reach the popup
 * through the static BaseKeyPress.keyPressed only while it is shown. SelectedItemIndex counts rows
 * among the filtered names, not positions in channelModels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gestures.Enums;
using Gestures.KeyPress;
using Gestures.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Gestures.Views
{
    /// <summary>
    /// The search popup: the names of the channels that contain SearchText, ignoring case. A name
    /// chosen by a tap, or by up/down and Enter on a TV, closes it with PlayFlag set.
    /// </summary>
    public class SearchView : PopupPage
    {
        private readonly IList<ChannelModel> channelModels;
        private readonly Entry searchEntry;
        private readonly StackLayout results;
        /// <summary>
        /// One recognizer is shared by all rows; the tapped row comes as sender, and its place in
        /// results gives the index.
        /// </summary>
        private TapGestureRecognizer resultGesture;
        private int focusedIndex;

        public string SearchText { get; private set; } = "";

        public int SelectedItemIndex { get; private set; } = -1;

        public bool PlayFlag { get; set; }

        public SearchView(IList<ChannelModel> channelModels)
        {
            // A null list becomes empty, so no rows are shown.
            this.channelModels = channelModels ?? new List<ChannelModel>();
            searchEntry = new Entry { Placeholder = "Search", Text = "" };
            searchEntry.TextChanged += (sender, e) =>
            {
                SearchText = e.NewTextValue ?? "";
                ShowResults();
            };
            resultGesture = new TapGestureRecognizer();
            // results is assigned on the next line; the handler reads it only on a tap, after
            // construction.
            resultGesture.Tapped += (sender, e) => Choose(results.Children.IndexOf((View)sender));
            results = new StackLayout();
            Content = new StackLayout
            {
                BackgroundColor = Color.Black,
                Padding = 20,
                Margin = new Thickness(200, 50),
                Children = { searchEntry, new ScrollView { Content = results } }
            };
            ShowResults();
        }

        private void ShowResults()
        {
            results.Children.Clear();
            // An empty SearchText matches every name, since IndexOf of "" is 0; a null Name throws
            // here.
            foreach (var model in channelModels.Where(x => x.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                var row = new Grid();
                // Focus recolours this BoxView as the highlight and expects it to be the row's
                // first child.
                row.Children.Add(new BoxView { BackgroundColor = Color.Transparent });
                row.Children.Add(new Label { Text = model.Name, TextColor = Color.White, Margin = new Thickness(5, 0) });
                row.GestureRecognizers.Add(resultGesture);
                results.Children.Add(row);
            }
            Focus(0);
        }

        private void Focus(int index)
        {
            // Returning here also keeps the modulo below from dividing by zero.
            if (results.Children.Count == 0)
            {
                return;
            }
            // Wraps one step past either end: with 5 rows, -1 gives 4 and 5 gives 0.
            focusedIndex = (index + results.Children.Count) % results.Children.Count;
            for (int i = 0; i < results.Children.Count; i++)
            {
                ((results.Children[i] as Grid).Children[0] as BoxView).BackgroundColor = i == focusedIndex ? Color.WhiteSmoke : Color.Transparent;
            }
        }

        private void Choose(int index)
        {
            SelectedItemIndex = index;
            PlayFlag = true;
            // Not awaited; closing triggers OnDisappearing, which hands the keys back to the main
            // view.
            Navigation.PopPopupAsync();
        }

        private void OnKeyPressed(KeyList keycode, char key)
        {
            // Up and Down move the highlight with wrapping; Enter with no rows, and any other
            // code, do nothing.
            if (keycode == KeyList.UpArrow)
            {
                Focus(focusedIndex - 1);
            }
            else if (keycode == KeyList.DownArrow)
            {
                Focus(focusedIndex + 1);
            }
            else if (keycode == KeyList.Enter && results.Children.Count > 0)
            {
                Choose(focusedIndex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so each showing adds exactly one
            // subscription.
            BaseKeyPress.keyPressed += OnKeyPressed;
            searchEntry.Focus();
        }

        protected override void OnDisappearing()
        {
            BaseKeyPress.keyPressed -= OnKeyPressed;
            App.View.BindKeyButtons();
            base.OnDisappearing();
        }
    }
}
