using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Inventory.Droid;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Forms.Core;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alvevo.Tests.UI
{
    /// <summary>
    /// Sets Forms and the app up once, as the Android head does: Forms.Init of the Forms platform stand-in
    /// (Device.PlatformServices), then the Inventory Setup (the Core App.Initialize registrations, the
    /// Android services) and the Forms application (UI App, whose resources the pages look up). Then it
    /// stands where job 3 leaves the user: signed in to a company whose settings are cached (every section
    /// present with its defaults), so nothing is fetched.
    /// </summary>
    public sealed class FormsFixture
    {
        public FormsFixture()
        {
            Forms.Init(null, null);
            MvxSetup.EnsureInitialized<Setup>();
            Application = ((IMvxFormsSetup)MvxSetup.Instance).FormsApplication;
            // job 2 has been passed: the company list prompted its release notes once in this process
            SuppliersViewModel.IsReleaseNotesNotificationPrompted = true;
            SignInToCompany();
        }

        public Application Application { get; }

        /// <summary>The page the user sees: the top modal page, else the main page, inside its navigation page.</summary>
        public Page ShownPage
        {
            get
            {
                var main = Application.MainPage;
                var top = main.Navigation.ModalStack.LastOrDefault() ?? main;
                return top is NavigationPage navigation ? navigation.CurrentPage : top;
            }
        }

        /// <summary>Shows the application in the Forms host (on a blank main page if it has none), so its dialogs reach the host.</summary>
        public void Show()
        {
            if (Application.MainPage == null)
                Application.MainPage = new ContentPage();
            if (FormsHost.Application != Application)
                FormsHost.Show(Application);
        }

        /// <summary>Loads a view model as navigation loads it, without a parameter, and waits for the work its Initialize started.</summary>
        public static T Load<T>() where T : IMvxViewModel
        {
            var background = new BackgroundWork();
            var viewModel = background.Run(() => (T)Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(typeof(T)), null));
            background.WhenIdleAsync().GetAwaiter().GetResult();
            return viewModel;
        }

        /// <summary>Sets the signed-in user and the current company with its cached settings (again after a test clears them).</summary>
        public void SignInToCompany()
        {
            var supplier = new Supplier { Subdomain = "ui-" + Guid.NewGuid().ToString("N"), Name = "UI test company", Hostname = "localhost" };
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
            session.SetCurrentSupplier(supplier);
            session.SetCurrentUser(Filled(new WpUser { Id = 1, Email = "user@example.test", Capabilities = new[] { "read" } }));
            Mvx.IoCProvider.Resolve<ISettingsService>().SetCloudSettings(supplier, Filled(new WpCloudSettings()));
            var preferences = Mvx.IoCProvider.Resolve<IFastPreferencesService>();
            preferences.SetObject("SettingsPortal-" + supplier.Subdomain, Filled(new WpSettingsPortal()));
            preferences.SetObject("SiteMeta-" + supplier.Subdomain, Filled(new WpSiteMeta()));
        }

        /// <summary>Sets each unset settable section (an app model or a collection) to a new empty one, two levels down.</summary>
        static T Filled<T>(T model, int depth = 0)
        {
            foreach (var property in model.GetType().GetProperties().Where(p => p.CanWrite && p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var type = property.PropertyType;
                if (type.IsInterface && type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
                    type = typeof(List<>).MakeGenericType(type.GetGenericArguments()[0]); // a JSON list the server sends
                if (property.GetValue(model) != null || type.IsAbstract || type.IsInterface || type == typeof(string) || type.GetConstructor(Type.EmptyTypes) == null
                    || !(type.Namespace?.StartsWith("Alvevo") == true || typeof(IEnumerable).IsAssignableFrom(type)))
                    continue;
                var section = Activator.CreateInstance(type);
                property.SetValue(model, depth < 2 && !(section is IEnumerable) ? Filled(section, depth + 1) : section);
            }
            return model;
        }
    }

    /// <summary>
    /// The work the app hands to TaskScheduler.Current (BaseViewModel.RunInBackground starts its work there) while a
    /// test runs code through Run, and that work's continuations: run on the thread pool as by the default scheduler,
    /// and counted until done (the task an async lambda returns included), so that a test can wait for it to end.
    /// </summary>
    public sealed class BackgroundWork : TaskScheduler
    {
        int pending;

        /// <summary>Runs the code on this thread with this scheduler as TaskScheduler.Current.</summary>
        public T Run<T>(Func<T> code)
        {
            var task = new Task<T>(code);
            task.RunSynchronously(this);
            return task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until the work started through Run has ended; fails when it is still running after 30 s.</summary>
        public async Task WhenIdleAsync()
        {
            var timeout = TimeSpan.FromSeconds(30);
            var end = DateTime.UtcNow + timeout;
            while (Volatile.Read(ref pending) > 0)
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"{pending} pieces of background work still running after {timeout.TotalSeconds} s");
                await Task.Delay(10).ConfigureAwait(false);
            }
        }

        protected override void QueueTask(Task task)
        {
            Interlocked.Increment(ref pending);
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                TryExecuteTask(task);
                if (task is Task<Task> started && started.IsCompletedSuccessfully && started.Result != null)
                    started.Result.ContinueWith(_ => Interlocked.Decrement(ref pending), TaskScheduler.Default);
                else
                    Interlocked.Decrement(ref pending);
            }, null);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => !taskWasPreviouslyQueued && TryExecuteTask(task);

        protected override IEnumerable<Task> GetScheduledTasks() => Array.Empty<Task>();
    }

    /// <summary>Forms, IoC and the Forms application are process-wide: these tests run alone, one at a time.</summary>
    [CollectionDefinition("Forms", DisableParallelization = true)]
    public class FormsCollection : ICollectionFixture<FormsFixture>
    {
    }

    [Collection("Forms")]
    public class PageTests
    {
        const string Pages = "Alvevo.Arclight.Base.UI.Pages.";
        const string Segments = "Alvevo.Arclight.Base.UI.Views.PageSegments.";
        const string ViewModels = "Alvevo.Arclight.Base.Core.ViewModels.";

        /// <summary>The parameters the jobs navigate with (Core's call sites), where they take no plain new().</summary>
        static readonly Dictionary<string, Func<object>> Parameters = new Dictionary<string, Func<object>>
        {
            ["SuppliersViewModel"] = () => null, // navigated to without one
            ["RootViewModel"] = () => new RootViewModelParameter(false),
            ["SuccessfulStockOperationViewModel"] = () => new StockOperationCartParameter(new WpOrder { Id = 7 }, InventoryMode.StockIn),
            ["ManufactureViewModel"] = () => new StockOperationCartParameter(null, InventoryMode.StockItemAssembly),
            ["ZxingBarcodeScannerViewModel"] = () => new ZxingBarcodeScannerParameter(ScanningMode.ScanOnce, null, isScanningCoupon: false, cartName: null),
            ["UserDetailsViewModel"] = () => new UserDetailsParameter(UserDetailsMode.EditMode, "User details", 0, (BaseViewModel)Mvx.IoCProvider.IoCConstruct(typeof(MoreViewModel))),
            ["CustomerStatementViewModel"] = () => new CustomerStatementParameter { Mode = DetailsMode.AgeingReportExternal, User = new WpUser { Id = 2 } },
            ["SignInWithPhoneViewModel"] = () => new PhonePageParameter("0123456789", true, true),
            ["TierBenefitViewModel"] = () => new TierBenefitPageParameter(isShowingPendingApproval: false),
            ["RegisterViewModel"] = () => null, // SignInViewModel navigates to it without one
            ["CouponDetailsViewModel"] = () => new ConsumerCouponItem { StartDateUtc = DateTime.UtcNow, EndDateUtc = DateTime.UtcNow.AddDays(30) },
            ["StampProgramViewModel"] = () => new StampDetailPageParameter(new StampProgramItem(), null),
            ["ProductLicenseViewModel"] = () => new ProductLicenseParameter { SelectedUser = new WpUser { Id = 2 } },
            ["PaymentDetailsViewModel"] = () => new PaymentDetailsParameter(new WpOrder { Id = 8 }),
            ["TripDetailsViewModel"] = () => new TripItemViewModel(new LvTrip { Id = 9, Status = "draft", StartedAtScheduled = DateTime.UtcNow }, new WpUser { Id = 1 }),
            ["OrderViewModel"] = () => new OrderParameter(new WpOrder { Id = 10 }, isInventoryRelatedOrder: false),
            ["InventoryOrderDetailsViewModel"] = () => new OrderParameter(new WpOrder { Id = 11 }, isInventoryRelatedOrder: true),
            ["StockCountDetailsViewModel"] = () => new StockCountDetailsParameter { Branch = new WpBranch(), StockCountEvent = new WpStockCountEvent(), IsStockCountEventStarted = true },
        };

        readonly FormsFixture forms;

        public PageTests(FormsFixture forms)
        {
            this.forms = forms;
        }

        /// <summary>
        /// Each page (or tab segment) a job of shared/JOBS.md shows, and each screen or view brought into the
        /// build with its XAML: its view model is built through IoC (the view-model loader, or the tab's
        /// BottomTabFactory meta as RootPage does), the page through its constructor (XAML load), then bound
        /// as the presenter binds it. Cases left out say why they fail.
        /// </summary>
        [Theory]
        [InlineData(Pages + "SignInPage", "SignInViewModel", "rdUat")]
        [InlineData(Pages + "SignInWithEmailPage", "SignInWithEmailViewModel", "emailEntryInput")]
        [InlineData(Pages + "SuppliersPage", "SuppliersViewModel", "menuStack")]
        [InlineData(Pages + "RootPage", "RootViewModel", "bottomTabView")]
        [InlineData(Segments + "StockOperationCartPageSegmentView", "BottomTabFactory.StockInTab", "listView")]
        [InlineData(Segments + "StockOperationCartPageSegmentView", "BottomTabFactory.StockOutTab", "listView")]
        [InlineData(Pages + "DestinationsPage", "DestinationsViewModel", "locationsListView")]
        [InlineData(Pages + "History.HistoryPageSegmentView", "BottomTabFactory.HistoryTab", "historyOrderTempate")]
        [InlineData(Pages + "History.HistoryPage", "HistoryViewModel", null)]
        [InlineData(Pages + "PartialEditOrderPage", "PartialEditOrderViewModel", null)]
        [InlineData(Pages + "Catalogs.ProductSelectionCatalogPage", "Catalogs.ProductSelectionCatalogViewModel", "listView")]
        [InlineData(Pages + "CatalogSearchPage", "CatalogSearchViewModel", null)]
        [InlineData(Pages + "NewProductScanningPage", "NewProductScanningViewModel", "scannerView")]
        [InlineData(Pages + "NewBatchPage", "NewBatchViewModel", null)]
        [InlineData(Pages + "NewBatchBarcodeScannerPage", "NewBatchBarcodeScannerViewModel", "scannerView")]
        [InlineData(Pages + "NewSerialNumberPage", "NewSerialNumberViewModel", null)]
        [InlineData(Pages + "NewSerialNumberBarcodeScannerPage", "NewSerialNumberBarcodeScannerViewModel", "scannerView")]
        [InlineData(Pages + "SuccessfulStockOperationPage", "SuccessfulStockOperationViewModel", null)]
        [InlineData(Pages + "InventoryOrderDetailsPage", "InventoryOrderDetailsViewModel", "segmentedControl")]
        [InlineData(Segments + "StockCountPageSegmentView", "BottomTabFactory.StockCountTab", "searchEntry")]
        [InlineData(Pages + "StockCountDetailsPage", "StockCountDetailsViewModel", "segmentedControl")]
        [InlineData(Pages + "Catalogs.ProductStockCountCatalogPage", "Catalogs.ProductStockCountCatalogViewModel", "AttachmentPanel")]
        [InlineData(Pages + "ViewImageAttachmentPage", "ViewImageAttachmentViewModel", "zoomableContainer")]
        [InlineData(Pages + "OrderNotesPage", "OrderNotesViewModel", "stack")]
        [InlineData(Pages + "PdfViewerPage", "PdfViewerViewModel", "pageNumberEntry")]
        [InlineData(Pages + "PerformTaskPage", "PerformTaskViewModel", null)]
        [InlineData(Pages + "ManufacturePage", "ManufactureViewModel", null)]
        [InlineData(Pages + "SelectDocumentPage", "SelectDocumentViewModel", "orderListView")]
        [InlineData(Pages + "PushNotificationsPage", "PushNotificationsViewModel", null)]
        [InlineData(Pages + "SyncManagerPage", "SyncManagerViewModel", "syncTabView")]
        [InlineData(Segments + "MorePageSegmentView", "BottomTabFactory.SettingsTab", null)]
        [InlineData(Pages + "ZxingBarcodeScannerSettingPage", "ZxingBarcodeScannerSettingViewModel", null)]
        [InlineData(Pages + "ZxingBarcodeScannerPage", "ZxingBarcodeScannerViewModel", "scannerView")]
        [InlineData(Pages + "UserDetailsPage", "UserDetailsViewModel", null)]
        [InlineData(Pages + "SubUserPage", "SubUserViewModel", null)]
        [InlineData(Pages + "LanguageSettingsPage", "LanguageSettingsViewModel", "listView")]
        [InlineData(Pages + "DetailsPage", "DetailsViewModel", null)]
        [InlineData(Pages + "WebViewPage", "WebViewViewModel", null)]
        [InlineData(Pages + "CouponDetailsPage", "CouponDetailsViewModel", "InitialLoadingPanel")]
        [InlineData(Pages + "CouponListPage", "CouponListViewModel", "btCancelRedeem")]
        [InlineData(Pages + "RegisterPage", "RegisterViewModel", "btOk")]
        [InlineData(Pages + "RewardPointsHistoryPage", "RewardPointsHistoryViewModel", "filterControl")]
        [InlineData(Pages + "StampProgramPage", "StampProgramViewModel", "InitialLoadingPanel")]
        [InlineData(Pages + "ProductLicensePage", "ProductLicenseViewModel", null)]
        [InlineData(Pages + "PaymentDetailsPage", "PaymentDetailsViewModel", null)]
        [InlineData(Pages + "ConsumerHomePage", "ConsumerHomeViewModel", null)]
        [InlineData(Pages + "TripDetailsPage", "TripDetailsViewModel", null)]
        [InlineData(Pages + "NewProductSelectionPage", "NewProductSelectionViewModel", "searchEntry")]
        [InlineData(Pages + "OrderPromptingCatalogPage", "OrderPromptingCatalogViewModel", "boFilters")]
        [InlineData(Pages + "MixSkuPage", "MixedSkuCatalogViewModel", "SearchEntry")]
        [InlineData(Pages + "OrderPage", "OrderViewModel", "cartItemsListView")]
        [InlineData("Alvevo.Arclight.Base.UI.Views.SelectedUserView", null, null)]
        [InlineData("Alvevo.Arclight.Base.UI.Views.VolumePricingTiersDetailsView", null, null)]
        [InlineData("Alvevo.Arclight.Base.UI.Views.Templates.CustomerOverviewDetailsView", null, null)]
        [InlineData("Alvevo.Arclight.Base.UI.Views.Templates.EditFinishGoodItemView", null, null)]
        [InlineData(Pages + "History.ProductCentricView", null, "searchEntry")]
        [InlineData(Pages + "WarrantyPage", "WarrantyTaskViewModel", "scannerView")]
        [InlineData(Pages + "TripListingPage", "TripListingViewModel", "SearchEntry")]
        [InlineData(Pages + "SchedulePage", "ScheduleViewModel", "customerDetails")]
        [InlineData("Alvevo.Arclight.Base.UI.Views.EditPriceAndCustomDiscountsView", null, null)]
        [InlineData("Alvevo.Arclight.Base.UI.Views.MultiPaymentMethods", null, null)]
        [InlineData(Pages + "TripSummaryPage", "TripSummaryViewModel", null)]
        [InlineData(Pages + "CompetitorPricingCatalogPage", "CompetitorPricingCatalogViewModel", null)]
        [InlineData(Pages + "CompetitorPricingPage", "CompetitorPricingViewModel", null)]
        [InlineData(Pages + "CustomerStatementPage", "CustomerStatementViewModel", null)]
        [InlineData(Pages + "PaymentSummaryPage", "PaymentSummaryViewModel", null)]
        [InlineData(Pages + "PlanogramPage", "PlanogramViewModel", null)]
        [InlineData(Pages + "PremiumRegisterPage", "PremiumRegisterViewModel", null)]
        [InlineData(Pages + "SelectPaymentMethodPage", "SelectPaymentMethodViewModel", null)]
        [InlineData(Pages + "ShippingAddressPage", "ShippingAddressViewModel", null)]
        [InlineData(Pages + "SignInWithPhonePage", "SignInWithPhoneViewModel", "PhoneNumberEntry")]
        [InlineData(Pages + "SurveyPage", "SurveyViewModel", "rdSimilacMum")]
        [InlineData(Pages + "TierBenefitPage", "TierBenefitViewModel", null)]
        public async Task PageOfAJobOpensWithItsViewModel(string pageTypeName, string viewModelName, string namedElement)
        {
            Assert.Same(forms.Application, Application.Current);
            var background = new BackgroundWork();
            var pageType = typeof(BottomTabFactory).Assembly.GetType(pageTypeName, throwOnError: true);
            object viewModel = null;
            if (viewModelName == null)
            {
                // a view no page holds yet: it shows what its own bindable properties are set to
            }
            else if (viewModelName.StartsWith(nameof(BottomTabFactory) + "."))
            {
                var tab = (BottomTabMeta)typeof(BottomTabFactory).GetProperty(viewModelName.Split('.')[1]).GetValue(null);
                Assert.Equal(pageType, tab.ViewSegmentType);
                viewModel = tab.ViewModel;
                // as BoTabViewItem.LoadViewAsync: the tab's view model is initialized before its view is loaded
                await background.Run(() => tab.ViewModel.Initialize());
            }
            else
            {
                // as navigation does, through the view-model loader: built through IoC, Prepare, Prepare(parameter)
                // with the parameter the job passes, then Initialize started and left running while the page is built
                var viewModelType = typeof(Alvevo.Arclight.Base.Core.App).Assembly.GetType(ViewModels + viewModelName, throwOnError: true);
                var withParameter = viewModelType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxViewModel<>));
                var parameter = Parameters.TryGetValue(viewModelName, out var build) ? build() : withParameter == null ? null : Activator.CreateInstance(withParameter.GetGenericArguments()[0]);
                var loader = Mvx.IoCProvider.Resolve<IMvxViewModelLoader>();
                var request = new MvxViewModelRequest(viewModelType);
                viewModel = background.Run(() => parameter == null
                    ? loader.LoadViewModel(request, null)
                    : loader.GetType().GetMethods().Single(m => m.Name == nameof(loader.LoadViewModel) && m.IsGenericMethod)
                        .MakeGenericMethod(withParameter.GetGenericArguments()[0]).Invoke(loader, new[] { request, parameter, null, null }));
            }

            var view = (Element)Activator.CreateInstance(pageType);
            if (view is IMvxPage page)
                page.ViewModel = (IMvxViewModel)viewModel;
            else
                view.BindingContext = viewModel;

            Assert.Same(viewModel, view.BindingContext);
            // the view model's background work (started as navigation starts it) ends within the case, then the page
            // closes as the presenter closes it (the view model leaves the app's events)
            await background.WhenIdleAsync();
            (viewModel as IMvxViewModel)?.ViewDestroy(true);
            Assert.NotNull(view is ContentPage contentPage ? contentPage.Content : view is ContentView contentView ? contentView.Content : ((Layout<View>)view).Children.FirstOrDefault());
            // every x:Name element of the XAML was created and found by InitializeComponent
            foreach (var field in pageType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(f => f.IsDefined(typeof(GeneratedCodeAttribute))))
                Assert.True(field.GetValue(view) != null, field.Name + " was not set by the XAML");
            if (namedElement == null)
                return;
            var element = view.FindByName<object>(namedElement);
            Assert.NotNull(element);
            if (element is TabView tabs)
                Assert.NotEmpty(tabs.TabItems); // a tab view shows its tabs (RootPage builds them when bound)
        }

        /// <summary>The schedule's customer details show only while its view model shows the popup, not over the list on opening.</summary>
        [Fact]
        public async Task ScheduleCustomerDetailsFollowThePopupFlag()
        {
            var background = new BackgroundWork();
            var viewModel = (ScheduleViewModel)background.Run(() => Mvx.IoCProvider.Resolve<IMvxViewModelLoader>()
                .LoadViewModel(new MvxViewModelRequest(typeof(ScheduleViewModel)), new ScheduleParemeter(), null));
            var page = new Alvevo.Arclight.Base.UI.Pages.SchedulePage();
            ((IMvxPage)page).ViewModel = viewModel;
            await background.WhenIdleAsync();
            var customerDetails = page.FindByName<View>("customerDetails");

            Assert.False(viewModel.IsPopupVisible);
            Assert.False(customerDetails.IsVisible);
            viewModel.IsPopupVisible = true;
            Assert.True(customerDetails.IsVisible);
            viewModel.ViewDestroy(true);
        }
    }
}
