/*
 * Builds the sales return document page the way its catalog does, with a fake order repository
 * that records order lookups and finds no order, and binds one document line into its list. The
 * test then taps that line's header while a BackgroundWork scheduler counts the work the tap
 * starts. It waits for that work to end and checks two things: which order id was looked up, and
 * which alert was shown. Alerts are caught through FormsHost.DialogAnswerer, and the previous
 * answerer is put back even when the tap fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using Alvevo.Tests.Core;
using MvvmCross;
using MvvmCross.Forms.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alvevo.Tests.UI
{
    /// <summary>Taps on code-built rows and popups reach the view model's command for them.</summary>
    [Collection("Forms")]
    public class PageCommandTests
    {
        readonly FormsFixture forms;

        public PageCommandTests(FormsFixture forms)
        {
            this.forms = forms;
        }

        /// <summary>
        /// Yields the element first, then its logical children depth first, so OfType can reach
        /// controls nested anywhere in the page.
        /// </summary>
        static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Single throws when the view has no tap recognizer or more than one, so the test fails
        /// rather than tapping an arbitrary one.
        /// </summary>
        static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

        /// <summary>Tapping a document line's header opens that line's order: the order is looked up, and one the site lacks is reported.</summary>
        [Fact]
        public async Task TappingASalesReturnDocumentLineOpensItsOrder()
        {
            var asked = new List<int>();
            // Each GetOrder call adds its second argument to asked. FetchAndCacheOrderAsync
            // completes with a null order, which stands for an order the site lacks. Every other
            // method returns null.
            var orders = Fake<IOrderRepository>.Of((method, args) =>
            {
                if (method.Name == nameof(IOrderRepository.GetOrder))
                    asked.Add((int)args[1]);
                return method.Name == nameof(IOrderRepository.FetchAndCacheOrderAsync) ? Task.FromResult<WpOrder>(null) : null;
            });
            // as the sales return catalog builds it
            var viewModel = new SalesReturnDocumentBindingViewModel(Mvx.IoCProvider.Resolve<IProductIntegrityService>(), Mvx.IoCProvider.Resolve<IProductRepository>(),
                orders, Mvx.IoCProvider.Resolve<ICartService>(), Mvx.IoCProvider.Resolve<ITaxService>());
            var product = new WpProduct
            {
                Id = 5, Name = "Soap", Type = WpProduct.VariableType,
                Attributes = new List<WpProductAttribute> { new WpProductAttribute { Name = "uom", Options = new List<string> { "PCS" }, Visible = true, IsVariation = true } },
                Variations = new List<WpVariation> { new WpVariation { Id = 6, Attributes = new List<WpVariationAttribute> { new WpVariationAttribute { Name = "uom", Option = "PCS" } } } }
            };
            // OrderId 42 is what asked must end up holding, and DocumentNumber INV-42 is the label
            // text used to find the header.
            var history = new WpPriceHistoryItem { OrderId = 42, DocumentNumber = "INV-42", DocumentType = "invoice", LineItemQuantity = 3, LineItemUnitPrice = 2, LineItemTotal = 6, LineItemUomCode = "PCS" };
            var line = new SalesReturnDocumentBindingItemViewModel(product, history, Mvx.IoCProvider.Resolve<ISettingsService>(), Mvx.IoCProvider.Resolve<IProductIntegrityService>(),
                Mvx.IoCProvider.Resolve<ITaxService>(), new List<WpPriceHistoryItem> { history }, false);
            var page = new SalesReturnDocumentBindingPage();
            ((IMvxPage)page).ViewModel = viewModel;
            Tree(page).OfType<SfListView>().Single().ItemsSource = new[] { line };
            // Throws unless exactly one layout bound to this line holds the INV-42 label.
            var header = Tree(page).OfType<StackLayout>().Single(s => s.BindingContext == line && s.Children.OfType<Label>().Any(l => l.Text == "INV-42"));

            // The app must be in the host, or its alerts never reach DialogAnswerer.
            forms.Show();
            var alerts = new List<string>();
            var previous = FormsHost.DialogAnswerer;
            // Cancelling each request keeps the dialog from waiting for an answer no one gives.
            FormsHost.DialogAnswerer = request =>
            {
                alerts.Add(request.Message);
                request.Cancel();
            };
            try
            {
                // Work the command starts on TaskScheduler.Current is counted, and WhenIdleAsync
                // waits up to 30 s for it before the asserts run.
                var background = new BackgroundWork();
                background.Run(() =>
                {
                    Tap(header);
                    return 0;
                });
                await background.WhenIdleAsync();
            }
            finally
            {
                // The host is process-wide, so the previous answerer is restored for the other
                // Forms tests.
                FormsHost.DialogAnswerer = previous;
            }

            Assert.Equal(new[] { 42 }, asked);
            Assert.Equal(new[] { AppResource.OrderDoesntExist }, alerts);
        }
    }
}
