/*
 * Turns the text of an M3U playlist into a flat list of ChannelModel entries for display.
 * ToChannels looks at the text and picks one of three parsers: one reads attributes (group-title),
 * one reads header lines of *, -, = or # that mark categories, and one guesses the category from
 * the channel name. Each parser splits the text on "#EXTINF", starts its result with a placeholder
 * favourite entry from addFavorite, and skips chunks it cannot parse. A channel found in favList
 * (grouped by TabName, matched on Title and Name) is marked favourite and is also added again
 * under the FAV title, just before itself. LoadOffLineData sends a built-in sample through the
 * demo parser.
 */
using Gestures.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gestures
{
    public static class Extensions
    {
        /// <summary>
        /// Splitting on this marker gives one chunk per entry. The text before the first marker,
        /// usually the "#EXTM3U" header, becomes a chunk that the parsers skip.
        /// </summary>
        public const string EXTINF = "#EXTINF";
        /// <summary>
        /// Title and TabName of the placeholder entry, and Title of the extra copy made for each
        /// favourite channel.
        /// </summary>
        public const string FAV = "FAVORITE";
        public const string LOCK = "LOCKED";
        public const string PIN = "NETIPTVPIN";
        
        public const string MAC_APP = "MACAPP";
        public const string M3U_TEXT = "EXTM3U\n";
        public const string M3U_TEXT2 = "EXTM3U";
        /// <summary>
        /// Every public parser returns null, not an empty list, when the whole input equals this
        /// text exactly.
        /// </summary>
        public const string ERR_MSG = "Connection Failure";

        public const int EXTINF_SKIPPER = 7;
        public const int TVGID_SKIPPER = 8;
        public const int TVGNAME_SKIPPER = 9;
        public const int TVGLOGO_SKIPPER = 9;
        public const int GROUP_TITLE_SKIPPER = 12;
        public const int NAME2_SKIPPER = 1;
        public const int LINK_SKIPPER = 2;

        #region [MAIN METHODS ]
        
        /// <summary>
        /// Picks the parser by content. Text with any "group-title" goes to ToChannelsPlus, and
        /// text with none of "***", "---", "===" or "###" goes to ToChannelsNormal. The rest is
        /// parsed here, where a decorated line such as "-1,***** SPORTS *****" sets the category
        /// for the entries that follow it. link is stored as the placeholder's SequenceNumber.
        /// </summary>
        public static IList<ChannelModel> ToChannels(this string data, string link, List<ChannelModel> favList)
        {
           
            if (data == ERR_MSG)
                return null;

            if (data.Contains("group-title")) 
                return ToChannelsPlus(data, link, favList);
            else if (!data.Contains("***") && !data.Contains("---") && !data.Contains("===") && !data.Contains("###"))  
                return ToChannelsNormal(data, link, favList);
            
            IList<ChannelModel> models = new List<ChannelModel>();
            List<string> lines = data.Split(new[] { EXTINF }, StringSplitOptions.None).ToList();
            string categoryName = string.Empty;
            // models is replaced by the placeholder list, so the placeholder is always the first
            // entry in the result.
            models = addFavorite(link);

            // Built once per call and reused for every chunk.
            var favouriteModel = getFavModel(favList);

            // With no operator after it, AsParallel inside foreach enumerates the list itself, one
            // by one on this thread, so adding to models here is sequential and keeps the playlist
            // order that the category headers rely on.
            foreach (var line in lines.AsParallel())
            {
                try
                {
                    // A chunk that contains "EXTM3U" anywhere is skipped, not only the header
                    // chunk.
                    if (string.IsNullOrEmpty(line) || line.Equals(M3U_TEXT) || line.IndexOf(M3U_TEXT2) > -1)
                        continue;
                    ChannelModel channelModel = new ChannelModel();
                    // The match runs from the first comma to the end of that line, because '.'
                    // does not cross '\n'. It may keep a trailing '\r'.
                    var matchLine = Regex.Match(line, @",(\*|-|=)*.*(\*|-|=)*");
                    var countEqualities = matchLine.Value.Count(x => x == '*' || x == '-' || x == '=' || x=='#');
                    // More than five decoration characters mark a category header. Example:
                    // ",***** SPORTS *****\r" counts 10, and the trims leave categoryName as
                    // "SPORTS".
                    if (countEqualities > 5)
                    {
                        categoryName = matchLine.Value.Substring(1, matchLine.Length - 1).Trim(new char[] { '*', '-', '=','#' ,'\r'}).Trim();
                        channelModel.Title = channelModel.Name = categoryName;
                        matchLine = Regex.Match(line, "-1,.*\\n");
                        // The slice skips "-1," plus half the decoration, and drops the other half
                        // together with the line ending. Example: "-1,***** SPORTS *****\r\n" is
                        // 23 characters long with a count of 10, so Substring(8, 8) gives " SPORTS
                        // ", which is trimmed to "SPORTS".
                        channelModel.Name = matchLine.Value.Substring(countEqualities / 2 + 3, matchLine.Length - (countEqualities + 5)).Trim();
                    }
                    else
                    {
                        // A plain entry takes the last header seen, or "Live" before any header.
                        // Name keeps that value if no "-1,...\n" line is found.
                        channelModel.Title = channelModel.Name = string.IsNullOrEmpty(categoryName) ? "Live" : categoryName;
                        matchLine = Regex.Match(line, "-1,.*\\n");
                        if (matchLine.Length > 0)
                            channelModel.Name = matchLine.Value.Substring(3, matchLine.Length - 3).Trim();
                    }

                    // A header chunk with no URL is dropped here, but categoryName keeps its value
                    // for the entries that follow.
                    matchLine = Regex.Match(line, "http.*");
                    if (matchLine.Length == 0)
                        continue;

                    // The '\r' left by CRLF line endings is dropped; bare '\n' endings leave none.
                    channelModel.Link = matchLine.Value.TrimEnd('\r');
                    channelModel.TabName = channelModel.Title;


                    if (!string.IsNullOrEmpty(channelModel.Name) && !string.IsNullOrEmpty(channelModel.Link))
                    {
                        // The favourite check comes before adding so that the FAV copy goes in
                        // ahead of the channel itself. Any exception in a chunk lands in the empty
                        // catch, and only that chunk is lost.
                        channelModel.IsFavorite = ControlIsFavorite(favouriteModel, channelModel);
                        if (channelModel.IsFavorite)
                            models.Add(getFavoriteChannel(channelModel));
                        models.Add(channelModel);
                    }

                }
                catch (Exception) { }
            }
            
            return models;
        }

        /// <summary>
        /// Copy of a favourite channel filed under the FAV title. It keeps the original TabName, so
        /// it can be listed with the favourites.
        /// </summary>
        private static ChannelModel getFavoriteChannel(ChannelModel channelModel)
        {
            return new ChannelModel
            {
                Name = channelModel.Name,
                Title = FAV,
                Link = channelModel.Link,
                TabName = channelModel.TabName
                ,IsFavorite = true
            };
        }
        /// <summary>
        /// Groups the stored favourites by TabName. Returns null unless favList holds at least two
        /// entries, and with null ControlIsFavorite marks nothing. GroupBy is deferred, so errors
        /// while grouping surface later, inside ControlIsFavorite's catch.
        /// </summary>
        private static IEnumerable<IGrouping<string, ChannelModel>> getFavModel(List<ChannelModel> favList)
        {
            IEnumerable<IGrouping<string, ChannelModel>> favouriteModel = null;
            try
            {
                if (favList != null && favList.Count > 1)
                    favouriteModel = favList.GroupBy(p => p.TabName);
            }
            catch (Exception)
            {
            }

            return favouriteModel;
        }
        /// <summary>
        /// True only when a group whose key equals the channel's Title holds an item with the same
        /// Name. The search ends at the first group with that key. A null Key or Name throws, which
        /// is caught and read as false.
        /// </summary>
        private static bool ControlIsFavorite(IEnumerable<IGrouping<string, ChannelModel>> favModel, ChannelModel channelModel)
        {
            try
            {
                if (favModel == null || favModel.ToList().Count < 1)
                    return false;
                foreach (var fav in favModel)
                {
                    if (fav.Key.Equals(channelModel.Title))
                    {
                        foreach (var item in fav)
                        {
                            if (item.Name.Equals(channelModel.Name))
                                return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Builds a new list that holds only the placeholder favourite entry, with link kept as its
        /// SequenceNumber. Every parser starts its result from this list.
        /// </summary>
        private static IList<ChannelModel> addFavorite(string link)
        {
            List<ChannelModel> models = new List<ChannelModel>();
            models.Add(new ChannelModel { SequenceNumber = link, Name = FAV, Title = FAV, Link = "http://videos.example/video/fav.mp4", TabName = FAV, IsFavorite = true });
            return models;
        }
        /// <summary>
        /// Parses a fixed nine-entry sample with ToChannelsDemo. The result is the placeholder plus
        /// nine channels, each with the first word of its name as category, such as "Series" or
        /// "Radio".
        /// </summary>
        public static IList<ChannelModel> LoadOffLineData()
        {
            return ToChannelsDemo(
             "#EXTINF:-1,Series 1\r\nhttp://videos.example/video/Video%202.mp4\r\n#EXTINF:-1,Series 2\r\nhttp://videos.example/video/Video%203.mp4\r\n#EXTINF:-1,Sport 1\r\nhttp://videos.example/video/Sport%201.mp4\r\n#EXTINF:-1,Live 1\r\nhttp://videos.example/video/Live%201.mp4\r\n#EXTINF:-1,Live 2\r\nhttp://videos.example/video/Live%202.mp4\r\n#EXTINF:-1,Movie 1\r\nhttp://videos.example/video/Cinema%201.mp4\r\n#EXTINF:-1,Radio 1\r\nhttp://videos.example/video/Radio%201.mp4\r\n#EXTINF:-1,Radio 2\r\nhttp://videos.example/video/Radio%202.mp4\r\n#EXTINF:-1,Radio 3\r\nhttp://videos.example/video/Radio%203.mp4");
            
        }
        #endregion

        #region [EXTENSION METHODS ]
        /// <summary>
        /// Demo parser with no favourite checks and no try/catch, so a chunk that
        /// DemoGetCategoryChannelLink cannot slice makes the whole call throw. The placeholder gets
        /// "DEMO" as its SequenceNumber.
        /// </summary>
        public static IList<ChannelModel> ToChannelsDemo(this string data)
        {
            if (data == ERR_MSG)
                return null;
            IList<ChannelModel> models = new List<ChannelModel>();
            List<string> lines = data.Split(new[] { EXTINF }, StringSplitOptions.None).ToList();
            models = addFavorite("DEMO");
            foreach (var line in lines.AsParallel())
            {
                if (string.IsNullOrEmpty(line) || line.Equals(M3U_TEXT) || line.Equals("#EXTM3U\n") || line.IndexOf(M3U_TEXT2) > -1)
                    continue;
                ChannelModel channelModel = new ChannelModel();
                var tuple = DemoGetCategoryChannelLink(line);
                var category = tuple.Item1;
                var channel = tuple.Item2;
                var link = tuple.Item3;
                channelModel.Name = channel;
                channelModel.Title = category;
                channelModel.Link = link;
                channelModel.TabName = channelModel.Title;
                if (!string.IsNullOrEmpty(channelModel.Name) && !string.IsNullOrEmpty(channelModel.Link))
                    models.Add(channelModel);
            }
            return models;
        }
        /// <summary>
        /// Keyword-based parser for playlists with no header decoration. Each chunk's category
        /// comes from NormalGetCategoryChannelLink. A chunk with only one line throws there, for
        /// lack of parted[1], and the catch skips it.
        /// </summary>
        public static IList<ChannelModel> ToChannelsNormal(this string data, string link, List<ChannelModel> favList)
        {
            if (data == ERR_MSG)
                return null;

            IList<ChannelModel> models = new List<ChannelModel>();
            List<string> lines = data.Split(new[] { EXTINF }, StringSplitOptions.None).ToList();

            var favouriteModel = getFavModel(favList);


            models = addFavorite(link);
            foreach (var line in lines.AsParallel())
            {
                try
                {
                    if (string.IsNullOrEmpty(line) || line.Equals(M3U_TEXT)||line.Equals("#EXTM3U\n") || line.IndexOf(M3U_TEXT2) > -1)
                        continue;
                    ChannelModel channelModel = new ChannelModel();
                    var tuple = NormalGetCategoryChannelLink(line);
                    var category = tuple.Item1;
                    var channel = tuple.Item2;
                    var channelLink = tuple.Item3;
                    channelModel.Name = channel;
                    channelModel.Title = category;
                    channelModel.Link = channelLink;
                    channelModel.TabName = channelModel.Title;

                    if (!string.IsNullOrEmpty(channelModel.Name) && !string.IsNullOrEmpty(channelModel.Link))
                    {
                        channelModel.IsFavorite = ControlIsFavorite(favouriteModel, channelModel);
                        if (channelModel.IsFavorite)
                            models.Add(getFavoriteChannel(channelModel));
                        models.Add(channelModel);
                    }
                }
                catch (Exception)
                {

                }
            }
            return models;
        }
        /// <summary>
        /// Attribute parser. Name comes from tvg-name, Title and TabName from group-title, and the
        /// link from the line right after the #EXTINF line. An entry without group-title keeps a
        /// null Title.
        /// </summary>
        public static IList<ChannelModel> ToChannelsPlus(this string data, string link, List<ChannelModel> favList)
        {
            if (data == ERR_MSG)
                return null;

            IList<ChannelModel> models = new List<ChannelModel>();
            List<string> lines = data.Split(new[] { EXTINF }, StringSplitOptions.None).ToList();
            models = addFavorite(link);
            var favouriteModel = getFavModel(favList);

            foreach (var line in lines.AsParallel())
            {
                try
                {
                    if (string.IsNullOrEmpty(line) || line.Equals("#EXTM3U\n") || line.Equals(M3U_TEXT) || line.IndexOf(M3U_TEXT2) > -1)
                        continue;
                    ChannelModel channelModel = new ChannelModel();
                    var matchLine = Regex.Match(line, "tvg\\-name=\"[^\"]*\"");
                    if (line.Contains("tvg-name="))
                    {
                        // 'tvg-name="' is 10 characters and the closing quote is 1, so
                        // tvg-name="News HD" (length 18) gives Substring(10, 7), which is "News
                        // HD". If "tvg-name=" has no quoted value, the match is empty and
                        // Substring throws, so the chunk is skipped.
                        channelModel.Name = matchLine.Value.Substring(10, matchLine.Length - 10 - 1);
                    }
                    if (line.Contains("group-title="))
                    {
                        matchLine = Regex.Match(line, "group\\-title=\"[^\"]*\"");
                        // Same slicing, using the 13 characters of 'group-title="'.
                        channelModel.Title = matchLine.Value.Substring(13, matchLine.Length - 13 - 1);
                    }

                    // Splitting takes CRLF, LF and CR line endings. parted[1] must be the URL line;
                    // if it is missing, the exception is swallowed and the chunk is skipped.
                    var parted = line.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                    // matchLine now holds the group-title match, or else the tvg-name match, so
                    // the first line is cut just after that attribute. Commas inside earlier
                    // attribute values then cannot be taken for the name separator. With no match,
                    // Index and Length are 0 and nothing is cut.
                    parted[0] = parted[0].Substring(matchLine.Index + matchLine.Length);
                    if (string.IsNullOrEmpty(channelModel.Name))
                    {
                        // Fallback name: the text after the first remaining comma, up to any
                        // quote, left untrimmed. Example: after cutting, ",News HD" gives "News
                        // HD".
                        matchLine = Regex.Match(parted[0], ",[^\"]*");
                        channelModel.Name = matchLine.Value.Substring(1, matchLine.Length - 1);
                    }
                    // The URL line must begin with "http". Otherwise Link is empty and the entry
                    // is not added.
                    matchLine = Regex.Match(parted[1], "^http[^\"]*");
                    channelModel.Link = matchLine.Value;
                    channelModel.TabName = channelModel.Title;


                    if (!string.IsNullOrEmpty(channelModel.Name) && !string.IsNullOrEmpty(channelModel.Link))
                    {
                        channelModel.IsFavorite = ControlIsFavorite(favouriteModel, channelModel);
                        if (channelModel.IsFavorite)
                            models.Add(getFavoriteChannel(channelModel));
                        models.Add(channelModel);
                    }

                }
                catch (Exception) { }
            }
            return models;
        }

        /// <summary>
        /// Channel is the text after "-1," on the first line, and category is its first word, so
        /// "-1,Radio 2" gives channel "Radio 2" and category "Radio". Without a "-1,...\n" match,
        /// Value is empty and Substring(3, -3) throws.
        /// </summary>
        private static Tuple<string, string, string> DemoGetCategoryChannelLink(string item)
        {
            var matchLine = Regex.Match(item, "-1,.*\\n");
            var channel = matchLine.Value.Substring(3, matchLine.Length - 3).Trim();
            var category = matchLine.Value.Substring(3, matchLine.Length - 3).Trim().Split(new[] { ' ' }).First().Trim();

            matchLine = Regex.Match(item, "http.*");
            // ".*" stops before '\n' but keeps the '\r' of CRLF line endings, which is dropped.
            var link = matchLine.Value.TrimEnd('\r');


            return  Tuple.Create(category,channel,link);
        }

        private static Tuple<string,string,string> NormalGetCategoryChannelLink(string item) 
        {
            // Every line ending becomes '\n', so the link in parted[1] carries no '\r'.
            item = item.Replace("\r\n", "\n").Replace("\r", "\n");
            var parted = item.Split('\n');

            if (parted.Length < 1)  //Error Control
                throw new Exception();

            // Channel is the text after the last comma of the first line, or the whole line when
            // it has no comma.
            var channel = parted[0].Substring(parted[0].LastIndexOf(',') + 1);

            string category;
            var link = parted[1];

            // Checks run in order and match only the listed spellings. The first hit wins, so
            // "Radio S1" becomes RADIO, not SERIES. MOVIE also matches a link that contains
            // "/movie/", and anything else becomes LIVE.
            if (channel.IndexOf("SPORT") >= 0 || channel.IndexOf("Sport") >= 0 || channel.IndexOf("SPOR") >= 0 || channel.IndexOf("Spor") >= 0 || channel.IndexOf("NBA") >= 0)
                category = "SPORTS";
            else if (channel.IndexOf("RADIO") >= 0 || channel.IndexOf("Radio") >= 0 || channel.IndexOf("RADYO") >= 0 || channel.IndexOf("Radyo") >= 0)
                category = "RADIO";
            else if (channel.IndexOf("S0") >= 0 || channel.IndexOf("S1") >= 0 || channel.IndexOf("S2") >= 0 || channel.IndexOf("S3") >= 0 || channel.IndexOf("Bölüm") >= 0 || channel.IndexOf("BOLUM") >= 0 || channel.IndexOf("bölüm") >= 0 || channel.IndexOf("Series") >= 0 || channel.IndexOf("SERIES") >= 0)
                category = "SERIES";
            else if (channel.IndexOf("movie") >= 0 || channel.IndexOf("Movie") >= 0 || channel.IndexOf("MOVIE") >= 0 || channel.IndexOf("movi") >= 0 || link.IndexOf("/movie/") >= 0)
                category = "MOVIE";
            else
                category = "LIVE";

            return  Tuple.Create(category,channel,link);
        }
        #endregion
    }
}
