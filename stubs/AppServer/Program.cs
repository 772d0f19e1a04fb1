// Stand-in for the Kactus application server: hosts IAppServerService over net.tcp on the port given.
using System;
using System.ServiceModel;
using System.Threading;
using KactusBridge.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        // Largest message, and largest array or string in it, that the server reads: as much as the client reads.
        private const int TamanoMaximo = 64 * 1024 * 1024;

        public static void Main(string[] args)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = TamanoMaximo;
            binding.ReaderQuotas.MaxArrayLength = TamanoMaximo;
            binding.ReaderQuotas.MaxStringContentLength = TamanoMaximo;
            var host = new ServiceHost(typeof(AppServerService));
            var address = "net.tcp://localhost:" + args[0] + "/KNmIcsdcWCF";
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), binding, address);
            foreach (var operation in endpoint.Contract.Operations)
                operation.Behaviors.Add(new ObjectArrayFormatter());
            host.Description.Behaviors.Add(new FaultReply());
            host.Open();
            Console.WriteLine("Escuchando en " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
