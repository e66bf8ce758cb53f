using System.Net.Http;

namespace FendaTia
{
    /// <summary>
    /// The cloud client's HttpClient: a null handler means the default one, which keeps the session
    /// cookie that the login sets; the API key travels as a default request header.
    /// </summary>
    public class HttpClientEx : HttpClient
    {
        private const string API_KEY_HEADER = "X-Api-Key";

        public HttpClientEx(HttpMessageHandler handler) : base(handler ?? new HttpClientHandler())
        {
        }

        public void setAPIKey(string apiKey)
        {
            DefaultRequestHeaders.Remove(API_KEY_HEADER);
            if (!string.IsNullOrEmpty(apiKey))
            {
                DefaultRequestHeaders.Add(API_KEY_HEADER, apiKey);
            }
        }
    }
}
