using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Alvevo.Arclight.Base.UI.Pages;
using Alvevo.Tests.UI;
using MvvmCross;
using MvvmCross.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alvevo.Tests.Jobs
{
    [Collection("Forms")]
    public class BatchJobTests
    {
        readonly FormsFixture forms;

        public BatchJobTests(FormsFixture forms)
        {
            this.forms = forms;
        }

        /// <summary>
        /// Job 10: the cart opens the batch page for a product; typed batches are added (the same number adds to
        /// its row, a blank number is refused), and Confirm hands the batches back to the cart.
        /// </summary>
        [Fact]
        public async Task TypedBatchesAreMergedByNumberAndHandedBackOnConfirm()
        {
            var cart = new ContentPage();
            forms.Application.MainPage = new NavigationPage(cart);
            var product = new BatchesSerialNumberProductItemViewModel { ProductName = "Rice", Batches = new List<BatchItem> { new BatchItem { BatchNumber = "A1", Count = 1 } } };

            var closed = Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<NewBatchViewModel, NewBatchParameter, NewBatchesResult>(new NewBatchParameter { Product = product });
            var page = Assert.IsType<NewBatchPage>(forms.ShownPage);
            var batches = page.ViewModel;
            foreach (var (number, quantity) in new[] { ("A1", 2m), ("B2", 3m), (" ", 5m) })
            {
                batches.AddedBatch = number;
                batches.AddedBatchQuantity = quantity;
                batches.AddBatchCommand.Execute(null);
            }
            batches.ConfimBatchSelectionCommand.Execute(null);
            var result = await closed.WaitAsync(System.TimeSpan.FromSeconds(10));

            Assert.Equal(new[] { ("A1", 3m), ("B2", 3m) }, result.BatchesItems.Select(b => (b.BatchNumber, b.Count)));
            Assert.Equal(6m, batches.TotalItemsCount);
            Assert.Same(cart, forms.ShownPage);
        }

        /// <summary>
        /// Job 10, scanned batches: batches added on the scanner page (a scan with a quantity, the same number merged),
        /// a tap on a row opens its quantity popup through the page's row template, the changed count is kept, and
        /// Confirm hands the batches back.
        /// </summary>
        [Fact]
        public async Task ATapOnAScannedBatchRowOpensItsQuantityPopupAndTheChangeIsHandedBack()
        {
            forms.Application.MainPage = new NavigationPage(new ContentPage());
            var closed = Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<NewBatchBarcodeScannerViewModel, NewBarcodeScannerParameter, IList<BatchItem>>(
                new NewBarcodeScannerParameter { ScanningMode = ScanningMode.ScanContinuously, Product = new BatchesSerialNumberProductItemViewModel { ProductName = "Milk" }, IsShowingManuallyAddingControls = true });
            var page = Assert.IsType<NewBatchBarcodeScannerPage>(forms.ShownPage);
            var scanner = page.ViewModel;
            foreach (var (number, quantity) in new[] { ("MLK-1", 2m), ("MLK-2", 1m), ("MLK-1", 1m) })
            {
                scanner.Quantity = quantity;
                scanner.ScannedBarcode = number;
                scanner.AddToScannedBarcodesCommand.Execute(null);
            }

            var list = page.FindByName<Syncfusion.ListView.XForms.SfListView>("listView");
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = scanner.ScannedBarcodesItems[1];
            row.Parent = list; // as the list lays its rows out
            var tap = row.LogicalChildren.OfType<View>().SelectMany(v => new[] { v }.Concat(v.LogicalChildren.OfType<View>()))
                .SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().Single();
            tap.Command.Execute(tap.CommandParameter);
            Assert.True(scanner.IsPopupVisible);
            Assert.Equal(1m, scanner.TemporaryQuantity);
            scanner.IncreaseQuantityCommand.Execute(null);
            scanner.ConfirmQuantityChangesCommand.Execute(null);
            scanner.ConfirmCommand.Execute(null);

            var result = await closed.WaitAsync(System.TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { ("MLK-1", 3m), ("MLK-2", 2m) }, result.Select(b => (b.BatchNumber, b.Count)));
        }

        /// <summary>
        /// Job 9: the torch lit with the scanning page's flash button is off once the user leaves the page.
        /// </summary>
        [Fact]
        public async Task TheTorchLitOnTheScanningPageIsOffOnceThePageIsLeft()
        {
            forms.Application.MainPage = new NavigationPage(new ContentPage());
            if (FormsHost.Application != forms.Application)
                FormsHost.Show(forms.Application); // pages appear and disappear as on the device
            var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var closed = navigation.Navigate<NewProductScanningViewModel, NewProductScanningParameter, ScannedProductResult>(
                new NewProductScanningParameter { OrderLineItemViewModels = new List<InventoryOrderLineItemViewModel>() });
            var page = Assert.IsType<NewProductScanningPage>(forms.ShownPage);
            var scanner = page.FindByName<ZXing.Net.Mobile.Forms.ZXingScannerView>("scannerView");
            page.FindByName<Syncfusion.XForms.Buttons.SfButton>("flashButton").SendClicked();
            Assert.True(scanner.IsTorchOn);

            // as the page's back button closes it
            await navigation.Close(page.ViewModel);

            Assert.Null(await closed.WaitAsync(System.TimeSpan.FromSeconds(10)));
            Assert.False(scanner.IsTorchOn);
        }

        /// <summary>
        /// Job 10: a count changed on the batch page and then discarded (Cancel, yes to discard) leaves the
        /// product's batches as they were.
        /// </summary>
        [Fact]
        public async Task DiscardedBatchChangesLeaveTheProductsBatchesAsTheyWere()
        {
            var cart = new ContentPage();
            forms.Application.MainPage = new NavigationPage(cart);
            if (FormsHost.Application != forms.Application)
                FormsHost.Show(forms.Application);
            var product = new BatchesSerialNumberProductItemViewModel { ProductName = "Rice", Batches = new List<BatchItem> { new BatchItem { BatchNumber = "A1", Count = 1 } } };
            var previous = FormsHost.DialogAnswerer;
            FormsHost.DialogAnswerer = request => request.Answer(request.Accept);
            try
            {
                var closed = Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<NewBatchViewModel, NewBatchParameter, NewBatchesResult>(new NewBatchParameter { Product = product });
                var batches = Assert.IsType<NewBatchPage>(forms.ShownPage).ViewModel;
                batches.AddedBatch = "A1";
                batches.AddedBatchQuantity = 2m;
                batches.AddBatchCommand.Execute(null);
                Assert.Equal(3m, batches.TotalItemsCount);
                batches.CancelBatchSelectionCommand.Execute(null);

                Assert.Null(await closed.WaitAsync(System.TimeSpan.FromSeconds(10)));
            }
            finally
            {
                FormsHost.DialogAnswerer = previous;
            }

            Assert.Equal(new[] { ("A1", 1m) }, product.Batches.Select(b => (b.BatchNumber, b.Count)));
            Assert.Same(cart, forms.ShownPage);
        }
    }
}
