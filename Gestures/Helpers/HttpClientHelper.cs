using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Gestures.Helpers
{
    public static class HttpClientHelper
    {
        private static HttpClient client;

        /// <summary>
        /// The one shared client; relative paths are resolved against the portal address.
        /// </summary>
        public static HttpClient GetInstance()
        {
            if (client == null)
            {
                client = new HttpClient { BaseAddress = new Uri(HttpClientConstant.ADDRESS_TORVODEX) };
            }
            return client;
        }

        /// <summary>
        /// Asks the portal for a token at the given path and sends it with every later request.
        /// </summary>
        public static string Token(string path)
        {
            string token = Get(path);
            if (token != Extensions.ERR_MSG)
            {
                GetInstance().DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Trim());
            }
            return token;
        }

        /// <summary>
        /// Blocks until the body arrives; any failure gives Extensions.ERR_MSG. The request runs
        /// on the thread pool, so a caller on the main thread never waits on itself.
        /// </summary>
        public static string Get(string url)
        {
            try
            {
                return Task.Run(() => GetInstance().GetStringAsync(url)).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return Extensions.ERR_MSG;
            }
        }
    }
}
