// Stand-in for the tracking address: records the version of every visit.
using System;
using System.Collections.Generic;

namespace Services
{
    public static class TrackingServer
    {
        public const string Host = "tracking.example";

        private static readonly List<string> _versions = new List<string>();

        /// <summary>The versions visits named, oldest first.</summary>
        public static string[] Versions
        {
            get
            {
                lock (_versions)
                {
                    return _versions.ToArray();
                }
            }
        }

        public static void Register()
        {
            ServicesProxy.Register(Host, Serve);
        }

        private static ServiceResponse Serve(ServiceRequest request)
        {
            var version = request.Query("version");
            if (request.Url.AbsolutePath != "/tracking" || version == null)
            {
                return ServiceResponse.Text("not found", status: 404);
            }
            lock (_versions)
            {
                _versions.Add(version);
            }
            return ServiceResponse.Html("<html><body>" + Uri.EscapeDataString(version) + "</body></html>");
        }
    }
}
