/*
 * Builds the item template for stamp coupons on the stamp program page. Each item is a grid
 * holding a stack of tile image and text labels bound to ConsumerStampCouponItem properties, with
 * a translucent overlay that shows when the coupon is fully redeemed.
 */
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Utils;
using Alvevo.Arclight.Base.Core.Models.Responses;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Utils.Extensions;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StampProgramPage : BaseContentPage<StampProgramViewModel>
    {
        public StampProgramPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The factory lambda runs once per rendered item, so each item gets its own views. The
        /// bindings have no source, so they resolve against the BindingContext each item view
        /// receives.
        /// </summary>
        private static DataTemplate CreateStampCouponItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var tileImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 120
                };
                // When HasTileImageUrl is false, the hidden image takes no space in the
                // StackLayout, so the labels move up instead of leaving a 120-unit gap.
                tileImage.SetBinding(IsVisibleProperty, nameof(ConsumerStampCouponItem.HasTileImageUrl));
                tileImage.SetBinding(CachedImage.SourceProperty, nameof(ConsumerStampCouponItem.TileImageUrl));

                var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
                nameLabel.SetBinding(Label.TextProperty, nameof(ConsumerStampCouponItem.Name));

                var codeLabel = new Label();
                codeLabel.SetBinding(Label.TextProperty, nameof(ConsumerStampCouponItem.Code));

                var quantityLabel = new Label();
                quantityLabel.SetBinding(Label.TextProperty, nameof(ConsumerStampCouponItem.QuantityText));

                var minimumSpendLabel = new Label();
                minimumSpendLabel.SetBinding(Label.TextProperty, nameof(ConsumerStampCouponItem.MinimumSpendText));

                var cappedAtLabel = new Label();
                // The capped-at label only appears when IsCappedAtVisible is true; otherwise it is
                // removed from the layout.
                cappedAtLabel.SetBinding(IsVisibleProperty, nameof(ConsumerStampCouponItem.IsCappedAtVisible));
                cappedAtLabel.SetBinding(Label.TextProperty, nameof(ConsumerStampCouponItem.CappedAtText));

                var details = new StackLayout
                {
                    Children =
                    {
                        tileImage,
                        nameLabel,
                        codeLabel,
                        quantityLabel,
                        minimumSpendLabel,
                        cappedAtLabel
                    }
                };

                // The overlay is 60% opaque white. It is added after the details in the same grid
                // cell, so it draws on top and dims them.
                var redeemedOverlay = new BoxView
                {
                    Color = Color.White,
                    Opacity = 0.6
                };
                redeemedOverlay.SetBinding(IsVisibleProperty, nameof(ConsumerStampCouponItem.IsFullyRedeemed));

                // Neither child sets a row or column, so both sit in cell 0,0 and the overlay
                // covers the details exactly.
                var root = new Grid
                {
                    Children =
                    {
                        details,
                        redeemedOverlay
                    }
                };
                // Grid.Row only has an effect when the root is placed in a parent Grid, where the
                // item's Row property picks its row.
                root.SetBinding(Grid.RowProperty, nameof(ConsumerStampCouponItem.Row));

                return root;
            });
        }
    }
}
