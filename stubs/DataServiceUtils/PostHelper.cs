// Stand-in for the maker's DataServiceUtils library (see README.md): HTTP requests to a data service.
using System;
using System.Net.Http;

namespace DataServiceUtils.Client.Request
{
    public static class PostHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        public static bool TryPostContentByHttp(string uri, HttpContent content)
        {
            return TryPostContentByHttp(uri, content, out _);
        }

        /// <summary>
        /// Posts the content; true, with the response's body, when the server answers with a success status;
        /// false on any failure.
        /// </summary>
        public static bool TryPostContentByHttp(string uri, HttpContent content, out string result)
        {
            result = null;
            try
            {
                using (var response = Client.PostAsync(uri, content).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                        return false;
                    result = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
