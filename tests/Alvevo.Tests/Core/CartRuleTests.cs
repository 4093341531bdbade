using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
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
    /// the pickup date chosen and the loading state around a reload of the selected customer.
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
    }
}
