namespace Gestures.Models
{
    public class ChannelModel
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public string TabName { get; set; }
        /// <summary>
        /// Set only on the FAVORITE placeholder entry, where it carries the playlist link.
        /// </summary>
        public string SequenceNumber { get; set; }
        public bool IsFavorite { get; set; }
    }
}
