/*
 * Builds the row template for a list of ProductCheckItemViewModel items: the product image, SKU,
 * name, a reference-price area and an editable price. The reference price is bound into two
 * labels, and their visibility is driven in opposite ways by IsReferencePriceDiscounted, so the
 * price appears either struck through or plain. IsReferencePriceVisible can hide both at once.
 */
using Alvevo.Arclight.Base.Common.Enums;
using Alvevo.Arclight.Base.Common.Resx;
using Alvevo.Arclight.Base.Common.Utils;
using Alvevo.Arclight.Base.Core.Navigation;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using Alvevo.Arclight.Base.UI.Utils;
using Alvevo.SharedLibrary.Common;
using Alvevo.SharedLibrary.Contexts;
using FFImageLoading.Svg.Forms;
using Humanizer;
using Newtonsoft.Json;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.Data.Extensions;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages/CompetitorPricingPage.xaml")]
    public partial class CompetitorPricingPage : BaseContentPage<CompetitorPricingViewModel>
    {
        /// <summary>
        /// Each call returns a new DataTemplate whose factory lambda builds a fresh set of controls
        /// for every row. Paths are resolved against that row's BindingContext.
        /// </summary>
        private static DataTemplate CreateProductCheckItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var productImage = new Image();
                productImage.SetBinding(Image.SourceProperty, nameof(ProductCheckItemViewModel.ProductImage));

                var productSkuLabel = new Label();
                productSkuLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemViewModel.ProductSku));

                var productNameLabel = new Label();
                productNameLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemViewModel.ProductName));

                var discountedReferencePriceLabel = new Label
                {
                    TextDecorations = TextDecorations.Strikethrough
                };
                // This struck-through copy of the price shows only while the price is discounted.
                discountedReferencePriceLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemViewModel.ReferencePrice));
                discountedReferencePriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ProductCheckItemViewModel.IsReferencePriceDiscounted));

                var referencePriceLabel = new Label();
                referencePriceLabel.SetBinding(Label.TextProperty, nameof(ProductCheckItemViewModel.ReferencePrice));
                // This trigger hides the plain label when the price is discounted, the opposite of
                // the struck-through label, so exactly one label shows. For example, true shows
                // the struck-through label and hides this one; false hides the struck-through
                // label and leaves this one at its default visibility.
                var notDiscountedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(ProductCheckItemViewModel.IsReferencePriceDiscounted)),
                    Value = true
                };
                notDiscountedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                referencePriceLabel.Triggers.Add(notDiscountedTrigger);

                var referencePriceLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { discountedReferencePriceLabel, referencePriceLabel }
                };
                // When this is false, the parent layout hides both price labels, whatever their
                // own visibility is.
                referencePriceLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ProductCheckItemViewModel.IsReferencePriceVisible));

                var priceEntry = new Entry
                {
                    Keyboard = Keyboard.Numeric
                };
                // TwoWay sends what the user types back to Price. Keyboard.Numeric changes only
                // the on-screen keyboard offered.
                priceEntry.SetBinding(Entry.TextProperty, nameof(ProductCheckItemViewModel.Price), BindingMode.TwoWay);

                // The order of the children sets the top-to-bottom order in the row.
                return new StackLayout
                {
                    Children =
                    {
                        productImage,
                        productSkuLabel,
                        productNameLabel,
                        referencePriceLayout,
                        priceEntry
                    }
                };
            });
        }
    }
}
