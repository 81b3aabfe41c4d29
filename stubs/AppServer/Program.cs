// Stand-in for the KNmLorlenor application server: serves IKNmLorlenorWCF at net.tcp://localhost:PORT/KNmLorlenorWCF.
using System;
using System.ServiceModel;
using ComBridge.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8523") + "/KNmLorlenorWCF";
            ServiceHost host = Open(address);
            Console.WriteLine(address);
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Open(string address)
        {
            var host = new ServiceHost(typeof(AppServerService));
            KactusDiscovery.KnownTypesBehavior.AddTo(host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address));
            host.Open();
            return host;
        }
    }
}
