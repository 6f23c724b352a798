// Stand-in for Ninject (not served by any registry): a small container with what the plugin calls -
// modules, Bind<T>() with To<T>() (constructor injection) or ToMethod(), singleton and per-object scopes, Get<T>().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ninject.Modules;

namespace Ninject.Infrastructure.Disposal
{
    public abstract class DisposableObject : IDisposable
    {
        /// <summary>A module holds no resources here: there is nothing to release.</summary>
        public virtual void Dispose()
        {
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule : Infrastructure.Disposal.DisposableObject
    {
        public IKernel Kernel { get; private set; }

        public abstract void Load();

        public BindingSyntax<T> Bind<T>() => Kernel.Bind<T>();

        internal void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }
    }
}

namespace Ninject
{
    public interface IContext
    {
    }

    public interface IKernel
    {
        BindingSyntax<T> Bind<T>();

        T Get<T>();
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        public BindingSyntax<T> Bind<T>()
        {
            var binding = new Binding();
            lock (_bindings)
            {
                // Each Bind replaces the type's earlier binding here, unlike Ninject, which keeps
                // every binding and makes Get throw when more than one matches.
                _bindings[typeof(T)] = binding;
            }
            return new BindingSyntax<T>(this, binding);
        }

        public T Get<T>() => (T)Get(typeof(T));

        internal object Get(Type type)
        {
            Binding binding;
            lock (_bindings)
            {
                // An unbound type throws InvalidOperationException here, even for a concrete
                // class, unlike Ninject, which binds such a class to itself and throws
                // ActivationException otherwise.
                if (!_bindings.TryGetValue(type, out binding))
                {
                    throw new InvalidOperationException($"No binding is registered for {type.FullName}");
                }
            }
            return binding.Resolve(this);
        }
    }

    public sealed class Binding
    {
        private readonly ConditionalWeakTable<object, object> _instances = new ConditionalWeakTable<object, object>();

        internal Func<IContext, object> Create { get; set; }

        internal Func<IContext, object> Scope { get; set; }

        internal object Resolve(IContext context)
        {
            var scope = Scope?.Invoke(context);
            if (scope == null)
            {
                return Create(context);
            }
            lock (_instances)
            {
                return _instances.GetValue(scope, _ => Create(context));
            }
        }
    }

    public sealed class BindingSyntax<T>
    {
        private readonly StandardKernel _kernel;
        private readonly Binding _binding;

        internal BindingSyntax(StandardKernel kernel, Binding binding)
        {
            _kernel = kernel;
            _binding = binding;
        }

        public BindingSyntax<T> To<TImplementation>() where TImplementation : T
        {
            var constructor = typeof(TImplementation).GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .First();
            _binding.Create = context => constructor.Invoke(constructor.GetParameters()
                .Select(p => _kernel.Get(p.ParameterType))
                .ToArray());
            return this;
        }

        public BindingSyntax<T> ToMethod(Func<IContext, T> method)
        {
            _binding.Create = context => method(context);
            return this;
        }

        public void InSingletonScope() => InScope(context => _kernel);

        public void InScope(Func<IContext, object> scope) => _binding.Scope = scope;
    }
}
