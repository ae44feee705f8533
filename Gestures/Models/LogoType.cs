namespace Gestures.Models
{
    /// <summary>
    /// Tells where a logo comes from: nowhere, Base64 data, or a URI.
    /// </summary>
    public enum LogoType
    {
        None,
        Base64,
        FromUri
    }
}
