// Stand-in for Ninject's kernel: resolves bindings made by modules, building objects by reflection through their
// [Inject] (or widest resolvable) constructor and [Inject] properties; singleton bindings share one instance.
namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Ninject.Infrastructure;
    using Ninject.Modules;
    using Ninject.Planning.Bindings;
    using Ninject.Syntax;

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Method)]
    public class InjectAttribute : Attribute
    {
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public interface IKernel : IBindingRoot, IDisposable
    {
        object Get(Type service);
        IEnumerable<object> GetAll(Type service);
        IEnumerable<IBinding> GetBindings(Type service);
        void Load(IEnumerable<INinjectModule> modules);
        void Load(IEnumerable<Assembly> assemblies);
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            return (T)kernel.Get(typeof(T));
        }

        public static IEnumerable<T> GetAll<T>(this IKernel kernel)
        {
            return kernel.GetAll(typeof(T)).Cast<T>();
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly List<IBinding> bindings = new List<IBinding>();
        private readonly Dictionary<IBindingConfiguration, object> singletons = new Dictionary<IBindingConfiguration, object>();
        private readonly object sync = new object();

        public StandardKernel(params INinjectModule[] modules)
        {
            Load(modules);
        }

        public void Load(IEnumerable<INinjectModule> modules)
        {
            foreach (var module in modules)
                module.OnLoad(this);
        }

        /// <summary>Loads every public, non-abstract module class found in the assemblies.</summary>
        public void Load(IEnumerable<Assembly> assemblies)
        {
            Load(assemblies.SelectMany(ExportedTypes)
                .Where(t => IsAssignable(typeof(INinjectModule), t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (INinjectModule)Activator.CreateInstance(t)));
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingBuilder<T>(this, typeof(T));
        }

        /// <summary>The public types of an assembly that load (where a type's base library is absent, the others).</summary>
        public static IEnumerable<Type> ExportedTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null && t.IsPublic);
            }
        }

        /// <summary>False also for a type that does not load (a field or base type from an absent library).</summary>
        public static bool IsAssignable(Type service, Type type)
        {
            try
            {
                return service.IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        public void AddBinding(IBinding binding)
        {
            lock (sync)
                bindings.Add(binding);
        }

        public IEnumerable<IBinding> GetBindings(Type service)
        {
            lock (sync)
                return bindings.Where(b => b.Service == service).ToList();
        }

        public object Get(Type service)
        {
            var matching = GetBindings(service).ToList();
            if (matching.Count > 1)
                throw new ActivationException("More than one matching bindings are available for " + service.FullName + ".");
            if (matching.Count == 1)
                return Resolve(matching[0].BindingConfiguration);
            if (service == typeof(IKernel) || service == typeof(StandardKernel))
                return this;
            if (service.IsClass && !service.IsAbstract && !service.ContainsGenericParameters)
                return Create(service);
            throw new ActivationException("No matching bindings are available for " + service.FullName + ", and the type is not self-bindable.");
        }

        public IEnumerable<object> GetAll(Type service)
        {
            return GetBindings(service).Select(b => Resolve(b.BindingConfiguration)).ToList();
        }

        private object Resolve(IBindingConfiguration configuration)
        {
            if (configuration.Constant != null)
                return configuration.Constant;
            if (!configuration.IsSingleton)
                return Create(configuration.Implementation);
            lock (sync)
            {
                object instance;
                if (!singletons.TryGetValue(configuration, out instance))
                {
                    instance = Create(configuration.Implementation);
                    singletons[configuration] = instance;
                }
                return instance;
            }
        }

        private object Create(Type type)
        {
            var constructors = type.GetConstructors();
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true))
                ?? constructors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (constructor == null)
                throw new ActivationException("No constructor of " + type.FullName + " can be resolved.");
            object instance;
            try
            {
                instance = constructor.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            for (var t = type; t != null; t = t.BaseType)
                foreach (var property in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(p => p.CanWrite && p.IsDefined(typeof(InjectAttribute), true)))
                    property.SetValue(instance, Get(property.PropertyType), null);
            return instance;
        }

        private bool CanResolve(Type service)
        {
            return GetBindings(service).Any() || service == typeof(IKernel)
                   || (service.IsClass && !service.IsAbstract && !service.ContainsGenericParameters && service != typeof(string) && !service.IsArray);
        }

        public void Dispose()
        {
            lock (sync)
            {
                foreach (var disposable in singletons.Values.OfType<IDisposable>())
                    disposable.Dispose();
                singletons.Clear();
            }
        }
    }
}

namespace Ninject.Infrastructure
{
    using Ninject.Planning.Bindings;

    public interface IHaveBindingConfiguration
    {
        IBindingConfiguration BindingConfiguration { get; }
    }
}

// Namespaces callers import without using a type from them.
namespace Ninject.Parameters
{
    internal static class NamespaceMarker
    {
    }
}

namespace Ninject.Extensions.Factory
{
    internal static class NamespaceMarker
    {
    }
}
