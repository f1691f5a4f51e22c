using System;
using Unity;

namespace Calranex.Pulse.Start
{
    /// <summary>
    /// Starts the network monitor with every part's services, and stops it at Enter or at the end
    /// of standard input.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Container.AddServices(typeof(IUserSettingsStore).Assembly);
            Container.AddServices(typeof(INetworkMonitor).Assembly);
            INetworkMonitor monitor = Container.Services.Resolve<INetworkMonitor>();
            monitor.Start();
            Console.WriteLine("Calranex Pulse is monitoring; press Enter to stop.");
            Console.ReadLine();
            monitor.Stop();
        }
    }
}
