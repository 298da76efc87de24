// Stand-in for the WS-Discovery client library (Hp.WsdDiscovery). It sends no probes of its own, so it
// finds no devices: Start completes at once and Received is never raised.
using System;
using System.Threading.Tasks;
using Hp.WsdDiscovery.Interfaces;

namespace Hp.WsdDiscovery.Interfaces
{
    public interface IWsdApiHelper
    {
    }

    public interface IWsdDiscoveredDevice
    {
        /// <summary>The device's endpoint address, "urn:uuid:&lt;id&gt;".</summary>
        string Id { get; }

        string Ipv4Address { get; }

        string SerialNumber { get; }

        string Manufacturer { get; }

        string Name { get; }
    }

    public interface IWsdDiscoveryReceivedEventArgs
    {
        IWsdDiscoveredDevice Device { get; }
    }

    public interface IWsdDiscoveryServer
    {
        event EventHandler<IWsdDiscoveryReceivedEventArgs> Received;

        Task Start(TimeSpan duration);

        void Stop();
    }
}

namespace Hp.WsdDiscovery.Facades
{
    public class WsdApiHelper : IWsdApiHelper
    {
    }

    public class WsdDiscoveryServer : IWsdDiscoveryServer
    {
        public WsdDiscoveryServer(IWsdApiHelper apiHelper)
        {
        }

        public event EventHandler<IWsdDiscoveryReceivedEventArgs> Received;

        public Task Start(TimeSpan duration)
        {
            return Task.CompletedTask;
        }

        public void Stop()
        {
        }
    }
}
