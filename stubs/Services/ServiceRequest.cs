// Stand-in for the servers the app talks to: one request as a server behind the proxy sees it.
using System;
using System.Collections.Generic;
using System.Text;

namespace Services
{
    /// <summary>
    /// A request that reached the proxy, with its absolute address (http or https).
    /// </summary>
    public sealed class ServiceRequest
    {
        public string Method { get; set; }
        public Uri Url { get; set; }
        public Dictionary<string, string> Headers { get; private set; }
        public byte[] Body { get; set; }

        public ServiceRequest()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Body = new byte[0];
        }

        /// <summary>
        /// Gets the body as UTF-8 text.
        /// </summary>
        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        /// <summary>
        /// Gets the decoded value of a query parameter ('+' reads as a space), or null when absent.
        /// </summary>
        public string Query(string name)
        {
            foreach (var pair in Url.Query.TrimStart('?').Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                if (string.Equals(Uri.UnescapeDataString(parts[0]), name, StringComparison.OrdinalIgnoreCase))
                {
                    return parts.Length < 2 ? string.Empty : Uri.UnescapeDataString(parts[1].Replace('+', ' '));
                }
            }
            return null;
        }
    }
}
