/*
 * Opens a WCF client channel for contract T over net.tcp with no security, and raises the message,
 * array and string read limits to 64 MiB.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        // Largest message, and largest array or string in it, that the client reads.
        private const int TamanoMaximo = 64 * 1024 * 1024;

        public ServiceWrapper(string servidor, string servicio)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = TamanoMaximo;
            binding.ReaderQuotas.MaxArrayLength = TamanoMaximo;
            binding.ReaderQuotas.MaxStringContentLength = TamanoMaximo;
            var factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
