// Stand-in for the Pulse web service: a small REST server on this machine that serves the
// operations the data library calls, with the project's own data contracts. Run it as
//   mono PulseService.exe <address> <port>
// and it serves http://<address>:<port>/Service.svc until it is stopped.
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;

namespace Calranex.Pulse.Stub
{
    static class Program
    {
        static void Main(string[] args)
        {
            var address = new Uri(string.Format("http://{0}:{1}/Service.svc", args[0], args[1]));
            var host = new WebServiceHost(new Service(), address);
            host.AddServiceEndpoint(typeof(IService), new WebHttpBinding { MaxReceivedMessageSize = 1 << 22 }, "");
            host.Open();
            Console.WriteLine("Pulse service stand-in listening on {0}", address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
