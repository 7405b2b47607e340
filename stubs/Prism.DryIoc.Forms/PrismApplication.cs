// Stand-in for Prism.DryIoc.Forms: PrismApplication and a small constructor-injection container.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer) { }

        protected override IContainerExtension CreateContainerExtension() => new DryIocContainerExtension();
    }

    /// <summary>
    /// Registrations map a type to its implementation, kept once (singleton) or built anew; an
    /// unregistered concrete type is built through its longest public constructor.
    /// </summary>
    public class DryIocContainerExtension : IContainerExtension
    {
        class Registration
        {
            public Type Implementation;
            public bool IsSingleton;
            public object Instance;
        }

        readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            lock (_registrations) _registrations[type] = new Registration { Implementation = instance.GetType(), IsSingleton = true, Instance = instance };
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            lock (_registrations) _registrations[from] = new Registration { Implementation = to, IsSingleton = true };
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            lock (_registrations) _registrations[from] = new Registration { Implementation = to };
            return this;
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] overrides)
        {
            foreach (var o in overrides)
                if (o.Type == type) return o.Instance;
            if (type == typeof(IContainerProvider) || type == typeof(IContainerExtension)) return this;
            Registration registration;
            lock (_registrations) _registrations.TryGetValue(type, out registration);
            if (registration == null)
            {
                if (type.IsAbstract || type.IsInterface) throw new InvalidOperationException($"{type.FullName} is not registered.");
                return Create(type, overrides);
            }
            if (!registration.IsSingleton) return Create(registration.Implementation, overrides);
            lock (registration)
                return registration.Instance ?? (registration.Instance = Create(registration.Implementation, overrides));
        }

        object Create(Type type, (Type Type, object Instance)[] overrides)
        {
            // The public constructor with the most parameters is always taken, and its parameters
            // are resolved recursively with no guard, so a dependency cycle recurses until the
            // stack overflows in this stub, whereas DryIoc detects a recursive dependency and
            // throws.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, overrides)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
