/*
 * Wraps one Unity container, a new one by default, exposing it through Services; a supplied
 * container must be non-null.
 */
using System;

using Unity;

namespace Calranex.Pulse {
  class Resolver {
    IUnityContainer container;
    public IUnityContainer Services {
      get {
        return container;
      }
    }

    public Resolver() : this(new UnityContainer()) { }
    public Resolver(IUnityContainer container) {
      if (container == null) {
        throw new ArgumentNullException("container");
      }

      this.container = container;
    }
  }
}
