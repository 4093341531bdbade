using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Inventory.Droid.Services;
using Alvevo.Tests.UI;
using MvvmCross;
using Xamarin.Essentials.Implementation;
using Xamarin.Forms;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// Rules under the ageing report, the history filters and the prices: the days of a debit note, the document view
    /// filters handed to a caller's list, the taxes taken off a product's prices and the volume tiers of a product.
    /// </summary>
    public class PricingAndFilterRuleTests
    {
        /// <summary>A debit note whose days cell holds a date counts the days from the document date to that date.</summary>
        [Fact]
        public async Task ADebitNoteCountsItsDaysUpToTheDateInItsDaysCell()
        {
            var html = "<table><tr><td>Date</td><td>Debit Note</td><td>Amount</td><td>Due Date</td><td>Remark</td></tr>"
                       + "<tr><td>01/03/2026</td><td>DN-0001</td><td>RM 50.00</td><td>11/03/2026</td><td></td></tr></table>";

            var documents = await new AgeingReportService(null, null, null, null, null, null).GetStatementDocumentsAsync(html);

            var debitNote = Assert.Single(documents);
            Assert.Equal(("Debit Note", 10), (debitNote.DocumentType, debitNote.DocumentDays));
        }

        /// <summary>SetBaseFilters fills the caller's list with the filters of the status group's document view.</summary>
        [Fact]
        public void BaseFiltersAreSetOnTheCallersList()
        {
            var session = CoreContainer.NewSession("filters-" + Guid.NewGuid().ToString("N"));
            var settings = CoreContainer.NewSettings(session);
            var view = new WpCloudDocumentView
            {
                Code = "open-orders", Statuses = new List<WpCloudDocumentViewStatus>(),
                Filters = new List<WpCloudDocumentViewAnnotation> { new WpCloudDocumentViewAnnotation { Name = "Pack Status", DisplayType = "pack_status_multi_select" } },
            };
            settings.SetCloudSettings(null, new WpCloudSettings { SettingsCatalog = new WpCloudSettingsCatalog(), Ordering = new WpCloudOrdering
            {
                DocumentViewConfiguration = new WpCloudDocumentViewConfiguration
                {
                    DocumentViewGroups = new List<WpCloudDocumentViewGroup> { new WpCloudDocumentViewGroup { Code = "open", DocumentViewCodes = new List<string> { "open-orders" } } },
                    DocumentViewList = new List<WpCloudDocumentView> { view },
                },
            } });
            var payments = Fake<IPaymentService>.Of((method, args) => new List<IPaymentMethod>());
            var service = new FilterService(session, settings, null, payments, new AppConfigurationService());
            var filters = new List<BaseFilter>();

            service.SetBaseFilters(filters, "open", null, null);

            Assert.Equal(new[] { "Pack Status" }, filters.Select(f => f.Name));
        }

        /// <summary>
        /// With prices stored including tax, each price GetPriceAfterTax is given has the tax taken off, and the
        /// product's own prices still get theirs taken off by ExcludeTax afterwards.
        /// </summary>
        [Fact]
        public void PricesAfterTaxLeaveTheProductsOwnPricesToExcludeTax()
        {
            var session = CoreContainer.NewSession("tax-" + Guid.NewGuid().ToString("N"));
            var preferences = new FastPreferencesService(new PreferencesImplementation());
            var settings = new SettingsService(session, preferences, null, null, null, null);
            settings.SetCloudSettings(null, new WpCloudSettings { SettingsWooCommerce = new WpSettingsWooCommerce { Taxes = new List<WpTax> { new WpTax { Class = "standard", RateInPercentage = 10 } } } });
            preferences.SetObject("SiteMeta-" + session.Supplier.Subdomain, new WpSiteMeta { Store = new WpSmStore { Meta = new WpSmStoreMeta { AreProductPricesInclusiveOfTax = true } } });
            var tax = new TaxService(settings);
            var product = new WpProduct { TaxClass = "standard", RegularPrice = 220, Variations = new List<WpVariation> { new WpVariation { RegularPrice = 330 } } };

            Assert.Equal((100m, 50m), (tax.GetPriceAfterTax(110, product), tax.GetPriceAfterTax(55, product)));
            tax.ExcludeTax(product);

            Assert.Equal(new decimal?[] { 200, 300 }, new[] { product.RegularPrice, product.Variations[0].RegularPrice });
        }

        /// <summary>A product whose agreement list is empty gets its volume tiers from its price book.</summary>
        [Fact]
        public void AnEmptyAgreementListLeavesTheVolumeTiersToThePriceBook()
        {
            var tiers = new List<WpProductTableRatePricingItem> { new WpProductTableRatePricingItem { MinimumQuantityString = "1" }, new WpProductTableRatePricingItem { MinimumQuantityString = "10" } };
            var product = new WpProduct
            {
                Id = 7, Type = WpProduct.VariableType, Variations = new List<WpVariation> { new WpVariation { Id = 70 } }, TradeAgreementPricings = new List<PersonalizedProduct>(),
                PriceBooks = new List<WpProductPriceBook> { new WpProductPriceBook { VariationId = 70, TableRatePricings = tiers } },
            };
            var agreements = Fake<ITradeAgreementService>.Of((method, args) => null);

            var volumePricings = new ProductIntegrityService(null, null, null, agreements, null, null, null, null).GetNextVolumePricingsForVariation(product, 70, 5, 3);

            Assert.Equal(tiers, volumePricings);
        }
    }

    /// <summary>
    /// The date range filter's day limit, the pre-discount price of an agreement-priced variation, the stock count asked
    /// for at a trip's end, a document without a status, the ePOD QR screen's refresh timer and the quantity a cart
    /// line's volume price is looked up at: their code takes services from the container (the main thread, the session, the settings, the popups, the cart),
    /// which the Forms fixture sets up.
    /// </summary>
    [Collection("Forms")]
    public class PricingAndFilterRuleWithAppTests
    {
        public PricingAndFilterRuleWithAppTests(FormsFixture forms)
        {
        }

        /// <summary>Picking a new start keeps an end already within the day limit (the date dialog answers 3 March).</summary>
        [Fact]
        public void ANewStartKeepsAnEndWithinTheDayLimit()
        {
            var end = new DateTime(2026, 3, 5, 23, 59, 59, DateTimeKind.Local);
            var filter = new DateRangeFilter { DaysBetweenStartDateAndEndDate = 7, StartDate = new DateTime(2026, 3, 1), EndDate = end };
            typeof(DateRangeFilter).GetProperty("Dialog", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(filter,
                Fake<IUserDialogs>.Of((method, args) => Task.FromResult(new DatePromptResult(true, new DateTime(2026, 3, 3)))));

            filter.SelectStartDateCommand.Execute(null);

            Assert.Equal(new DateTime(2026, 3, 3), filter.StartDate);
            Assert.Equal(end, filter.EndDate);
        }

        /// <summary>A variation priced by a trade agreement keeps its regular price from before the agreement as the pre-discount price.</summary>
        [Fact]
        public void AnAgreementPriceKeepsTheRegularPriceBeforeItAsThePreDiscountPrice()
        {
            var agreements = Fake<ITradeAgreementService>.Of((method, args) => method.Name switch
            {
                nameof(ITradeAgreementService.GetTradeAgreementPricingsBasedOnVariationAndUser) => new List<PersonalizedProduct> { new PersonalizedProduct() },
                nameof(ITradeAgreementService.GetDynamicTradeAgreementPrice) => new WpTradeAgreementPrice { UnitPrice = 80 },
                _ => null,
            });
            var catalog = new PersonalizedCatalogService(Fake<IPersonalizedCatalogRepository>.Of((method, args) => null), agreements, null, null);
            var variation = new WpVariation { Id = 70, RegularPrice = 100 };
            var product = new WpProduct { Id = 7, Type = WpProduct.VariableType, Variations = new List<WpVariation> { variation } };

            catalog.UpdateProductPriceFromPriceBook(new Supplier { Subdomain = "catalog" }, product, new WpUser { Id = 5 });

            Assert.Equal(new decimal?[] { 80, 100 }, new[] { variation.RegularPrice, variation.RegularPriceBeforeDiscount });
        }

        /// <summary>
        /// A trip ended while the task list holds tasks but no stock count, with the stock count asked for, answers with the
        /// missing branch (every popup is confirmed).
        /// </summary>
        [Fact]
        public async Task AStockCountAskedForAtATripsEndWithoutAStockCountTaskFindsNoBranch()
        {
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
            var trips = Mvx.IoCProvider.Resolve<ITripSummaryRepository>();
            session.CurrentUser.AgentCodes = new List<string> { "AG1" };
            trips.UpsertLocalStartEndTripSummary(session.Supplier, new StartEndTripSummaryModel { TripID = $"AG1-{DateTime.Now:yyyyMMdd}-1", TripStartDateTime = DateTime.Now, IsTripIdAvailable = true });
            var popups = Mvx.IoCProvider.Resolve<IPopupService>();
            var messages = new List<string>();
            MessagingCenter.Subscribe<object, PopupModel>(this, "CreatePopup", (sender, popup) => messages.Add(popup.Message));
            MessagingCenter.Subscribe<object>(this, "PopupShow", sender => popups.IsConfirm());
            try
            {
                var background = new BackgroundWork();
                var tasks = background.Run(() => (PerformTaskViewModel)Mvx.IoCProvider.IoCConstruct(typeof(PerformTaskViewModel)));
                tasks.TaskItems = new ObservableCollection<TaskItemViewModel> { new TaskItemViewModel { GenericName = AppResource.TakePhoto } };
                tasks.IsStartTrip = true;

                await background.Run(() => tasks.StartEndTripCommandFunction());
                await background.WhenIdleAsync();
            }
            finally
            {
                MessagingCenter.Unsubscribe<object, PopupModel>(this, "CreatePopup");
                MessagingCenter.Unsubscribe<object>(this, "PopupShow");
                session.CurrentUser.AgentCodes = new List<string>();
                trips.DeleteAllLocalStartEndTripSummary(session.Supplier);
            }

            Assert.Equal(AppResource.BranchDoesntExist, messages.LastOrDefault());
        }

        /// <summary>A document without a status opens, with no pay button, and builds its PDF.</summary>
        [Fact]
        public async Task ADocumentWithoutAStatusOpensAndBuildsItsPdf()
        {
            var order = new WpOrder { Id = 11, User = new WpUser() };
            var background = new BackgroundWork();
            var document = background.Run(() => (InventoryOrderDetailsViewModel)Mvx.IoCProvider.IoCConstruct(typeof(InventoryOrderDetailsViewModel)));
            document.Prepare(new OrderParameter(order, isInventoryRelatedOrder: true));

            await background.Run(() => document.Initialize());
            await background.WhenIdleAsync();
            var pdf = await Mvx.IoCProvider.Resolve<IPdfGenerationService>().GenerateOrderPdfAsync(order, new List<LineItemViewModel>(), false);

            Assert.False(document.IsPayNowButtonVisible);
            Assert.True(pdf.Length > 0);
        }

        /// <summary>The ePOD QR screen, once left, stops its refresh timer, which then no longer keeps the screen's view model alive.</summary>
        [Fact]
        public void ALeftQrScreenIsNoLongerKeptAliveByItsRefreshTimer()
        {
            Mvx.IoCProvider.Resolve<ISettingsService>().CloudSettings.Ordering.EpodQrCodeValidityDurationInMinutes = 5;
            [MethodImpl(MethodImplOptions.NoInlining)]
            WeakReference LeaveScreen()
            {
                var built = 0;
                var background = new BackgroundWork();
                var screen = background.Run(() => new EpodQrViewModel(null, Fake<IEpodService>.Of((method, args) => { Interlocked.Increment(ref built); return null; })));
                screen.Initialize();
                background.WhenIdleAsync().GetAwaiter().GetResult();
                SpinWait.SpinUntil(() => built > 0, 5000);
                Thread.Sleep(100); // lets the first callback return before the screen is left
                screen.ViewDestroy(true);
                return new WeakReference(screen);
            }

            var left = LeaveScreen();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(left.IsAlive);
        }

        /// <summary>
        /// A line of a mixed-SKU group is priced at its own quantity when its only other related line is of the similar-SKU
        /// grouping: that line's quantity is not pooled into the tier (the agreement service records the quantities asked).
        /// </summary>
        [Fact]
        public void AMixedSkuLineIsNotPricedWithARelatedLineOfAnotherGrouping()
        {
            var quantities = new List<decimal>();
            var agreements = Fake<ITradeAgreementV2Service>.Of((method, args) =>
            {
                if (method.Name == nameof(ITradeAgreementV2Service.GetTradeAgreementPriceInfo))
                    quantities.Add(((TradeAgreementDependentVariableModel)args[0]).Quantity);
                return method.Name switch
                {
                    nameof(ITradeAgreementV2Service.ToTradeAgreementDependentVariableModel) => new TradeAgreementDependentVariableModel(),
                    nameof(ITradeAgreementV2Service.IsIncotermMatched) => true,
                    _ => null,
                };
            });
            var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            var pricing = new ProductIntegrityService(null, settings, null, null, null, null, agreements, null);
            var cart = FormsFixture.Load<CartViewModel>();
            var (mixed, other) = MixedSkuLineBesideAnotherGrouping(cart, cart.CartName);

            pricing.UpdateProductPrice(mixed, new List<CartItemViewModel> { mixed, other });

            Assert.Equal(new[] { 3m }, quantities);
        }

        /// <summary>
        /// The cart service's lookup of the lines a mixed-SKU line is volume-priced with (both lines saved in the cart) keeps
        /// the line alone when its only other related line is of the similar-SKU grouping.
        /// </summary>
        [Fact]
        public void TheCartServiceLooksUpNoRelatedLineOfAnotherGroupingForAMixedSkuLine()
        {
            var cartService = Mvx.IoCProvider.Resolve<ICartService>();
            var (mixed, other) = MixedSkuLineBesideAnotherGrouping(FormsFixture.Load<CartViewModel>(), "volume-" + Guid.NewGuid().ToString("N"));
            cartService.AddToCart(new List<CartLineItem> { mixed.CartLineItem, other.CartLineItem }, mixed.CartName);

            Assert.Same(mixed, Assert.Single(cartService.GetRelatedVolumePricingCartItems(mixed).RelatedCartItems));
        }

        /// <summary>
        /// A line of a mixed-SKU group (quantity 3) in the named cart whose related lines are itself and a line of the
        /// similar-SKU grouping (quantity 8).
        /// </summary>
        static (CartItemViewModel Mixed, CartItemViewModel Other) MixedSkuLineBesideAnotherGrouping(CartViewModel cart, string cartName)
        {
            var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            cart.AvailableProductLicenses = new List<ProductLicenseTypeModel>();
            CartItemViewModel Line(string id, int index, decimal quantity)
            {
                var product = new WpProduct { Id = 7 + index, Type = WpProduct.VariableType, Variations = new List<WpVariation> { new WpVariation { Id = 70 + index } } };
                return new CartItemViewModel(cart, null, null, product, new CartLineItem { Id = id, ProductId = 70 + index, Quantity = quantity, Product = product }, "$",
                    false, 0, cartName, Mvx.IoCProvider.Resolve<IProductIntegrityService>(), Fake<ICartService>.Of((method, args) => null),
                    Mvx.IoCProvider.Resolve<ILineItemPriceExecutor>(), settings, Mvx.IoCProvider.Resolve<IRewardService>(), Mvx.IoCProvider.Resolve<ITaxService>(),
                    Mvx.IoCProvider.Resolve<ILineItemDiscountService>(), Mvx.IoCProvider.Resolve<ISessionService>().CurrentUser) { IndexNumber = index };
            }
            var mixed = Line("line-a", 0, 3);
            var other = Line("line-b", 1, 8);
            mixed.IsPartOfMixedSkuGroup = true;
            mixed.CartItemRelatedModel = new CartItemRelatedModel { RelatedCartItems = new List<CartItemRelatedItemModel>
            {
                new CartItemRelatedItemModel { CartItem = mixed, CartItemIndex = 0, CartItemRelationshipType = CartItemRelationshipType.VolumePricing, TradeAgreementVolumePricingType = TradeAgreementVolumePricingType.MixedSku },
                new CartItemRelatedItemModel { CartItem = other, CartItemIndex = 1, CartItemRelationshipType = CartItemRelationshipType.VolumePricing, TradeAgreementVolumePricingType = TradeAgreementVolumePricingType.SimilarSku },
            } };
            return (mixed, other);
        }
    }
}
