using System;
using System.Net.Http;

namespace DeliveryMobile
{
    /// <summary>
    /// HttpClient with its timeout given in milliseconds.
    /// </summary>
    public class HttpClientCustom : HttpClient
    {
        public HttpClientCustom(int timeoutMilliseconds)
        {
            Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
        }
    }
}
