// Stand-in for MvvmCross (not served here): the IoC container behind Mvx.IoCProvider - singletons
// (instance, lazy factory, lazily constructed type), types built per resolve, and construction with
// constructor injection (the public constructor with the most parameters that all resolve).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using MvvmCross.Exceptions;

namespace MvvmCross.IoC
{
    /// <summary>
    /// MvvmCross's own IMvxIoCProvider has more members than these, among them RegisterType(Type,
    /// Type) and CreateChildContainer. This stub declares only these.
    /// </summary>
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly object _gate = new object();
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        [ThreadStatic] private static HashSet<Type> _underConstruction;

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_gate)
                return _resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (!TryGetResolver(type, out var resolver))
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = value as T;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            resolved = null;
            if (!TryGetResolver(type, out var resolver))
                return false;
            resolved = resolver();
            return true;
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            Register(typeof(TInterface), () => theObject);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), theConstructor);
        }

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            Register(tInterface, Once(tInterface, theConstructor));
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            Register(typeof(TFrom), () => IoCConstruct(typeof(TTo)));
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));
        }

        public void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), theConstructor);
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>
        /// Builds the type through the public constructor with the most parameters that all resolve
        /// (a parameter with a default value may stay unresolved).
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var underConstruction = _underConstruction ?? (_underConstruction = new HashSet<Type>());
            if (!underConstruction.Add(type))
                throw new MvxIoCResolveException("Circular dependency while constructing " + type.FullName);
            try
            {
                var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .ToList();
                if (constructors.Count == 0)
                    throw new MvxIoCResolveException("No public constructor on " + type.FullName);

                foreach (var constructor in constructors)
                {
                    var parameters = constructor.GetParameters();
                    if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                        continue;
                    var arguments = parameters
                        .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                        .ToArray();
                    try
                    {
                        return constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }

                var missing = constructors.Last().GetParameters()
                    .Where(p => !CanResolve(p.ParameterType) && !p.HasDefaultValue)
                    .Select(p => p.ParameterType.Name);
                throw new MvxIoCResolveException("Failed to construct " + type.FullName + ": cannot resolve " + string.Join(", ", missing));
            }
            finally
            {
                underConstruction.Remove(type);
            }
        }

        private void Register(Type type, Func<object> resolver)
        {
            lock (_gate)
                _resolvers[type] = resolver;
        }

        private bool TryGetResolver(Type type, out Func<object> resolver)
        {
            lock (_gate)
                return _resolvers.TryGetValue(type, out resolver);
        }

        /// <summary>A factory run once, on first resolve; a failed run is tried again next time.</summary>
        internal static Func<object> Once(Type type, Func<object> factory)
        {
            var gate = new object();
            object instance = null;
            var created = false;
            return () =>
            {
                lock (gate)
                {
                    if (!created)
                    {
                        instance = factory();
                        created = true;
                    }
                    return instance;
                }
            };
        }
    }
}
