using System;
using GalaSoft.MvvmLight.Threading;
using Services;

namespace MediaDownloader.Tests
{
    /// <summary>Runs the Services stand-in for a test class; this process reaches it as its proxy.</summary>
    public sealed class ServicesFixture : IDisposable
    {
        public ServicesFixture()
        {
            DispatcherHelper.Initialize();
            Proxy = ServicesProxy.Start();
        }

        public ServicesProxy Proxy { get; private set; }

        /// <summary>Runs the action while the stand-in is stopped.</summary>
        public void WhileStopped(Action action)
        {
            Proxy.Dispose();
            try
            {
                action();
            }
            finally
            {
                Proxy = ServicesProxy.Start();
            }
        }

        /// <summary>Runs the action while the host's server is replaced; the replacement gets the server it replaced.</summary>
        public static void WhileReplaced(string host, Func<Func<ServiceRequest, ServiceResponse>, Func<ServiceRequest, ServiceResponse>> replacement, Action action)
        {
            var server = ServicesProxy.Register(host, null);
            ServicesProxy.Register(host, replacement(server));
            try
            {
                action();
            }
            finally
            {
                ServicesProxy.Register(host, server);
            }
        }

        public void Dispose()
        {
            Proxy.Dispose();
        }
    }
}
