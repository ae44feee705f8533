/*
 * Holds the shared content types and service addresses used for HTTP requests.
 */
namespace Gestures.Helpers
{
    public static class HttpClientConstant
    {
        public const string MEDIA_TYPE = "application/json";
        public const string MEDIA_TYPE2 = "audio/x-mpegurl";
        public const string ADDRESS_TORVODEX = "http://stream-portal.example/";
        public const string ADDRESS_TORVODEX_TEST_YAYIN = "http://stream-portal.example/playlist.m3u";
        /// <summary>
        /// Contains a literal **DEVICE_ID** marker instead of a concrete identifier.
        /// </summary>
        public const string LICENCE = "http://www.stream-portal.example/lisans/ls**DEVICE_ID**.txt";
    }
}
