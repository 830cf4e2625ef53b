// Stand-in for the servers the app talks to: runs the proxy until Enter is pressed.
using System;

namespace Services
{
    public static class Program
    {
        public static void Main()
        {
            using (var proxy = ServicesProxy.Start())
            {
                Console.WriteLine("Services stand-in: HTTP_PROXY/HTTPS_PROXY=" + proxy.Address + " (Enter stops it)");
                Console.ReadLine();
            }
        }
    }
}
