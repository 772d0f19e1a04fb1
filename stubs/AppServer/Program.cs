// Stand-in for the Kactus application server: hosts IAppServerService over net.tcp on the port given.
using System;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using KactusBridge.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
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
