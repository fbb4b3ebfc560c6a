// Stand-in for Ninject's binding model and fluent syntax: Bind<T>().To<TImpl>()/ToSelf()/ToConstant(v).InSingletonScope(),
// modules (NinjectModule.Load) and the conventions extension Bind(x => x.From(asms).SelectAllClasses().InheritedFrom<T>().BindAllInterfaces()).
namespace Ninject.Planning.Bindings
{
    using System;

    public interface IBindingConfiguration
    {
        Type Implementation { get; set; }
        object Constant { get; set; }
        bool IsSingleton { get; set; }
    }

    public class BindingConfiguration : IBindingConfiguration
    {
        public Type Implementation { get; set; }
        public object Constant { get; set; }
        public bool IsSingleton { get; set; }
    }

    public interface IBinding : Ninject.Infrastructure.IHaveBindingConfiguration
    {
        Type Service { get; }
    }

    /// <summary>A service type served by a configuration; bindings sharing one configuration share its singleton.</summary>
    public class Binding : IBinding
    {
        public Binding(Type service, IBindingConfiguration configuration)
        {
            Service = service;
            BindingConfiguration = configuration;
        }

        public Type Service { get; private set; }
        public IBindingConfiguration BindingConfiguration { get; private set; }
    }
}

namespace Ninject.Syntax
{
    using System;
    using System.Collections.Generic;
    using Ninject.Infrastructure;
    using Ninject.Planning.Bindings;

    public interface IBindingRoot
    {
        IBindingToSyntax<T> Bind<T>();
        void AddBinding(IBinding binding);
    }

    public interface IBindingNamedWithOrOnSyntax<T> : IHaveBindingConfiguration
    {
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T> : IBindingNamedWithOrOnSyntax<T>
    {
        IBindingNamedWithOrOnSyntax<T> InSingletonScope();
    }

    public interface IBindingToSyntax<T> : IHaveBindingConfiguration
    {
        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();
        IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToConstant(T value);
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly IBindingRoot root;
        private readonly List<Type> services;

        public BindingBuilder(IBindingRoot root, params Type[] services)
        {
            this.root = root;
            this.services = new List<Type>(services);
            BindingConfiguration = new BindingConfiguration { Implementation = typeof(T) };
            foreach (var service in services)
                root.AddBinding(new Binding(service, BindingConfiguration));
        }

        public IBindingConfiguration BindingConfiguration { get; private set; }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
        {
            return To(typeof(T));
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T
        {
            return To(typeof(TImplementation));
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation)
        {
            BindingConfiguration.Implementation = implementation;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToConstant(T value)
        {
            BindingConfiguration.Constant = value;
            return this;
        }

        public IBindingNamedWithOrOnSyntax<T> InSingletonScope()
        {
            BindingConfiguration.IsSingleton = true;
            return this;
        }
    }

    public static class MultiBindingExtensions
    {
        internal static BindingBuilder<T1> BindMany<T1>(IBindingRoot root, params Type[] services)
        {
            return new BindingBuilder<T1>(root, services);
        }
    }
}

namespace Ninject.Modules
{
    using System;
    using Ninject.Planning.Bindings;
    using Ninject.Syntax;

    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>()
        {
            return Kernel.Bind<T>();
        }

        /// <summary>Binds four services to one configuration (one implementation, one singleton).</summary>
        public IBindingToSyntax<T1> Bind<T1, T2, T3, T4>()
        {
            return MultiBindingExtensions.BindMany<T1>(Kernel, typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        }
    }
}

namespace Ninject.Extensions.Conventions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Ninject.Extensions.Conventions.Syntax;
    using Ninject.Planning.Bindings;
    using Ninject.Syntax;

    public static class ExtensionsForIKernel
    {
        public static void Bind(this IBindingRoot kernel, Action<IFromSyntax> configure)
        {
            var syntax = new ConventionSyntax();
            configure(syntax);
            foreach (var type in syntax.Types())
                foreach (var service in syntax.Services(type))
                    kernel.AddBinding(new Binding(service, new BindingConfiguration { Implementation = type }));
        }
    }
}

namespace Ninject.Extensions.Conventions.Syntax
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public interface IFromSyntax
    {
        ISelectSyntax From(IEnumerable<Assembly> assemblies);
    }

    public interface ISelectSyntax
    {
        IJoinFilterWhereExcludeIncludeBindSyntax SelectAllClasses();
    }

    public interface IJoinFilterWhereExcludeIncludeBindSyntax
    {
        IJoinFilterWhereExcludeIncludeBindSyntax InheritedFrom<T>();
        void BindAllInterfaces();
    }

    internal class ConventionSyntax : IFromSyntax, ISelectSyntax, IJoinFilterWhereExcludeIncludeBindSyntax
    {
        private IEnumerable<Type> types = Enumerable.Empty<Type>();
        private Func<Type, IEnumerable<Type>> services = t => Enumerable.Empty<Type>();

        public ISelectSyntax From(IEnumerable<Assembly> assemblies)
        {
            types = assemblies.SelectMany(StandardKernel.ExportedTypes).ToList();
            return this;
        }

        public IJoinFilterWhereExcludeIncludeBindSyntax SelectAllClasses()
        {
            types = types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).ToList();
            return this;
        }

        public IJoinFilterWhereExcludeIncludeBindSyntax InheritedFrom<T>()
        {
            types = types.Where(t => StandardKernel.IsAssignable(typeof(T), t)).ToList();
            return this;
        }

        public void BindAllInterfaces()
        {
            services = t => t.GetInterfaces();
        }

        internal IEnumerable<Type> Types()
        {
            return types;
        }

        internal IEnumerable<Type> Services(Type type)
        {
            return services(type);
        }
    }
}
