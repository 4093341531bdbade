using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Tests.UI;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Alvevo.Tests.UI.FormsFixture;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// Rules of the sales cart (CartViewModel, loaded as navigation loads it): the mixed-group agreement of a line,
    /// the pickup date chosen, the loading state around a reload of the selected customer, when the customer may be
    /// switched, and the sales return's invoice choice (its documents per customer, adding a line to the cart).
    /// </summary>
    [Collection("Forms")]
    public class CartRuleTests
    {
        readonly FormsFixture forms;

        public CartRuleTests(FormsFixture forms)
        {
            this.forms = forms;
        }

        /// <summary>
        /// A pickup kept at 00:00 and moved to the first pickup day is stored no earlier than the minimum pickup
        /// time. In the last hour of the day a pickup delay of one hour keeps that minimum off midnight.
        /// </summary>
        [Fact]
        public async Task PickingTheFirstPickupDayKeepsThePickupTimeNoEarlierThanTheMinimum()
        {
            var cart = Load<CartViewModel>();
            var ordering = Mvx.IoCProvider.Resolve<ISettingsService>().CloudSettings.Ordering;
            var delay = ordering.PickupDelayHours;
            ordering.PickupDelayHours = DateTime.Now.Hour == 23 ? 1 : 0;
            forms.Show();
            var previous = FormsHost.DialogAnswerer;
            try
            {
                cart.SelectedShippingMethodOption = ShippingMethodOption.SelfPickUp;
                var minimum = cart.MinimumPickupDateTime;
                cart.CartPickupDetails = new Pickup { PickupDateTime = minimum.Date.AddDays(1) };
                FormsHost.DialogAnswerer = request => request.Answer(minimum.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                await cart.SelectPickupOrDeliveryDate();

                Assert.Equal(minimum.Date, cart.CartPickupDetails.PickupDateTime?.Date);
                Assert.True(cart.CartPickupDetails.PickupDateTime >= minimum);
            }
            finally
            {
                FormsHost.DialogAnswerer = previous;
                ordering.PickupDelayHours = delay;
            }
        }

        /// <summary>
        /// A line that matches a mixed-group agreement but is not taken into its group keeps its earlier specific
        /// agreement as the previous one when that agreement is cleared.
        /// </summary>
        [Fact]
        public void ALineLeftOutOfAMixedGroupKeepsItsEarlierAgreementAsThePreviousOne()
        {
            var cart = Load<CartViewModel>();
            cart.AvailableProductLicenses = new List<ProductLicenseTypeModel>();
            var product = new WpProduct
            {
                Id = 7, Type = WpProduct.VariableType, Variations = new List<WpVariation> { new WpVariation { Id = 70 } },
                TradeAgreementItems = new List<WpProductTradeAgreementItem> { new WpProductTradeAgreementItem { Id = 1, ProductId = 7, IsMixedGroupType = true } },
            };
            var line = new CartItemViewModel(cart, null, null, product, new CartLineItem { Id = "1", ProductId = 70, Quantity = 1, Product = product }, "$",
                false, 0, cart.CartName, Mvx.IoCProvider.Resolve<IProductIntegrityService>(), Mvx.IoCProvider.Resolve<ICartService>(),
                Mvx.IoCProvider.Resolve<ILineItemPriceExecutor>(), Mvx.IoCProvider.Resolve<ISettingsService>(), Mvx.IoCProvider.Resolve<IRewardService>(),
                Mvx.IoCProvider.Resolve<ITaxService>(), Mvx.IoCProvider.Resolve<ILineItemDiscountService>(), Mvx.IoCProvider.Resolve<ISessionService>().CurrentUser);
            var earlier = new WpProductTradeAgreementItem { Id = 2 };
            line.CartItemRelatedModel = new CartItemRelatedModel { SpecificProductTradeAgreementItem = earlier };

            Mvx.IoCProvider.Resolve<ITradeAgreementV2Service>().AnnotateCartItemRelatedModel(new List<CartItemViewModel> { line });

            Assert.Null(line.CartItemRelatedModel.SpecificProductTradeAgreementItem);
            Assert.Same(earlier, line.CartItemRelatedModel.PreviousSpecificProductTradeAgreementItem);
        }

        /// <summary>The spinner shown while the selected customer is reloaded goes off once the reload has run.</summary>
        [Fact]
        public async Task ReloadingTheSelectedCustomerEndsTheLoadingState()
        {
            var cart = Load<CartViewModel>();
            var background = new BackgroundWork();

            background.Run(() => { MessagingCenter.Send<object, bool>(this, "CartSelectedCustomerReload", false); return 0; });
            await background.WhenIdleAsync();

            Assert.False(cart.IsLoading);
        }

        /// <summary>A cart editing an order keeps the order's customer: switching customer is not offered.</summary>
        [Fact]
        public void ACartEditingAnOrderDoesNotOfferToSwitchTheCustomer()
        {
            var cart = (CartViewModel)Mvx.IoCProvider.IoCConstruct(typeof(CartViewModel));
            cart.Prepare(new CartParameter(Mode.Edit));

            Assert.False(cart.SwitchUsersCommand.CanExecute(null));
        }

        /// <summary>
        /// A sales return's invoice choice for a product opens while no customer is selected (on appearing it asks for one).
        /// </summary>
        [Fact]
        public async Task TheSalesReturnInvoiceChoiceOpensWithNoCustomerSelected()
        {
            var documents = (SalesReturnDocumentBindingViewModel)Mvx.IoCProvider.IoCConstruct(typeof(SalesReturnDocumentBindingViewModel));
            documents.Prepare(new SalesReturnDocumentBindingParameter(new WpProduct { Id = 7, Name = "Soy Sauce", Sku = "SOY" }, "SalesReturn"));
            try
            {
                await documents.Initialize();

                Assert.Null(documents.SelectedUser.User);
            }
            finally
            {
                documents.ViewDestroy();
            }
        }

        /// <summary>A product sold in pieces, with one variation.</summary>
        static WpProduct Soap() => new WpProduct
        {
            Id = 5, Name = "Soap", Sku = "SOAP", Type = WpProduct.VariableType,
            Attributes = new List<WpProductAttribute> { new WpProductAttribute { Name = "uom", Options = new List<string> { "PCS" }, Visible = true, IsVariation = true } },
            Variations = new List<WpVariation> { new WpVariation { Id = 6, Attributes = new List<WpVariationAttribute> { new WpVariationAttribute { Name = "uom", Option = "PCS" } } } },
        };

        /// <summary>The sales return's invoice choice for the product, over the given orders and the app's other services.</summary>
        static SalesReturnDocumentBindingViewModel SalesReturnDocuments(IOrderRepository orders, WpProduct product)
        {
            var documents = new SalesReturnDocumentBindingViewModel(Mvx.IoCProvider.Resolve<IProductIntegrityService>(), Mvx.IoCProvider.Resolve<IProductRepository>(),
                orders, Mvx.IoCProvider.Resolve<ICartService>(), Mvx.IoCProvider.Resolve<ITaxService>());
            documents.Prepare(new SalesReturnDocumentBindingParameter(product, "SalesReturn"));
            return documents;
        }

        /// <summary>The sales return's invoice choice, reloaded for another customer, lists only that customer's documents.</summary>
        [Fact]
        public async Task SwitchingTheSalesReturnCustomerListsOnlyTheNewCustomersDocuments()
        {
            var orders = Fake<IOrderRepository>.Of((method, args) => method.Name == nameof(IOrderRepository.FetchAndCachePriceHistoryAsync)
                ? Task.FromResult<IList<WpPriceHistoryItem>>(new List<WpPriceHistoryItem>
                {
                    new WpPriceHistoryItem { DebtorCode = (string)args[1], DocumentNumber = "INV-" + args[1], DocumentType = "invoice", DocumentDate = DateTime.Today, LineItemProductSku = "SOAP", LineItemQuantity = 3, LineItemUomCode = "PCS" },
                })
                : null);
            var documents = SalesReturnDocuments(orders, Soap());
            try
            {
                await documents.Initialize();
                foreach (var debtor in new[] { "A", "B" })
                {
                    var background = new BackgroundWork();
                    background.Run(() => { MessagingCenter.Send<object, WpUser>(this, "SelectedUserChanged", new WpUser { Id = debtor[0], DebtorCode = debtor }); return 0; });
                    await background.WhenIdleAsync();
                }
                for (var i = 0; i < 100 && !documents.ItemsRx.Any(d => d.DocumentNumber == "INV-B"); i++)
                    await Task.Delay(20);

                Assert.Equal(new[] { "INV-B" }, documents.ItemsRx.Select(d => d.DocumentNumber));
            }
            finally
            {
                documents.ViewDestroy();
            }
        }

        /// <summary>
        /// Adding a document line to the sales return while its order is neither held on the device nor reachable tells
        /// the user the connection failed.
        /// </summary>
        [Fact]
        public async Task AddingADocumentLineWhoseOrderCannotBeFetchedReportsTheFailedConnection()
        {
            var orders = Fake<IOrderRepository>.Of((method, args) => method.Name == nameof(IOrderRepository.FetchAndCacheOrderAsync)
                ? Task.FromException<WpOrder>(new HttpRequestException("No such host is known")) : null);
            var product = Soap();
            var documents = SalesReturnDocuments(orders, product);
            var history = new WpPriceHistoryItem { OrderId = 42, DocumentNumber = "INV-42", DocumentType = "invoice", LineItemQuantity = 3, LineItemQuantityUntransferred = 3, LineItemUnitPrice = 2, LineItemTotal = 6, LineItemUomCode = "PCS" };
            var line = new SalesReturnDocumentBindingItemViewModel(product, history, Mvx.IoCProvider.Resolve<ISettingsService>(), Mvx.IoCProvider.Resolve<IProductIntegrityService>(),
                Mvx.IoCProvider.Resolve<ITaxService>(), new List<WpPriceHistoryItem> { history }, false);
            forms.Show();
            var alerts = new List<string>();
            var previous = FormsHost.DialogAnswerer;
            FormsHost.DialogAnswerer = request =>
            {
                alerts.Add(request.Message);
                request.Cancel();
            };
            try
            {
                await documents.Initialize();
                var background = new BackgroundWork();
                background.Run(() => { documents.AddToCartCommand.Execute(line); return 0; });
                await background.WhenIdleAsync();
            }
            finally
            {
                FormsHost.DialogAnswerer = previous;
                documents.ViewDestroy();
            }

            Assert.Equal(new[] { AppResource.NoInternetConnectionMessage }, alerts);
        }
    }
}
