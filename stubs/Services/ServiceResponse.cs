// Stand-in for the servers the app talks to: one answer of a server behind the proxy.
using System;
using System.Collections.Generic;
using System.Text;

namespace Services
{
    /// <summary>
    /// An answer; the proxy adds Content-Type and Content-Length.
    /// </summary>
    public sealed class ServiceResponse
    {
        public int Status { get; set; }
        public string ContentType { get; set; }
        public Dictionary<string, string> Headers { get; private set; }
        public byte[] Body { get; set; }

        public ServiceResponse()
        {
            Status = 200;
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Body = new byte[0];
        }

        public static ServiceResponse Text(string text, string contentType = "text/plain; charset=utf-8", int status = 200)
        {
            return new ServiceResponse { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static ServiceResponse Xml(string xml, int status = 200)
        {
            return Text(xml, "text/xml; charset=utf-8", status);
        }

        public static ServiceResponse Html(string html, int status = 200)
        {
            return Text(html, "text/html; charset=utf-8", status);
        }

        public static ServiceResponse Bytes(byte[] body, string contentType = "application/octet-stream")
        {
            return new ServiceResponse { ContentType = contentType, Body = body };
        }

        public static ServiceResponse Redirect(string location, int status = 302)
        {
            var response = Html(string.Empty, status);
            response.Headers["Location"] = location;
            return response;
        }
    }
}
