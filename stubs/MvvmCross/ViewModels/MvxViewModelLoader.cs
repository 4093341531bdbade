// Stand-in for MvvmCross (not served here): building view models through IoC (constructor
// injection) with Prepare(), Prepare(parameter), then Initialize in that order, and finding the
// view type of a view model by name (XViewModel -> XPage / XView) in the view assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, Action<IMvxViewModel> beforeInitialize = null);

        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, Action<IMvxViewModel> beforeInitialize = null);
    }

    public class MvxDefaultViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, Action<IMvxViewModel> beforeInitialize = null)
        {
            var viewModel = Construct(request);
            Run(viewModel, savedState, () => { }, beforeInitialize);
            return viewModel;
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, Action<IMvxViewModel> beforeInitialize = null)
        {
            var viewModel = Construct(request);
            if (!(viewModel is IMvxViewModel<TParameter> withParameter))
                throw new Exceptions.MvxException(request.ViewModelType.FullName + " does not take a " + typeof(TParameter).Name + " parameter");
            Run(viewModel, savedState, () => withParameter.Prepare(param), beforeInitialize);
            return viewModel;
        }

        private static IMvxViewModel Construct(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            request.ViewModelInstance = viewModel;
            return viewModel;
        }

        /// <summary>
        /// Prepare(), Prepare(parameter), saved state, then Initialize - started here and left running
        /// (its task is InitializeTask), as the view is shown while it loads.
        /// </summary>
        private static void Run(IMvxViewModel viewModel, IMvxBundle savedState, Action prepareWithParameter, Action<IMvxViewModel> beforeInitialize)
        {
            viewModel.Prepare();
            prepareWithParameter();
            if (savedState != null)
                viewModel.ReloadState(savedState);
            beforeInitialize?.Invoke(viewModel);
            Task initialize;
            try
            {
                initialize = viewModel.Initialize() ?? Task.CompletedTask;
            }
            catch (Exception e)
            {
                initialize = Task.FromException(e);
            }
            viewModel.InitializeTask = initialize;
            initialize.ContinueWith(t => MvxTrace.Write(viewModel.GetType().Name + ".Initialize failed: " + t.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public class MvxViewModelViewTypeFinder
    {
        private readonly IEnumerable<Assembly> _viewAssemblies;
        private readonly Type _viewBaseType;
        private readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, string), Type> _found =
            new System.Collections.Concurrent.ConcurrentDictionary<(Type, string), Type>();

        /// <param name="viewAssemblies">where the views are</param>
        /// <param name="viewBaseType">what every view derives from (e.g. Xamarin.Forms.Page); null: any class</param>
        public MvxViewModelViewTypeFinder(IEnumerable<Assembly> viewAssemblies, Type viewBaseType)
        {
            _viewAssemblies = viewAssemblies ?? Enumerable.Empty<Assembly>();
            _viewBaseType = viewBaseType ?? typeof(object);
        }

        /// <summary>
        /// XViewModel -> the view named X + suffix (e.g. "Page"); among views of that name the one
        /// whose generic view-model argument is the view model wins. Without a named view, a view
        /// whose generic argument is the view model is taken. Null when there is none.
        /// </summary>
        public Type FindTypeOrNull(Type viewModelType, string viewSuffix)
        {
            return _found.GetOrAdd((viewModelType, viewSuffix), key => Find(key.Item1, key.Item2));
        }

        private Type Find(Type viewModelType, string viewSuffix)
        {
            var views = _viewAssemblies.SelectMany(SafeTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && _viewBaseType.IsAssignableFrom(t))
                .ToList();
            var name = viewModelType.Name;
            if (name.EndsWith("ViewModel", StringComparison.Ordinal))
                name = name.Substring(0, name.Length - "ViewModel".Length);
            var named = views.Where(t => t.Name == name + viewSuffix).ToList();
            return named.FirstOrDefault(t => ViewModelTypeOf(t) == viewModelType)
                   ?? named.FirstOrDefault(t => ViewModelTypeOf(t)?.IsAssignableFrom(viewModelType) ?? false)
                   ?? named.FirstOrDefault(t => ViewModelTypeOf(t) == null)
                   ?? views.FirstOrDefault(t => ViewModelTypeOf(t) == viewModelType);
        }

        /// <summary>The TViewModel of the first generic base class with a view-model argument.</summary>
        private static Type ViewModelTypeOf(Type viewType)
        {
            for (var t = viewType; t != null; t = t.BaseType)
            {
                if (!t.IsGenericType)
                    continue;
                var argument = t.GetGenericArguments().FirstOrDefault(a => typeof(IMvxViewModel).IsAssignableFrom(a));
                if (argument != null)
                    return argument;
            }
            return null;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
