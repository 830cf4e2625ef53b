using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MediaDownloader.Http
{
    /// <summary>
    /// Fetches text over HTTP through the system proxy. Callbacks run on a worker thread; a failed
    /// request calls back with null and raises HttpException.
    /// </summary>
    public class HttpUtil
    {
        private static readonly HttpClient Client = new HttpClient();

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
                        using (HttpResponseMessage response = await Client.SendAsync(request))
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
