using System;

using Unity;

namespace Calranex.Pulse {
  /// <summary>
  /// Wraps one Unity container. The parameterless constructor starts with an empty one.
  /// </summary>
  class Resolver {
    IUnityContainer resolver;
    public IUnityContainer Services {
      get {
        return resolver;
      }
    }

    public Resolver() : this(new UnityContainer()) { }
    public Resolver(IUnityContainer resolver) {
      if (resolver == null) {
        throw new ArgumentNullException("resolver");
      }

      this.resolver = resolver;
    }
  }
}
