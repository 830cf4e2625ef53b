/*
 * Checks that HttpUtil reports a failed GET both ways: the callback gets null data and the
 * HttpException event fires.
 */
using System;
using System.Net;
using System.Net.Sockets;
using MediaDownloader.Http;
using Xunit;

namespace MediaDownloader.Tests
{
    public class HttpUtilTests : PhoneTest
    {
        [Fact]
        public void AFailedRequestCallsBackWithNullAndRaisesHttpException()
        {
            // Port 0 picks a free port; stopping the listener leaves nothing there, so the request
            // is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var http = new HttpUtil();
            Exception raised = null;
            bool called = false;
            // Starts non-null so the null assertion proves the callback wrote it.
            string result = "unset";
            http.HttpException += exception => raised = exception;
            http.GetData("http://127.0.0.1:" + port + "/feed", data =>
                {
                    result = data;
                    called = true;
                });

            RunUntil(() => called);
            Assert.Null(result);
            Assert.NotNull(raised);
        }
    }
}
