// Stand-in for Unity 2 (Microsoft.Practices.Unity): the container interface and the registration record it lists.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// A dependency-injection container: types and instances are registered under a type and an optional
    /// name, and resolved later with their constructor dependencies taken from the container.
    /// </summary>
    public interface IUnityContainer
    {
        /// <summary>Maps <paramref name="from"/> (under <paramref name="name"/>) to the class <paramref name="to"/>;
        /// a null lifetime manager builds a new object on every resolve.</summary>
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers);

        /// <summary>Registers an existing object; resolving (t, name) returns it as it is.</summary>
        IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime);

        /// <summary>Returns the object registered under (t, name), or builds t when it is a concrete class.</summary>
        object Resolve(Type t, string name, params ResolverOverride[] resolverOverrides);

        /// <summary>Returns an object for each named registration of t; the unnamed one is left out.</summary>
        IEnumerable<object> ResolveAll(Type t, params ResolverOverride[] resolverOverrides);

        /// <summary>The registrations held, in the order they were first made.</summary>
        IEnumerable<ContainerRegistration> Registrations { get; }
    }

    /// <summary>One registration of a container.</summary>
    public class ContainerRegistration
    {
        internal ContainerRegistration(Type registeredType, string name, Type mappedToType, LifetimeManager lifetimeManager)
        {
            RegisteredType = registeredType;
            Name = name;
            MappedToType = mappedToType;
            LifetimeManager = lifetimeManager;
        }

        public Type RegisteredType { get; private set; }

        public string Name { get; private set; }

        public Type MappedToType { get; private set; }

        /// <summary>Null when every resolve builds a new object.</summary>
        public LifetimeManager LifetimeManager { get; private set; }
    }
}
