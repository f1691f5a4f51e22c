/*
 * Contract for registrars; LoadConfiguration runs on every found registrar before any
 * RegisterServices.
 */
namespace Calranex.Pulse {
  public interface IServiceRegistrar {
    void LoadConfiguration();
    void RegisterServices();
  }
}
