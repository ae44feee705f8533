namespace Gestures.Models
{
    /// <summary>
    /// The portal's JSON answer for a device: the licence's expiry date and its playlist
    /// addresses, one a line.
    /// </summary>
    public class WebsiteData
    {
        public string expireDate { get; set; }
        public string urlList { get; set; }
    }
}
