/*
 * Wires interfaces to implementations in the shared Unity container. Types added with RegisterType
 * get a new instance on each resolve. RegisterInstance entries hand out the one object created
 * here, so the process and self monitors, the logger and the data service are shared.
 */
using Calranex.Pulse.Categories;
using Calranex.Pulse.Commands;
using Calranex.Pulse.Data;
using Unity;

namespace Calranex.Pulse
{
  public class Registrar : IServiceRegistrar
  {
    /// <summary>
    /// Empty; all setup is done in RegisterServices.
    /// </summary>
    public void LoadConfiguration()
    {
    }

    public void RegisterServices()
    {
      Container.Services
        .RegisterType<ICategoryBuilder, CategoryBuilder>()
        .RegisterType<ICategoryStore, CategoryStore>();

      Container.Services
        .RegisterType<IOperatingSystemDetector, OperatingSystem>()
        .RegisterType<INetworkMonitor, NetworkMonitor>()
        .RegisterInstance<IProcessMonitor>(new ProcessMonitor())
        .RegisterInstance<ISelfMonitor>(new SelfMonitor())
        .RegisterType<ICommandProvider, SettingsFileCommandProvider>()
        .RegisterType<ICommandRunner, CommandRunner>();

      // One logger, to the log file and the event log, and one data service serve every service.
      Container.Services
        .RegisterInstance<ILogger>(new ComboLogger(new ILogger[] { new TraceLogger(true), new EventLogger("Calranex VNI Pulse") }))
        .RegisterInstance<IDataService>(DataServiceFactory.GetDataService());
    }
  }
}
