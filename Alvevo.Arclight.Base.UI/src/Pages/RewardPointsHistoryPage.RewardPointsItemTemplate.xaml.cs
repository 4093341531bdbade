/*
 * Builds, in code rather than XAML, the row template for the reward-points history: a vertical
 * stack of six labels bound to properties of the row's item view model, with one tap gesture
 * covering the whole stack. The template holds no state of its own; the binding context comes from
 * whatever control applies the template to each item.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardPointsHistoryPage : BaseContentPage<RewardPointsHistoryViewModel>
    {
        private static DataTemplate CreateRewardPointsItemTemplate()
        {
            // The factory lambda runs once per displayed item, so every row gets its own labels,
            // gesture and bindings rather than sharing one set.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(RewardPointsItemViewModel.SelectItemCommand));
                // The "." path passes the bound item view model itself to the select command as
                // its parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var orderIdLabel = new Label();
                // An invisible child takes no space in a StackLayout, so rows without an order id
                // close up.
                orderIdLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(RewardPointsItemViewModel.IsOrderIdLabelVisible));
                orderIdLabel.SetBinding(Label.TextProperty, nameof(RewardPointsItemViewModel.OrderId));

                var transactionDateLabel = new Label();
                transactionDateLabel.SetBinding(Label.TextProperty, nameof(RewardPointsItemViewModel.OrderRewardPointsTransactionDate));

                var rewardPointsLabel = new Label();
                rewardPointsLabel.SetBinding(Label.TextProperty, nameof(RewardPointsItemViewModel.RewardPointsString));

                var statusLabel = new Label();
                statusLabel.SetBinding(Label.TextProperty, nameof(RewardPointsItemViewModel.OrderRewardPointsStatus));

                var rewardPointsTextLabel = new Label();
                rewardPointsTextLabel.SetBinding(Label.TextProperty, nameof(RewardPointsItemViewModel.RewardPointsText));

                var expiredDateLabel = new Label();
                expiredDateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(RewardPointsItemViewModel.IsExpiredDateVisible));
                expiredDateLabel.SetBinding(Label.TextProperty, nameof(RewardPointsItemViewModel.ExpiredDateText));

                // The child order here is the top-to-bottom order on screen.
                var layout = new StackLayout
                {
                    Children =
                    {
                        orderIdLabel,
                        transactionDateLabel,
                        rewardPointsLabel,
                        statusLabel,
                        rewardPointsTextLabel,
                        expiredDateLabel
                    }
                };
                // Attaching the gesture to the stack lets a tap on any of its labels raise the
                // select command.
                layout.GestureRecognizers.Add(tapGesture);

                return layout;
            });
        }
    }
}
