/*
 * Holds the process-wide configuration and a lazily built Unity container; the first read of
 * Services creates the container and scans loaded assemblies for registrars.
 */
using System.Reflection;

using Unity;

namespace Calranex.Pulse {
  public static class Container {
    private static Resolver resolver;
    private static Configuration config;
    private static object guard;

    public static Configuration Configuration {
      get {
        return config;
      }
    }

    public static IUnityContainer Services {
      get {
        lock (guard) {
          if (resolver == null) {
            resolver = new Resolver();
            ServiceRegistrar.RegisterAllServices();
          }
        }

        return resolver.Services;
      }
    }

    static Container() {
      guard = new object();
      config = new Configuration();
    }

    public static void AddServices(Assembly assembly) {
      ServiceRegistrar.RegisterAllServices(assembly);
    }

    public static void UnregisterAllServices() {
      // Assigns a fresh empty resolver rather than null, so a later Services read returns it
      // without rerunning registration.
      resolver = new Resolver();
    }
  }
}
