// Stand-in for the licence server (trial time left): it knows no licence and refuses every device.
using System;

namespace Services
{
    public static class LicenceServer
    {
        public const string Host = "licensing.example";

        public static void Register()
        {
            ServicesProxy.Register(Host, Serve);
        }

        private static ServiceResponse Serve(ServiceRequest request)
        {
            if (request.Url.AbsolutePath != "/trial")
            {
                return ServiceResponse.Text("not found", status: 404);
            }
            return ServiceResponse.Text("refused: no licence for device " + request.Query("device"), status: 403);
        }
    }
}
