/*
 * Finds IServiceRegistrar classes in assemblies, creates each through its parameterless
 * constructor, then runs LoadConfiguration on all of them before RegisterServices on all. A static
 * list remembers each scanned assembly so a later call skips it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calranex.Pulse {
  public static class ServiceRegistrar {
    static List<Assembly> registeredAssemblies = new List<Assembly>();

    public static void RegisterAllServices() {
      // Filters by name prefix, so any assembly whose full name starts with System or Microsoft is
      // skipped.
      var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"));
      RegisterAllServices(assemblies);
    }

    public static void RegisterAllServices(IEnumerable<Assembly> assemblies) {
      if (assemblies == null) {
        throw new ArgumentNullException("assemblies");
      }

      if (assemblies.Count() == 0) {
        throw new ArgumentException("assemblies");
      }

      var registrarType = typeof(IServiceRegistrar);
      var registrars = new List<IServiceRegistrar>();

      foreach (var assembly in assemblies) {
        // The assembly is marked before its types are read, so if GetTypes throws it stays marked
        // and is not scanned again.
        if (!registeredAssemblies.Contains(assembly)) {
          registeredAssemblies.Add(assembly);
          foreach (var type in assembly.GetTypes()) {
            if (type.IsClass && registrarType.IsAssignableFrom(type)) {
              try {
                // A class with no public parameterless constructor throws MissingMethodException
                // and is left out.
                var serviceRegistrar = (IServiceRegistrar)Activator.CreateInstance(type);
                registrars.Add(serviceRegistrar);
              } catch (MethodAccessException) {
              } catch (MissingMethodException) {
              }
            }
          }
        }
      }

      // All configuration loads finish before any registration starts.
      foreach (var serviceRegistrar in registrars) {
        serviceRegistrar.LoadConfiguration();
      }

      foreach (var serviceRegistrar in registrars) {
        serviceRegistrar.RegisterServices();
      }
    }

    public static void RegisterAllServices(Assembly assembly) {
      if (assembly == null) {
        throw new ArgumentNullException("assembly");
      }

      RegisterAllServices(new[] { assembly });
    }

    /// <summary>
    /// Bypasses the assembly list, so the same registrar can run repeatedly.
    /// </summary>
    public static void RegisterAllServices(IServiceRegistrar registrar) {
      if (registrar == null) {
        throw new ArgumentNullException("registrar");
      }

      registrar.LoadConfiguration();
      registrar.RegisterServices();
    }
  }
}
