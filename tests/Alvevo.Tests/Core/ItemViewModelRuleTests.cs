/*
 * Tests of catalog rows, the item details and scanning screens, the stock label and monthly
 * statements, each built with services resolved from the MvvmCross container the "Forms"
 * collection fixture sets up. Commands and screen loads run through BackgroundWork.Run, and
 * WhenIdleAsync waits for that work before asserting. Tests that change shared state (the selected
 * customer, the product database, a named cart) put it back afterwards. VariableProduct and
 * FlexiCompositeWithAFreeComponent give most tests a product whose only stock is 5 at branch 101.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.UI.Pages;
using Alvevo.SharedLibrary.Services;
using Alvevo.Tests.UI;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// Rules of the catalog rows, the item details screen and the monthly statement list, built as their screens build them, with the
    /// services of the app's container (the signed-in user and company of the Forms fixture).
    /// </summary>
    [Collection("Forms")]
    public class ItemViewModelRuleTests
    {
        /// <summary>
        /// The fixture shared by the collection; the scanning test uses it to set the application's
        /// main page and show it.
        /// </summary>
        readonly FormsFixture forms;

        public ItemViewModelRuleTests(FormsFixture forms)
        {
            this.forms = forms;
        }

        /// <summary>
        /// Shorthand for resolving from the container the fixture set up.
        /// </summary>
        static T Resolve<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        /// <summary>A variable product whose one variation (unit "Box") holds 5 at branch 101; the parent manages no stock and is out of stock.</summary>
        static WpProduct VariableProduct(decimal price, string conversionRate = "1") => new WpProduct
        {
            Id = 7, Type = WpProduct.VariableType, Name = "Boxed tea", ManageStock = false, InStock = false,
            Attributes = new List<WpProductAttribute> { new WpProductAttribute { Name = "Unit", Options = new List<string> { "Box" } } },
            Variations = new List<WpVariation> { new WpVariation { Id = 70, RegularPrice = price, ManageStock = true, InStock = true,
                Attributes = new List<WpVariationAttribute> { new WpVariationAttribute { Name = "Unit", Option = "Box" } },
                CustomFields = new Dictionary<string, string> { ["conversionrate"] = conversionRate },
                Inventory = new List<WpProductInventory> { new WpProductInventory { BranchId = 101, SellableStockQuantity = 5, PhysicalStockQuantity = 5 } } } },
        };

        /// <summary>
        /// Builds the row with no parent, currency "RM", branch 101 (the branch the variation's
        /// inventory names) and user 2; histories may be null when a test needs none.
        /// </summary>
        static OrderPromptingCatalogItemViewModel OrderPromptingRow(WpProduct product, IList<WpOrderPromptHistory> histories) =>
            new OrderPromptingCatalogItemViewModel(null, product, Resolve<ISettingsService>().CloudSettings, "RM", 101, new WpUser { Id = 2 }, false, false,
                histories, false, Resolve<IProductIntegrityService>(), Resolve<ILineItemPriceExecutor>(), Resolve<ITaxService>(),
                Resolve<ISettingsService>(), Resolve<ISessionService>(), Resolve<ICartService>());

        /// <summary>
        /// A conversion rate of "12" makes one Box twelve base units; the row's unit price must
        /// stay the variation's 24, not be multiplied or divided by 12, and the cart line made from
        /// the row carries the same 24.
        /// </summary>
        [Fact]
        public void ACartLineFromAProductSelectionRowTakesTheUnitPriceOfAVariationOfSeveralBaseUnits()
        {
            // Constructed through the container so the parent's own dependencies are injected.
            var parent = (NewProductSelectionViewModel)Mvx.IoCProvider.IoCConstruct(typeof(NewProductSelectionViewModel));
            var row = new NewProductSelectionItemViewModel(parent, VariableProduct(24, "12"), Resolve<ISettingsService>(), "RM", 101, new WpUser { Id = 2 },
                Resolve<IProductIntegrityService>(), Resolve<ILineItemPriceExecutor>(), Resolve<ITaxService>(), Resolve<ISessionService>(), Resolve<ICartService>());

            Assert.Equal(24m, row.ProductUnitPrice);
            Assert.Equal(24m, row.ToCartItem().ProductUnitPrice);
        }

        [Fact]
        public void AHistoryRowSumsTheProductOverEveryOrderOfTheEvent()
        {
            // Each order has one line for product 7 (the row's product) at the given quantity.
            WpOrder Order(decimal quantity) => new WpOrder { LineItems = new List<WpLineItem> { new WpLineItem { ProductId = 7, Quantity = quantity } } };
            // One history over two orders of 2 and 3, with no stock count items, so only the
            // orders feed the total.
            var history = new WpOrderPromptHistory { StartedAt = new DateTime(2024, 3, 1), StockCountEventItems = new List<WpStockCountEventItem>(),
                StockEventOrderItems = new List<WpOrder> { Order(2), Order(3) } };

            var row = OrderPromptingRow(VariableProduct(10), new List<WpOrderPromptHistory> { history });

            // The inner Single also checks the row shows exactly one history entry; its quantity
            // is 2 + 3 = 5.
            Assert.Equal(5m, Assert.Single(row.OrderPromptHistoryCatalogItems).OrderHistoryQuantity);
        }

        [Fact]
        public void AnOrderPromptingRowOfAVariableProductShowsTheStockOfItsVariation()
        {
            // Null histories: only the stock shown is checked here.
            var row = OrderPromptingRow(VariableProduct(10), null);

            // The parent manages no stock and is out of stock, so the 5 can only come from the
            // variation's inventory at branch 101.
            Assert.Equal(5m, row.ProductStockQuantity);
            Assert.Equal(AppResource.InStock, row.ProductStockQuantityItemViewModel.Text);
        }

        /// <summary>
        /// A count-and-order row of a flexi composite preselects the one product of a free component whose minimum is
        /// unset at the composite's second ratio, the quantity its preselection check reads.
        /// </summary>
        [Fact]
        public void AFlexiCompositeRowPreselectsAFreeComponentAtTheSecondRatio()
        {
            // Same composite as the item details test, so both screens are held to the same
            // preselection.
            var row = new CatalogCountOrderItemViewModel(FlexiCompositeWithAFreeComponent(), 101, new WpUser { Id = 2 }, false, false, false, false, null, Resolve<ITaxService>(),
                Resolve<ILineItemPriceExecutor>(), Resolve<IRewardService>(), Resolve<ISettingsService>(), Resolve<ITradeAgreementService>(),
                Resolve<IProductIntegrityService>(), Resolve<IProductManagerService>(), Resolve<ICartIntegrityService>(), Resolve<ICartService>(),
                Resolve<ISessionService>(), Resolve<IDatabaseService>(), "CountOrder", null);

            // One free component holding one preselected product, at quantity 4, which is the
            // composite's ratio_2 value.
            Assert.Equal(4m, Assert.Single(Assert.Single(row.FreeCompositeComponentItems).SelectedComponentProducts).Quantity);
        }

        /// <summary>
        /// The item details screen of a flexi composite, opened as navigation opens it while a customer is selected,
        /// preselects the one product of a free component whose minimum is unset at the composite's second ratio.
        /// </summary>
        [Fact]
        public async Task TheItemDetailsScreenOfAFlexiCompositePreselectsAFreeComponentAtTheSecondRatio()
        {
            // The session is shared by every test of the collection, so its customer is saved here
            // and restored in the finally block.
            var session = Resolve<ISessionService>();
            var customer = session.SelectedCustomer;
            var background = new BackgroundWork();
            session.SetSelectedCustomer(new WpUser { Id = 2 });
            try
            {
                // Loading inside Run lets WhenIdleAsync wait for the screen's initialization as
                // well.
                var screen = (ItemDetailsViewModel)background.Run(() => Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(typeof(ItemDetailsViewModel)),
                    new ItemDetailsParameter { Product = FlexiCompositeWithAFreeComponent() }, null));
                await background.WhenIdleAsync();
                // The screen is destroyed before the asserts; they read values already set during
                // loading.
                screen.ViewDestroy(true);

                Assert.Equal(4m, Assert.Single(Assert.Single(screen.FreeCompositeComponentItems).SelectedComponentProducts).Quantity);
            }
            finally
            {
                session.SetSelectedCustomer(customer);
            }
        }

        /// <summary>A flexi composite (ratios 1 to 4) whose one component is free, offers one product and has no minimum.</summary>
        static WpProduct FlexiCompositeWithAFreeComponent()
        {
            // The cup offers only variation 70, its one Box variation.
            var cup = VariableProduct(10);
            cup.AllowedVariationsId = new[] { 70 };
            // A discount of 100 percent makes the component free; no minimum is set on it.
            var component = new WpCompositeComponent { DiscountPercentage = 100, Products = new List<WpProduct> { cup } };
            // ratio_1 is 1 and ratio_2 is 4; the preselection tests expect the second, 4.
            return new WpProduct
            {
                Id = 7, Type = WpProduct.CompositeType, Name = "Tea gift set", CustomFields = new Dictionary<string, string> { ["ratio_1"] = "1", ["ratio_2"] = "4" },
                CompositeProductDetails = new WpCompositeProductDetails { CompositeComponents = new List<WpCompositeComponent> { component } },
            };
        }

        /// <summary>A bundle, which has no selected variation, entered at a quantity on the catalog screen goes into that screen's cart.</summary>
        [Fact]
        public async Task ABundleAddedFromTheCatalogGoesIntoTheCart()
        {
            var cart = Resolve<ICartService>();
            // A fresh cart name keeps this test's lines apart from any other cart in the shared
            // cart service.
            var cartName = "catalog-" + Guid.NewGuid().ToString("N");
            var background = new BackgroundWork();
            var screen = (CatalogViewModel)Mvx.IoCProvider.IoCConstruct(typeof(CatalogViewModel));
            screen.Prepare(new CatalogParameter { CartName = cartName });
            // The bundle's one product limits itself to variation 70, allows backorders and has an
            // image.
            var tea = VariableProduct(10);
            tea.AllowedVariationsId = new[] { 70 };
            tea.Variations[0].BackordersAllowed = true;
            tea.Images = new List<WpImage> { new WpImage() };
            var product = new WpProduct { Id = 8, Type = WpProduct.BundleType, Name = "Tea set", InStock = true,
                BundleProductDetails = new WpBundleProductDetails { BundleProducts = new[] { new WpBundleProduct { Product = tea, MinimumQuantity = 1 } } } };
            // Quantity 2 is the amount entered on the catalog screen.
            var row = new CatalogItemViewModel(screen, product, Resolve<ISettingsService>(), "RM", 101, new WpUser { Id = 2 }, false, false, false, false,
                Resolve<IProductIntegrityService>(), Resolve<ILineItemPriceExecutor>(), Resolve<ICartIntegrityService>(), Resolve<ITaxService>(), Resolve<IRewardService>(),
                Resolve<IAppConfigurationService>(), Resolve<IProductManagerService>(), Resolve<ISessionService>(), true, cartName, null, cart) { Quantity = 2 };

            background.Run(() => { row.AddToCartCommand.Execute(null); return 0; });
            await background.WhenIdleAsync();

            // Exactly one line, for the bundle itself (product 8), at the entered quantity 2.
            Assert.Equal((8, 2m), Assert.Single(cart.GetCartItems(cartName).Select(l => (l.ProductId, l.Quantity))));
            cart.RemoveCart(cartName);
        }

        /// <summary>
        /// On the scanning screen, after a scan of one product, a code matching two products opens the popup with no
        /// product chosen; Confirm then returns nothing, not the product of the earlier scan.
        /// </summary>
        [Fact]
        public async Task ConfirmingAScanOfSeveralProductsWithNoneChosenReturnsNoEarlierProduct()
        {
            // Two teas with their own SKUs and barcodes; "GRN-TEA" matches only the first, while
            // "TEA" matches both.
            var green = VariableProduct(10);
            green.Id = 21;
            green.Variations[0].Sku = "GRN-TEA";
            green.Variations[0].CustomFields["variation_barcode"] = "9550000000021";
            var black = VariableProduct(10);
            black.Id = 22;
            black.Variations[0].Sku = "BLK-TEA";
            black.Variations[0].CustomFields["variation_barcode"] = "9550000000022";
            var database = Resolve<IDatabaseService>();
            var subdomain = Resolve<ISessionService>().Supplier.Subdomain;
            // Stored under the current supplier's subdomain so the scanning screen can find them;
            // removed in the finally block.
            database.Upsert(subdomain, new[] { green, black });
            // A navigation page as main page gives navigation somewhere to push the scanning page.
            forms.Application.MainPage = new NavigationPage(new ContentPage());
            forms.Show();
            var background = new BackgroundWork();
            var navigation = Resolve<IMvxNavigationService>();
            try
            {
                // The task completes with the screen's result only when the screen closes.
                var closed = navigation.Navigate<NewProductScanningViewModel, NewProductScanningParameter, ScannedProductResult>(
                    new NewProductScanningParameter { BranchId = 101, OrderLineItemViewModels = new List<InventoryOrderLineItemViewModel>() });
                // Navigation must have shown the scanning page; its view model is the screen under
                // test.
                var screen = Assert.IsType<NewProductScanningPage>(forms.ShownPage).ViewModel;
                // First one match, then two, so the second popup follows an earlier single-product
                // scan.
                foreach (var code in new[] { "GRN-TEA", "TEA" })
                {
                    screen.ScannedInput = code;
                    background.Run(() => { screen.ShowProductDetailsPopupCommand.Execute(null); return 0; });
                    await background.WhenIdleAsync();
                }
                Assert.Equal(2, screen.Products.Count);

                // SelectedItem is whatever the popup chose, here nothing.
                background.Run(() => { screen.ConfirmInventoryOrderLineItemCommand.Execute(screen.SelectedItem); return 0; });
                await background.WhenIdleAsync();

                // Confirming with no product chosen leaves the screen open.
                Assert.False(closed.IsCompleted);
                await navigation.Close(screen);
                // Closing the screen completes the navigation with a null result; the wait gives
                // up after ten seconds.
                Assert.Null(await closed.WaitAsync(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                database.Delete(subdomain, new[] { green, black });
            }
        }

        [Fact]
        public void WithoutASignedInUserAManagedProductInStockReadsInStock()
        {
            var settings = Resolve<ISettingsService>();

            // A new session under a unique subdomain has a supplier but no signed-in user; the
            // quantity is 5.
            var label = new StockQuantityItemViewModel(5m, false, true, false, false, CoreContainer.NewSession("no-user-" + Guid.NewGuid().ToString("N")), settings);

            Assert.Equal(AppResource.InStock, label.Text);
        }

        [Fact]
        public async Task EachMonthlyStatementIsLabelledWithThePeriodOfItsOwnDate()
        {
            // Each statement attachment is dated the first of the given month of 2024.
            WpAttachment Statement(int month) => new WpAttachment { Key = WpAttachment.StatementOfAccountKey, Date = new DateTime(2024, month, 1), Url = $"https://files.example.test/{month}.pdf" };
            var background = new BackgroundWork();
            var screen = (MonthlyStatementViewModel)Mvx.IoCProvider.IoCConstruct(typeof(MonthlyStatementViewModel));
            // Statements dated 1 February and 1 March.
            screen.Prepare(new MonthlyStatementParameter(new WpUser { Id = 2, Attachments = new List<WpAttachment> { Statement(2), Statement(3) } }));

            await background.Run(() => screen.Initialize());
            await background.WhenIdleAsync();

            // 1 February is expected to read January 2024 and 1 March February 2024, formatted in
            // the current culture, in the order the attachments were given.
            Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 2, 1) }.Select(d => d.ToString("MMMM yyyy")),
                screen.MonthlyStatements.Select(s => s.MonthlyStatementPeriod));
        }
    }
}
