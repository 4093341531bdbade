using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.UI.Pages;
using Alvevo.SharedLibrary.Services;
using Alvevo.Tests.UI;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// The rules the stock jobs rest on, through the view models as navigation builds them: the stock check of
    /// a stock out (job 5) and the refusal of a repeated serial number (job 11).
    /// </summary>
    [Collection("Forms")]
    public class StockRuleTests
    {
        readonly FormsFixture forms;

        public StockRuleTests(FormsFixture forms)
        {
            this.forms = forms;
        }

        /// <summary>Opens a stock cart in the given mode on the background work's main thread.</summary>
        static StockOperationCartViewModel OpenStockCart(BackgroundWork background, InventoryMode mode) => background.Run(() =>
        {
            var viewModel = (StockOperationCartViewModel)Mvx.IoCProvider.IoCConstruct(typeof(StockOperationCartViewModel));
            viewModel.Prepare(new StockOperationCartParameter(null, mode));
            viewModel.Initialize();
            return viewModel;
        });

        static WpProduct Product(int id, decimal stockAtBranch) => new WpProduct
        {
            Id = id, Type = WpProduct.VariableType, ManageStock = true, InStock = true,
            Variations = new List<WpVariation> { new WpVariation { Id = id * 10, ManageStock = true, InStock = true,
                Inventory = new List<WpProductInventory> { new WpProductInventory { BranchId = 101, SellableStockQuantity = stockAtBranch, PhysicalStockQuantity = stockAtBranch } } } },
        };

        /// <summary>
        /// Job 5: a stock-out line asking for more than the source branch holds gets "not enough stocks" and the
        /// cart cannot be confirmed; a line within the stock passes, and a stock in is never checked. Alike for a
        /// user who reads physical stocks (the manager: the stock label shows sellable and physical stock) and one
        /// who does not (the storekeeper).
        /// </summary>
        [Theory]
        [InlineData(InventoryMode.StockOut, 5, false, false)]
        [InlineData(InventoryMode.StockOut, 6, true, false)]
        [InlineData(InventoryMode.StockIn, 6, false, false)]
        [InlineData(InventoryMode.StockOut, 5, false, true)]
        [InlineData(InventoryMode.StockOut, 6, true, true)]
        public void ALineAboveTheSourceBranchStockIsRefusedOnlyInAStockOut(InventoryMode mode, int quantity, bool refused, bool readsPhysicalStocks)
        {
            var user = Mvx.IoCProvider.Resolve<ISessionService>().CurrentUser;
            var capabilities = user.Capabilities;
            user.Capabilities = readsPhysicalStocks ? capabilities.Append("read_physical_stocks").ToList() : capabilities;
            try
            {
                var cart = (StockOperationCartViewModel)Mvx.IoCProvider.IoCConstruct(typeof(StockOperationCartViewModel));
                cart.Prepare(new StockOperationCartParameter(null, mode));
                var product = Product(7, 5);
                cart.Items.Add(new InventoryOrderLineItemViewModel { Product = product, ProductId = 70, SelectedVariation = product.Variations[0], Quantity = quantity, TemporaryItemId = "1" });
                cart.FromBranch = new WpBranch { Id = 101 };

                cart.ToBranch = new WpBranch { Id = 102 };

                Assert.Equal(refused ? AppResource.NotEnoughStocks : null, cart.Items[0].ErrorMessage);
                Assert.Equal(refused, cart.HasError);
                Assert.Equal(!refused, cart.CanConfirm);
            }
            finally
            {
                user.Capabilities = capabilities;
            }
        }

        /// <summary>Job 9: a scan result sent to the stock carts no longer reaches a stock in cart that has been closed.</summary>
        [Fact]
        public async Task AClosedStockInCartNoLongerHandlesScanResults()
        {
            forms.Show();
            var background = new BackgroundWork();
            var cart = OpenStockCart(background, InventoryMode.StockIn);
            await background.WhenIdleAsync();
            cart.ViewDestroy();
            var shown = new List<string>();
            System.Action<DialogRequest> record = request => shown.Add(request.Message);
            FormsHost.DialogShown += record;
            try
            {
                background.Run(() =>
                {
                    MessagingCenter.Send<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner",
                        new ExternalBarcodeScannerResult { IsStockInOperation = true, ErrorMessage = "Unknown code 42" });
                    return 0;
                });
                await background.WhenIdleAsync();
                await Task.Delay(500);
            }
            finally
            {
                FormsHost.DialogShown -= record;
            }

            Assert.DoesNotContain("Unknown code 42", shown);
        }

        /// <summary>
        /// Job 9: a stock in cart sent a document scanned on the documents page, whose product is not on the device and
        /// cannot be fetched (no connection), still takes the next hardware scans once the failure is handled.
        /// </summary>
        [Fact]
        public async Task AScannedDocumentThatFailsToLoadLeavesTheCartTakingScans()
        {
            var background = new BackgroundWork();
            var cart = OpenStockCart(background, InventoryMode.StockIn);
            await background.WhenIdleAsync();
            try
            {
                var document = new WpOrder { Id = 5001, StatusSlug = "purchase-order", User = new WpUser { BillingAddress = new WpAddress { Company = "Northwind Farms" } },
                    LineItems = new List<WpLineItem> { new WpLineItem { ProductId = 990001, Quantity = 2, Meta = new List<WpLineItemMeta>() } } };
                background.Run(() =>
                {
                    MessagingCenter.Send<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner", new ExternalBarcodeScannerResult
                    {
                        IsStockInOperation = true,
                        OrdersResult = new OrdersResult { SelectedOrders = new List<WpOrder> { document }, LocationType = LocationType.Supplier },
                    });
                    return 0;
                });
                await background.WhenIdleAsync();

                Assert.False(cart.IsExternalBarcodeScanning);
            }
            finally
            {
                cart.ViewDestroy();
                Mvx.IoCProvider.Resolve<ICartService>().ResetCart("StockIn", false);
            }
        }

        /// <summary>
        /// Job 5 guided by two documents: their lines of one product in the same unit are merged into one row, a line in
        /// another unit keeps its own; each row picked at its document quantity matches the documents' lines, as a guided
        /// stock out needs to be confirmed.
        /// </summary>
        [Fact]
        public async Task TwoDocumentsWithAProductInTwoUnitsMatchWhenEachUnitIsPicked()
        {
            static WpLineItem Line(int id, string unit, decimal quantity) => new WpLineItem { LineItemId = id, ProductId = 77, Sku = "generic-product", Quantity = quantity,
                NullableUntransferredQuantity = quantity, Meta = new List<WpLineItemMeta> { new WpLineItemMeta { Key = "pa_uom", Label = "pa_uom", Value = unit } } };
            var customer = new WpUser { BillingAddress = new WpAddress { Company = "Harbour Cafe" } };
            var background = new BackgroundWork();
            var cart = OpenStockCart(background, InventoryMode.StockOut);
            await background.WhenIdleAsync();
            try
            {
                background.Run(() =>
                {
                    MessagingCenter.Send<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner", new ExternalBarcodeScannerResult
                    {
                        OrdersResult = new OrdersResult { LocationType = LocationType.Customer, SelectedOrders = new List<WpOrder>
                        {
                            new WpOrder { Id = 6001, User = customer, LineItems = new List<WpLineItem> { Line(61, "Box", 2), Line(62, "Piece", 3) } },
                            new WpOrder { Id = 6002, User = customer, LineItems = new List<WpLineItem> { Line(63, "Piece", 4) } },
                        } },
                    });
                    return 0;
                });
                await background.WhenIdleAsync();
                foreach (var row in cart.Items)
                    row.Quantity = row.OriginalGuidedModeQuantity;

                Assert.Equal(new[] { ("Box", 2m), ("Piece", 7m) }, cart.Items.Select(i => (i.SelectedAttributeOption, i.Quantity)));
                Assert.True(cart.AllItemsQuantitiesEqualsGuidedModeOrderQuantities);
            }
            finally
            {
                cart.ViewDestroy();
                Mvx.IoCProvider.Resolve<ICartService>().ResetCart("StockOut", false);
            }
        }

        /// <summary>
        /// Job 9 with a transfer document scanned into a stock in cart: its source branch, which has no branch user on
        /// the device, becomes the cart's source under the branch's own name.
        /// </summary>
        [Fact]
        public async Task AScannedTransferFromABranchWithoutABranchUserSetsTheSource()
        {
            var session = Mvx.IoCProvider.Resolve<ISessionService>();
            Mvx.IoCProvider.Resolve<IDatabaseService>().Insert(session.Supplier.Subdomain, new[] { new WpBranch { Id = 1101, Name = "Northwind West Depot" } });
            var background = new BackgroundWork();
            var cart = OpenStockCart(background, InventoryMode.StockIn);
            await background.WhenIdleAsync();
            try
            {
                var transfer = new WpOrder { Id = 7001, StatusSlug = "transfer-note", FromBranchId = 1101, LineItems = new List<WpLineItem> { new WpLineItem { LineItemId = 71, ProductId = 77,
                    Sku = "generic-product", Quantity = 2, Meta = new List<WpLineItemMeta> { new WpLineItemMeta { Key = "pa_uom", Label = "pa_uom", Value = "Box" } } } } };
                background.Run(() =>
                {
                    MessagingCenter.Send<object, ExternalBarcodeScannerResult>(this, "ItemIsScannedWithExternalBarcodeScanner", new ExternalBarcodeScannerResult
                    {
                        IsStockInOperation = true,
                        OrdersResult = new OrdersResult { SelectedOrders = new List<WpOrder> { transfer }, LocationType = LocationType.Branch },
                    });
                    return 0;
                });
                await background.WhenIdleAsync();

                Assert.Equal((1101, "Northwind West Depot"), (cart.FromBranch?.Id, cart.FromBranch?.Name));
            }
            finally
            {
                cart.ViewDestroy();
                Mvx.IoCProvider.Resolve<ICartService>().ResetCart("StockIn", false);
            }
        }

        /// <summary>A stock out cart saved with a customer (not a branch) as its destination reopens with that customer as the destination.</summary>
        [Fact]
        public async Task AStockOutSavedToACustomerReopensWithTheCustomerAsDestination()
        {
            var carts = Mvx.IoCProvider.Resolve<ICartService>();
            carts.UpdateCartCustomer(new WpUser { Id = 4242, BillingAddress = new WpAddress { Company = "Harbour Cafe" } }, "StockOut");
            var background = new BackgroundWork();
            var cart = OpenStockCart(background, InventoryMode.StockOut);
            await background.WhenIdleAsync();
            try
            {
                Assert.Equal("Harbour Cafe", cart.ToBranch?.Name);
            }
            finally
            {
                cart.ViewDestroy();
                carts.ResetCart("StockOut", false);
            }
        }

        /// <summary>The details of a counted line the cart saved without damage photos open, listing no photos.</summary>
        [Fact]
        public async Task ACountedLineSavedWithoutDamagePhotosOpensItsDetails()
        {
            var product = Product(7, 5);
            var branch = new WpBranch { Id = 100 + new System.Random().Next(100000) };
            Mvx.IoCProvider.Resolve<ICartService>().AddToCart(new StockCountCartItem { Product = product, ProductId = 70, ProductAttributeOptions = new List<string>(), StockCountQuantity = 2 },
                Cart.StockCountCartName + "." + branch.Id);
            var background = new BackgroundWork();
            var count = background.Run(() =>
            {
                var viewModel = (StockCountCartViewModel)Mvx.IoCProvider.IoCConstruct(typeof(StockCountCartViewModel));
                viewModel.Prepare(new StockCountCartParameter { Branch = branch });
                viewModel.Initialize();
                return viewModel;
            });
            await background.WhenIdleAsync();
            try
            {
                count.ShowItemDetailsCommand.Execute(Assert.Single(count.Items));

                Assert.True(count.IsItemDetailsVisible);
                Assert.Empty(count.DamagedSelectedItemImages);
            }
            finally
            {
                count.ViewDestroy();
            }
        }

        /// <summary>
        /// A stock count's hardware scan whose lookup fails (the scanned hamper's variation has no barcode) leaves the
        /// count taking the next scans.
        /// </summary>
        [Fact]
        public async Task AStockCountScanWhoseLookupFailsLeavesTheCountTakingScans()
        {
            Mvx.IoCProvider.Resolve<IDatabaseService>().Insert(Mvx.IoCProvider.Resolve<ISessionService>().Supplier.Subdomain, new[] { new WpProduct { Id = 880,
                Sku = "HAMPER-PC", Type = WpProduct.VariableType, Variations = new List<WpVariation> { new WpVariation { Id = 8801, Sku = "HAMPER-PC-1" } } } });
            var scanner = (Alvevo.Arclight.Base.Droid.Services.ExternalBarcodeScannerSubscriber)Mvx.IoCProvider.Resolve<IExternalBarcodeScannerSubscriber>();
            var background = new BackgroundWork();
            var count = background.Run(() =>
            {
                var viewModel = (StockCountDetailsViewModel)Mvx.IoCProvider.IoCConstruct(typeof(StockCountDetailsViewModel));
                viewModel.Prepare(new StockCountDetailsParameter { Branch = new WpBranch { Id = 100 + new System.Random().Next(100000) } });
                viewModel.Initialize();
                viewModel.ViewAppearing();
                return viewModel;
            });
            await background.WhenIdleAsync();
            try
            {
                background.Run(() =>
                {
                    foreach (var key in "HAMPER-PC")
                        scanner.OnKeyEvent(new Android.Views.KeyEvent(Android.Views.KeyEventActions.Down, Android.Views.Keycode.Unknown, key));
                    return scanner.OnKeyEvent(new Android.Views.KeyEvent(Android.Views.KeyEventActions.Down, Android.Views.Keycode.Enter));
                });
                await background.WhenIdleAsync();

                Assert.False(count.IsExternalBarcodeScanning);
            }
            finally
            {
                count.ViewDisappearing();
                count.ViewDestroy();
            }
        }

        /// <summary>Job 11: typed serials are listed once each (a repeated one is dropped, a blank one ignored) and handed back on confirm.</summary>
        [Fact]
        public async Task ARepeatedSerialIsDroppedAndTheRestAreHandedBack()
        {
            forms.Application.MainPage = new NavigationPage(new ContentPage());
            var closed = Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<NewSerialNumberBarcodeScannerViewModel, NewBarcodeScannerParameter, IList<string>>(
                new NewBarcodeScannerParameter { ScanningMode = ScanningMode.ScanContinuously, Product = new BatchesSerialNumberProductItemViewModel { ProductName = "Scanner" }, IsShowingManuallyAddingControls = true });
            var scanner = Assert.IsType<NewSerialNumberBarcodeScannerPage>(forms.ShownPage).ViewModel;

            foreach (var serial in new[] { "SN-1", "SN-2", "SN-1", " " })
            {
                scanner.ScannedBarcode = serial;
                scanner.AddToScannedBarcodesCommand.Execute(null);
            }
            scanner.ConfirmCommand.Execute(null);

            Assert.Equal(new[] { "SN-1", "SN-2" }, await closed.WaitAsync(System.TimeSpan.FromSeconds(10)));
        }
    }
}
