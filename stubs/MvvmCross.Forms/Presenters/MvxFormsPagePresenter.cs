// Stand-in for MvvmCross.Forms (not served here): the page presenter. For XViewModel it builds
// XPage from the view assemblies (the UI assembly), binds the view model, and presents it as the
// page's presentation attribute says (IMvxOverridePresentationAttribute first, then the attribute on
// the page type, else a content page in a NavigationPage): Application.MainPage (first page or
// NoHistory), a push on the NavigationPage shown, a modal, or a tab of the TabbedPage shown.
// Close pops / removes the view model's page. Pages the user leaves (back) destroy their view model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters
{
    /// <summary>
    /// Shows and closes view model pages with Xamarin.Forms navigation directly. Only tabbed and
    /// content presentation attributes get branches of their own. Any other page attribute ends up
    /// as a push or as the main page.
    /// </summary>
    public class MvxFormsPagePresenter : IMvxViewPresenter
    {
        private readonly Func<Application> _application;
        private readonly MvxViewModelViewTypeFinder _viewFinder;
        private readonly HashSet<IMvxViewModel> _closing = new HashSet<IMvxViewModel>();
        private Application _subscribedApplication;

        public MvxFormsPagePresenter(Func<Application> application, IEnumerable<Assembly> viewAssemblies)
        {
            _application = application;
            _viewFinder = new MvxViewModelViewTypeFinder(viewAssemblies, typeof(Page));
        }

        protected Application FormsApplication
        {
            get
            {
                var application = _application();
                if (application != _subscribedApplication)
                {
                    application.ModalPopped += OnModalPopped;
                    _subscribedApplication = application;
                }
                return application;
            }
        }

        public Task<bool> Show(MvxViewModelRequest request) => OnMainThread(() => ShowPage(request));

        public Task<bool> Close(IMvxViewModel viewModel) => OnMainThread(() => ClosePage(viewModel));

        protected virtual async Task<bool> ShowPage(MvxViewModelRequest request)
        {
            var viewModel = request.ViewModelInstance;
            var pageType = _viewFinder.FindTypeOrNull(request.ViewModelType, "Page")
                           ?? throw new MvxException("No page for " + request.ViewModelType.Name + " in the view assemblies");
            var page = CreatePage(pageType);
            if (page is IMvxPage mvxPage)
                mvxPage.ViewModel = viewModel;
            else
                page.BindingContext = viewModel;
            viewModel?.ViewCreated();

            var attribute = (page as IMvxOverridePresentationAttribute)?.PresentationAttribute(request)
                            ?? pageType.GetCustomAttribute<MvxBasePresentationAttribute>(true)
                            ?? new MvxContentPagePresentationAttribute();
            // An attribute that is not a page presentation attribute is treated as a plain content
            // page here. Master-detail and carousel attributes take the push-or-root path below as
            // ordinary pages. MvvmCross's Forms presenter instead builds the matching
            // master-detail or carousel page for each of these attributes.
            var presentation = attribute as MvxPagePresentationAttribute ?? new MvxContentPagePresentationAttribute();

            var application = FormsApplication;
            if (presentation is MvxTabbedPagePresentationAttribute && ShownPages(application).OfType<TabbedPage>().LastOrDefault() is TabbedPage tabs)
            {
                tabs.Children.Add(Wrap(page, presentation.WrapInNavigationPage));
                return true;
            }

            if (presentation is MvxContentPagePresentationAttribute content && content.ModalPresentationStyle != MvxModalPresentationStyle.None && application.MainPage != null)
            {
                await application.MainPage.Navigation.PushModalAsync(Wrap(page, presentation.WrapInNavigationPage), presentation.Animated);
                return true;
            }

            var navigationPage = presentation.NoHistory ? null : TopNavigationPage(application);
            if (navigationPage != null)
            {
                await navigationPage.PushAsync(page, presentation.Animated);
                return true;
            }

            // First page, NoHistory, or nothing to push on: the page becomes the root.
            var previous = AllPages(application).ToList();
            application.MainPage = Wrap(page, presentation.WrapInNavigationPage);
            foreach (var old in previous.Select(ViewModelOf).Where(vm => vm != null && vm != viewModel).Distinct())
                old.ViewDestroy(true);
            return true;
        }

        protected virtual async Task<bool> ClosePage(IMvxViewModel viewModel)
        {
            var application = FormsApplication;
            _closing.Add(viewModel);
            try
            {
                var modals = application.MainPage?.Navigation.ModalStack ?? new List<Page>();
                var topModal = modals.LastOrDefault();
                if (topModal != null && (ViewModelOf(topModal) == viewModel
                                         || topModal is NavigationPage only && only.Navigation.NavigationStack.Count == 1 && ViewModelOf(only.RootPage) == viewModel))
                {
                    await application.MainPage.Navigation.PopModalAsync(true);
                    return true;
                }

                foreach (var navigationPage in modals.Reverse().Concat(new[] { application.MainPage }).SelectMany(Containers).OfType<NavigationPage>())
                {
                    var stack = navigationPage.Navigation.NavigationStack;
                    var index = stack.ToList().FindIndex(p => ViewModelOf(p) == viewModel);
                    if (index <= 0)
                        continue;
                    if (index == stack.Count - 1)
                        await navigationPage.PopAsync(true);
                    else
                        navigationPage.Navigation.RemovePage(stack[index]);
                    return true;
                }

                foreach (var tabs in AllPages(application).OfType<TabbedPage>())
                {
                    var tab = tabs.Children.FirstOrDefault(p => ViewModelOf(p) == viewModel || p is NavigationPage n && ViewModelOf(n.RootPage) == viewModel);
                    if (tab == null)
                        continue;
                    tabs.Children.Remove(tab);
                    return true;
                }

                MvxTrace("Close: the page of " + viewModel.GetType().Name + " is not shown or is the root page");
                return false;
            }
            finally
            {
                _closing.Remove(viewModel);
            }
        }

        protected virtual Page CreatePage(Type pageType)
        {
            try
            {
                return (Page)Activator.CreateInstance(pageType);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private Page Wrap(Page page, bool wrapInNavigationPage)
        {
            if (!wrapInNavigationPage)
                return page;
            var navigationPage = new NavigationPage(page);
            navigationPage.Popped += OnPopped;
            return navigationPage;
        }

        /// <summary>The NavigationPage to push on: in the top modal, else in the main page.</summary>
        private static NavigationPage TopNavigationPage(Application application)
        {
            return ShownPages(application).OfType<NavigationPage>().LastOrDefault();
        }

        /// <summary>Pages shown, outermost first: the top modal (or the main page) and the current page of each container.</summary>
        private static IEnumerable<Page> ShownPages(Application application)
        {
            var top = application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
            return Containers(top);
        }

        private static IEnumerable<Page> Containers(Page page)
        {
            for (var current = page; current != null; current = (current as IPageContainer<Page>)?.CurrentPage)
            {
                yield return current;
                if (!(current is IPageContainer<Page>))
                    yield break;
            }
        }

        /// <summary>Every page presented: the main page, the modals, and what they hold.</summary>
        private static IEnumerable<Page> AllPages(Application application)
        {
            if (application.MainPage == null)
                return Enumerable.Empty<Page>();
            return new[] { application.MainPage }.Concat(application.MainPage.Navigation.ModalStack).SelectMany(Descendants);
        }

        private static IEnumerable<Page> Descendants(Page page)
        {
            yield return page;
            var children = page is NavigationPage navigationPage ? navigationPage.Navigation.NavigationStack
                : page is TabbedPage tabs ? tabs.Children
                : (IEnumerable<Page>)new Page[0];
            foreach (var child in children.SelectMany(Descendants))
                yield return child;
        }

        private static IMvxViewModel ViewModelOf(Page page) => (page as IMvxPage)?.ViewModel ?? page?.BindingContext as IMvxViewModel;

        private void OnPopped(object sender, NavigationEventArgs e) => DestroyLeft(e.Page);

        private void OnModalPopped(object sender, ModalPoppedEventArgs e) => DestroyLeft(e.Modal);

        /// <summary>A page the user left (back): its view model (and those of the pages it held) is destroyed.</summary>
        private void DestroyLeft(Page page)
        {
            foreach (var viewModel in Descendants(page).Select(ViewModelOf).Where(vm => vm != null && !_closing.Contains(vm)).Distinct().ToList())
            {
                viewModel.ViewDestroy(true);
                // Left without a result: the caller's awaited Navigate gets default.
                (viewModel.GetType().GetProperty("CloseCompletionSource")?.GetValue(viewModel) as TaskCompletionSource<object>)?.TrySetCanceled();
            }
        }

        private static void MvxTrace(string message) => Console.Error.WriteLine("[mvx] " + message);

        private static Task<bool> OnMainThread(Func<Task<bool>> work)
        {
            if (Device.PlatformServices == null || !Device.IsInvokeRequired)
                return work();
            return Device.InvokeOnMainThreadAsync(work);
        }
    }
}
