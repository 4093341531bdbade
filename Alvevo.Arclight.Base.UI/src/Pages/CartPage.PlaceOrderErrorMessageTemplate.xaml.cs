/*
 * Builds, for the cart page, a data template in which each item is shown as a styled separator
 * line above a label bound to the item itself.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CartPage : BaseContentPage<CartViewModel>
    {
        /// <summary>
        /// Creates the template that shows a single place-order error message below a separator.
        /// </summary>
        private DataTemplate CreatePlaceOrderErrorMessageTemplate()
        {
            // The factory is invoked to create fresh views for each item displayed, so separators
            // and labels are never shared between messages.
            return new DataTemplate(() =>
            {
                // Zero spacing leaves the gap between separator and text to the separator's bottom
                // margin and the label's padding.
                var layout = new StackLayout { Spacing = 0 };

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 0, 0, 8),
                    Style = FindStaticStyle("Separator")
                };
                layout.Children.Add(separator);

                var messageLabel = new Label
                {
                    Padding = new Thickness(0, 8),
                    AutomationId = "textPlaceOrderErrorMessage",
                    Style = FindStaticStyle("LabelMain")
                };
                // The path "." binds the label text to the item itself, so each message item is
                // shown directly as text.
                messageLabel.SetBinding(Label.TextProperty, ".");
                layout.Children.Add(messageLabel);

                return layout;
            });
        }
    }
}
