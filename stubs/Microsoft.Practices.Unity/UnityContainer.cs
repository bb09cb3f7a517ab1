// Stand-in for Unity 2 (Microsoft.Practices.Unity): the container, which registers types and instances and builds objects with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Holds one registration per (type, name); registering again under the same pair replaces the former one.
    /// A resolve builds the registered class through its constructor with the most parameters, each argument
    /// resolved from the container; an unregistered concrete class is built the same way.
    /// </summary>
    public class UnityContainer : IUnityContainer
    {
        private readonly List<ContainerRegistration> registrations = new List<ContainerRegistration>();
        private readonly object sync = new object();

        public UnityContainer()
        {
            RegisterInstance(typeof(IUnityContainer), null, this, new ContainerControlledLifetimeManager());
        }

        public IEnumerable<ContainerRegistration> Registrations
        {
            get { lock (sync) return registrations.ToArray(); }
        }

        /// <summary>
        /// The injection members are ignored here, while Unity applies them to the registration,
        /// for instance to choose a constructor or to set properties.
        /// </summary>
        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            if (to == null) throw new ArgumentNullException("to");
            if (from == null) from = to;
            if (!from.IsAssignableFrom(to))
                throw new ArgumentException(string.Format("The type {0} cannot be assigned to variables of type {1}.", to, from), "to");
            Store(new ContainerRegistration(from, name, to, lifetimeManager));
            return this;
        }

        public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime)
        {
            if (t == null) throw new ArgumentNullException("t");
            if (instance == null) throw new ArgumentNullException("instance");
            if (lifetime == null) throw new ArgumentNullException("lifetime");
            lifetime.SetValue(instance);
            Store(new ContainerRegistration(t, name, t, lifetime));
            return this;
        }

        /// <summary>
        /// The resolver overrides are ignored in this stub; Unity uses them to replace the
        /// dependencies they match for this one resolve.
        /// </summary>
        public object Resolve(Type t, string name, params ResolverOverride[] resolverOverrides)
        {
            if (t == null) throw new ArgumentNullException("t");
            try
            {
                return Build(t, name);
            }
            catch (Exception ex)
            {
                throw new ResolutionFailedException(t, name, ex);
            }
        }

        public IEnumerable<object> ResolveAll(Type t, params ResolverOverride[] resolverOverrides)
        {
            if (t == null) throw new ArgumentNullException("t");
            string[] names;
            lock (sync)
            {
                names = registrations.Where(r => r.RegisteredType == t && r.Name != null).Select(r => r.Name).ToArray();
            }
            return names.Select(name => Resolve(t, name)).ToList();
        }

        private void Store(ContainerRegistration registration)
        {
            lock (sync)
            {
                int index = registrations.FindIndex(r => r.RegisteredType == registration.RegisteredType && r.Name == registration.Name);
                if (index >= 0) registrations[index] = registration;
                else registrations.Add(registration);
            }
        }

        private object Build(Type t, string name)
        {
            ContainerRegistration registration;
            lock (sync)
            {
                registration = registrations.Find(r => r.RegisteredType == t && r.Name == name);
            }
            if (registration == null) return Construct(t);

            LifetimeManager lifetime = registration.LifetimeManager;
            if (lifetime == null) return Construct(registration.MappedToType);
            lock (lifetime)
            {
                object value = lifetime.GetValue();
                if (value == null)
                {
                    value = Construct(registration.MappedToType);
                    lifetime.SetValue(value);
                }
                return value;
            }
        }

        private object Construct(Type type)
        {
            if (type.IsInterface || type.IsAbstract || type.ContainsGenericParameters)
                throw new InvalidOperationException(string.Format(
                    "The type {0} is an interface or an abstract class and cannot be constructed; it has no type mapping.", type));
            // When several constructors share the largest parameter count, this stub takes the
            // first in GetConstructors order, whereas Unity throws; a constructor marked
            // InjectionConstructor is not looked for.
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException(string.Format("The type {0} has no public constructor.", type));

            // Only constructor parameters are injected here, unlike Unity, which also fills
            // properties marked Dependency and calls methods marked InjectionMethod.
            object[] arguments = constructor.GetParameters().Select(p => Build(p.ParameterType, null)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
