using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MediaDownloader.Http
{
    /// <summary>
    /// Fetches text over HTTP through the system proxy (HttpClient.DefaultProxy, read at each
    /// request). Callbacks run on a worker thread; a failed request calls back with null and raises
    /// HttpException.
    /// </summary>
    public class HttpUtil
    {
        private static HttpUtil _instance;

        public static HttpUtil Instance
        {
            get { return _instance ?? (_instance = new HttpUtil()); }
        }

        public event Action<Exception> HttpException;

        public void GetData(string url, Action<string> callback)
        {
            GetData(url, callback, "GET", null);
        }

        /// <summary>
        /// Sends <paramref name="data"/>, when given, as a form-encoded body.
        /// </summary>
        public void GetData(string url, Action<string> callback, string method, string data)
        {
            Task.Run(async () =>
                {
                    string result;
                    try
                    {
                        var request = new HttpRequestMessage(new HttpMethod(method), url);
                        if (data != null)
                        {
                            request.Content = new StringContent(data, Encoding.UTF8, "application/x-www-form-urlencoded");
                        }
                        using (var client = new HttpClient())
                        using (HttpResponseMessage response = await client.SendAsync(request))
                        {
                            response.EnsureSuccessStatusCode();
                            result = await response.Content.ReadAsStringAsync();
                        }
                    }
                    catch (Exception exception)
                    {
                        var handler = HttpException;
                        if (handler != null)
                        {
                            handler(exception);
                        }
                        result = null;
                    }
                    callback(result);
                });
        }
    }
}
