// Stand-in for the servers the app talks to: a local HTTP proxy that answers requests in absolute
// form and CONNECT tunnels (TLS from its own authority) through the server registered for the host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Services
{
    /// <summary>
    /// The proxy. Start() runs one on a free local port and points this process at it; a host with
    /// no registered server gets 502, nothing is forwarded to the network.
    /// </summary>
    public sealed class ServicesProxy : IDisposable
    {
        private static readonly ConcurrentDictionary<string, Func<ServiceRequest, ServiceResponse>> Servers =
            new ConcurrentDictionary<string, Func<ServiceRequest, ServiceResponse>>(StringComparer.OrdinalIgnoreCase);

        private static readonly CurrentProxy Proxy = new CurrentProxy();
        private static bool _builtInServersRegistered;

        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<TcpClient, bool> _connections = new ConcurrentDictionary<TcpClient, bool>();

        /// <summary>
        /// Bytes a second at which audio/* and video/* bodies are sent; 0, the default, sends them at once.
        /// </summary>
        public static int MediaBytesPerSecond { get; set; }

        public int Port { get; private set; }

        public string Address
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        private ServicesProxy()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "ServicesProxy" }.Start();
        }

        /// <summary>
        /// Registers the server of a host name ("*.example.com" serves every host under
        /// example.com); null removes it. Returns the server it replaces, or null.
        /// </summary>
        public static Func<ServiceRequest, ServiceResponse> Register(string host, Func<ServiceRequest, ServiceResponse> handler)
        {
            Func<ServiceRequest, ServiceResponse> previous;
            Servers.TryRemove(host, out previous);
            if (handler != null)
            {
                Servers[host] = handler;
            }
            return previous;
        }

        /// <summary>
        /// Starts a proxy and sets HTTP_PROXY/HTTPS_PROXY, HttpClient.DefaultProxy and
        /// WebRequest.DefaultWebProxy to it; the first start registers the built-in servers.
        /// </summary>
        public static ServicesProxy Start()
        {
            lock (Servers)
            {
                if (!_builtInServersRegistered)
                {
                    _builtInServersRegistered = true;
                    YouTubeServer.Register();
                    VKServer.Register();
                    Mp3SkullServer.Register();
                    NotificationsServer.Register();
                    MediaServer.Register();
                    YouTubeVideos.Register();
                    PcCompanion.Usb.Register(PcCompanion.UsbHost);
                    LicenceServer.Register();
                    TrackingServer.Register();
                }
            }
            CertificateAuthority.Trust();

            var proxy = new ServicesProxy();
            foreach (var name in new[] { "HTTP_PROXY", "HTTPS_PROXY", "http_proxy", "https_proxy" })
            {
                Environment.SetEnvironmentVariable(name, proxy.Address);
            }
            // Clients keep the proxy object they first read, so the same object follows every start.
            Proxy.Address = new Uri(proxy.Address);
            HttpClient.DefaultProxy = Proxy;
            WebRequest.DefaultWebProxy = Proxy;
            return proxy;
        }

        /// <summary>
        /// Stops listening and closes the open connections, so clients get no answer.
        /// </summary>
        public void Dispose()
        {
            _listener.Stop();
            foreach (var connection in _connections.Keys)
            {
                connection.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    _connections[client] = true;
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                Stream stream = new BufferedStream(client.GetStream());
                var scheme = "http";
                string authority = null;
                List<string> head;
                while ((head = ReadHead(stream)) != null)
                {
                    var line = head[0].Split(' ');
                    var request = new ServiceRequest { Method = line[0] };
                    foreach (var header in head.GetRange(1, head.Count - 1))
                    {
                        var colon = header.IndexOf(':');
                        request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
                    }

                    // Unlike a proxy that passes a CONNECT tunnel's encrypted bytes through
                    // untouched, this one answers 200 and ends the TLS itself with a certificate
                    // for the tunnel's host. It then reads the requests inside the tunnel as plain
                    // HTTP on the same connection, and a request line that starts with "/" and has
                    // no Host header takes the tunnel's host:port as its authority.
                    if (request.Method == "CONNECT")
                    {
                        authority = line[1];
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                        var tls = new SslStream(stream);
                        tls.AuthenticateAsServer(CertificateAuthority.For(new Uri("https://" + authority).Host));
                        stream = tls;
                        scheme = "https";
                        continue;
                    }

                    string host;
                    request.Url = line[1].StartsWith("/")
                                      ? new Uri(scheme + "://" + (request.Headers.TryGetValue("Host", out host) ? host : authority) + line[1])
                                      : new Uri(line[1]);
                    string value;
                    if (request.Headers.TryGetValue("Expect", out value) && value.StartsWith("100"))
                    {
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    }
                    request.Body = ReadBody(stream, request.Headers);

                    var keepAlive = !(request.Headers.TryGetValue("Connection", out value) || request.Headers.TryGetValue("Proxy-Connection", out value))
                                    || !value.Equals("close", StringComparison.OrdinalIgnoreCase);
                    WriteResponse(stream, request, Answer(request), keepAlive);
                    if (!keepAlive)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // The client went away or the proxy stopped
            }
            finally
            {
                bool removed;
                _connections.TryRemove(client, out removed);
                client.Close();
            }
        }

        private static ServiceResponse Answer(ServiceRequest request)
        {
            var host = request.Url.Host;
            Func<ServiceRequest, ServiceResponse> server;
            for (var dot = host.IndexOf('.'); !Servers.TryGetValue(host, out server) && dot >= 0; dot = request.Url.Host.IndexOf('.', dot + 1))
            {
                host = "*" + request.Url.Host.Substring(dot);
            }
            if (server == null)
            {
                return ServiceResponse.Text("No server stands in for " + request.Url.Host, status: 502);
            }

            try
            {
                return server(request);
            }
            catch (Exception e)
            {
                return ServiceResponse.Text(e.ToString(), status: 500);
            }
        }

        #region HTTP/1.1

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    return null;
                }
                bytes.Add((byte)b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        /// <summary>
        /// Reads the request line and the header lines; null when the client closed the connection.
        /// </summary>
        private static List<string> ReadHead(Stream stream)
        {
            string line;
            while ((line = ReadLine(stream)) == string.Empty)
            {
            }
            var head = new List<string>();
            while (!string.IsNullOrEmpty(line))
            {
                head.Add(line);
                line = ReadLine(stream);
            }
            return head.Count == 0 ? null : head;
        }

        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            string value;
            if (headers.TryGetValue("Transfer-Encoding", out value) && value.Contains("chunked"))
            {
                var body = new MemoryStream();
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                {
                    body.Write(ReadExactly(stream, size));
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream)))
                {
                }
                return body.ToArray();
            }
            return headers.TryGetValue("Content-Length", out value) ? ReadExactly(stream, int.Parse(value)) : new byte[0];
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer);
            return buffer;
        }

        private static void WriteResponse(Stream stream, ServiceRequest request, ServiceResponse response, bool keepAlive)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append((HttpStatusCode)response.Status).Append("\r\n");
            if (response.ContentType != null)
            {
                head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            }
            foreach (var header in response.Headers)
            {
                head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
            head.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n\r\n");
            stream.Write(Encoding.UTF8.GetBytes(head.ToString()));
            var body = request.Method == "HEAD" ? new byte[0] : response.Body;
            var type = response.ContentType ?? string.Empty;
            // A real server sends at network speed, but audio and video bodies are slowed here to
            // MediaBytesPerSecond, one tenth of it every 100 ms. At 40000 bytes a second the step
            // is 4000, so a 120000-byte body goes out in 30 steps, about 3 seconds. A rate below
            // 10 gives a step of 0 by integer division, so the body is sent at once, as with the
            // default.
            var step = type.StartsWith("audio/") || type.StartsWith("video/") ? MediaBytesPerSecond / 10 : 0;
            // Media goes at the set pace: a tenth of a second's bytes every tenth of a second.
            for (var sent = 0; step > 0 && sent < body.Length; sent += step)
            {
                stream.Flush();
                Thread.Sleep(100);
                stream.Write(body, sent, Math.Min(step, body.Length - sent));
            }
            Write(stream, step > 0 ? new byte[0] : body);
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        #endregion

        /// <summary>
        /// The proxy setting this process uses: the address of the last started proxy.
        /// </summary>
        private sealed class CurrentProxy : IWebProxy
        {
            public Uri Address;

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination)
            {
                return Address;
            }

            public bool IsBypassed(Uri host)
            {
                return false;
            }
        }
    }
}
