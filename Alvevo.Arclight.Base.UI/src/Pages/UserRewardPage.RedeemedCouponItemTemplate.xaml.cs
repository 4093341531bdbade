/*
 * Builds the list-row template for one redeemed coupon on the user reward page: a tappable frame
 * that stacks an image over text labels. Every control is bound by property name to the row's
 * item, so values and the tap action come from the item rather than from this code.
 */
using System.Diagnostics.CodeAnalysis;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Alvevo.Arclight.Base.UI.Pages
{
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    [SuppressMessage("ReSharper", "CommentTypo")]
    public partial class UserRewardPage : BaseContentPage<UserRewardViewModel>
    {
        /// <summary>
        /// The delegate runs once per row, so each item gets its own controls instead of sharing
        /// one set.
        /// </summary>
        private static DataTemplate CreateRedeemedCouponItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var tileImage = new CachedImage { Aspect = Aspect.AspectFill, HeightRequest = 120 };
                // nameof yields only the property name, and the binding looks that name up on the
                // row's item at runtime.
                tileImage.SetBinding(CachedImage.SourceProperty, nameof(ConsumerRedeemedCouponItem.TileImageUrl));

                var dateRangeLabel = new Label { FontSize = 12 };
                dateRangeLabel.SetBinding(Label.TextProperty, nameof(ConsumerRedeemedCouponItem.DateRangeText));

                var codeLabel = new Label { FontSize = 12 };
                codeLabel.SetBinding(Label.TextProperty, nameof(ConsumerRedeemedCouponItem.Code));

                var titleLabel = new Label { FontAttributes = FontAttributes.Bold };
                titleLabel.SetBinding(Label.TextProperty, nameof(ConsumerRedeemedCouponItem.Title));

                var minimumSpendingLabel = new Label { FontSize = 12 };
                // These names come from other item types, so the bound item must expose properties
                // with the same names for these labels to show values.
                minimumSpendingLabel.SetBinding(Label.TextProperty, nameof(ConsumerCouponItem.MinimumSpendingText));

                var cappedAtLabel = new Label { FontSize = 12 };
                // Visibility has its own binding, so the cap line can be hidden while its text
                // binding stays in place.
                cappedAtLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(BaseConsumerRewardItem.IsCappedAtVisible));
                cappedAtLabel.SetBinding(Label.TextProperty, nameof(ConsumerCouponItem.CappedAtText));

                var discountLabel = new Label { FontAttributes = FontAttributes.Bold };
                discountLabel.SetBinding(Label.TextProperty, nameof(ConsumerCouponItem.DiscountText));

                // The order of the children sets the top-to-bottom layout, which differs from the
                // order the labels were created.
                var content = new StackLayout
                {
                    Spacing = 4,
                    Children =
                    {
                        tileImage,
                        titleLabel,
                        discountLabel,
                        dateRangeLabel,
                        codeLabel,
                        minimumSpendingLabel,
                        cappedAtLabel
                    }
                };

                var frame = new Frame
                {
                    Padding = 8,
                    HasShadow = false,
                    Content = content
                };
                frame.SetBinding(VisualElement.IsEnabledProperty, nameof(ConsumerRedeemedCouponItem.CanBeUsed));

                var tapGesture = new TapGestureRecognizer();
                // No command parameter is bound, so the command gets none when the frame is
                // tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ConsumerCouponItem.ShowCouponDetailCommand));
                frame.GestureRecognizers.Add(tapGesture);

                return frame;
            });
        }
    }
}
