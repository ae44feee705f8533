/*
 * Feeds small M3U strings to the Extensions playlist parsers and checks the ChannelModel lists
 * they return. The first model is a favourites placeholder whose SequenceNumber holds the list
 * link. Attribute playlists take categories from group-title, and plain playlists are sorted by
 * name keywords or by header rows. Saved favourites are copied into the favourite tab. Where a
 * parser must accept both kinds of line ending, the same data runs once with \n and once with
 * \r\n.
 */
using System.Collections.Generic;
using System.Linq;
using Gestures;
using Gestures.Models;
using Xunit;

namespace Gestures.Tests
{
    /// <summary>The playlist parsers: each layout ToChannels detects, header rows, saved favourites.</summary>
    public class ExtensionsTests
    {
        const string Link = "http://lists.test/a.m3u";

        /// <summary>
        /// Builds saved favourites in the shape the parsers receive them: Title is FAV and TabName
        /// is the tab they came from.
        /// </summary>
        static List<ChannelModel> Favourites(params (string tab, string name)[] items) =>
            items.Select(i => new ChannelModel { Name = i.name, TabName = i.tab, Title = Extensions.FAV }).ToList();

        [Fact]
        public void FailureTextGivesNullFromEveryParser()
        {
            // Given ERR_MSG as playlist text, every parser, including ToChannelsDemo which takes
            // no link, must return null rather than a list.
            Assert.Null(Extensions.ERR_MSG.ToChannels(Link, null));
            Assert.Null(Extensions.ERR_MSG.ToChannelsDemo());
            Assert.Null(Extensions.ERR_MSG.ToChannelsNormal(Link, null));
            Assert.Null(Extensions.ERR_MSG.ToChannelsPlus(Link, null));
        }

        [Fact]
        public void GroupTitleSelectsTheAttributeLayout()
        {
            // The quoted tvg-name holds a comma, so the name must come from the attribute and the
            // trailing "ignored" must not be used. The second entry has no tvg-name, so its name
            // comes from the text after the comma.
            var data = "#EXTM3U\n#EXTINF:-1 tvg-name=\"News, One\" group-title=\"News\",ignored\nhttp://v.test/1\n" +
                       "#EXTINF:-1 group-title=\"Kids\",Cartoons\nhttp://v.test/2\n";
            foreach (var models in new[] { data.ToChannels(Link, null), data.Replace("\n", "\r\n").ToChannels(Link, null) })
            {
                // models[0] is the placeholder; its SequenceNumber carries the playlist link.
                var fav = models[0];
                Assert.Equal((Extensions.FAV, Link), (fav.Title, fav.SequenceNumber));
                // The group-title value is checked through Title on the first entry and through
                // TabName on the second.
                Assert.Contains(models, m => m.Name == "News, One" && m.Title == "News" && m.Link == "http://v.test/1");
                Assert.Contains(models, m => m.Name == "Cartoons" && m.TabName == "Kids" && m.Link == "http://v.test/2");
            }
        }

        [Fact]
        public void PlainEntriesAreSortedIntoCategoriesByName()
        {
            // Each entry tests one rule the assertions expect: NBA gives SPORTS, Radio gives
            // RADIO, the S01E02 code gives SERIES, and the /movie/ link path gives MOVIE although
            // "Heat" has no keyword. Anything else gives LIVE.
            var data = "#EXTM3U\n#EXTINF:-1 tvg-id=\"x\",NBA Finals\nhttp://v.test/1\n#EXTINF:-1,Radio Jazz\nhttp://v.test/2\n" +
                       "#EXTINF:-1,Show S01E02\nhttp://v.test/3\n#EXTINF:-1,Heat\nhttp://v.test/movie/4\n#EXTINF:-1,News 24\nhttp://v.test/5\n";
            // Skip(1) drops the placeholder. ToDictionary throws on repeated keys, so every name
            // here is distinct.
            var byName = data.ToChannels(Link, null).Skip(1).ToDictionary(m => m.Name, m => m.Title);

            Assert.Equal("SPORTS", byName["NBA Finals"]);
            Assert.Equal("RADIO", byName["Radio Jazz"]);
            Assert.Equal("SERIES", byName["Show S01E02"]);
            Assert.Equal("MOVIE", byName["Heat"]);
            Assert.Equal("LIVE", byName["News 24"]);
        }

        [Fact]
        public void HeaderRowsNameTheCategoryOfTheRowsBelow()
        {
            // A name wrapped in asterisks is a header row. It becomes a model named Sports with
            // title Sports, and the rows after it take that title. "Early" comes before any header
            // and gets Live.
            var data = "#EXTM3U\r\n#EXTINF:-1,Early\r\nhttp://v.test/0\r\n#EXTINF:-1,*** Sports ***\r\nhttp://v.test/h\r\n" +
                       "#EXTINF:-1,Match A\r\nhttp://v.test/a\r\n#EXTINF:-1,Sky-Sports-News\r\nhttp://v.test/s\r\n";
            foreach (var models in new[] { data.ToChannels(Link, null), data.Replace("\r", "").ToChannels(Link, null) })
            {
                Assert.Contains(models, m => m.Name == "Early" && m.Title == "Live" && m.Link == "http://v.test/0");
                Assert.Contains(models, m => m.Name == "Sports" && m.Title == "Sports");
                Assert.Contains(models, m => m.Name == "Match A" && m.Title == "Sports" && m.Link == "http://v.test/a");
                Assert.Contains(models, m => m.Name == "Sky-Sports-News" && m.Title == "Sports" && m.Link == "http://v.test/s");
            }
        }

        [Fact]
        public void OfflineDemoLinksEndWithTheirLine()
        {
            // Each offline link must be one whole http URL with no whitespace, so no carriage
            // return or following line may stick to it.
            Assert.All(Extensions.LoadOffLineData(), m => Assert.Matches("^http://\\S+$", m.Link));
        }

        [Fact]
        public void SavedFavouritesAreMatchedByTabAndName()
        {
            var data = "#EXTINF:-1,Radio Jazz\nhttp://v.test/2\n#EXTINF:-1,Radio Pop\nhttp://v.test/3\n";

            // With a single saved favourite no FAV copy of Radio Jazz is expected.
            var one = data.ToChannelsNormal(Link, Favourites(("RADIO", "Radio Jazz")));
            Assert.DoesNotContain(one, m => m.Title == Extensions.FAV && m.Name == "Radio Jazz");

            // With two saved favourites, only the one whose tab and name both match an entry is
            // copied; ("LIVE", "Radio Pop") is not.
            var two = data.ToChannelsNormal(Link, Favourites(("RADIO", "Radio Jazz"), ("LIVE", "Radio Pop")));
            // Name != FAV leaves out the placeholder row.
            var copies = two.Where(m => m.Title == Extensions.FAV && m.Name != Extensions.FAV).ToList();
            Assert.Equal(new[] { "Radio Jazz" }, copies.Select(m => m.Name));
            Assert.Equal("RADIO", copies[0].TabName);
            // The channel's own row in its category is also flagged IsFavorite.
            Assert.True(two.Single(m => m.Title == "RADIO" && m.Name == "Radio Jazz").IsFavorite);
        }
    }
}
