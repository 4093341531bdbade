/*
 * Builds the item template for date addons in the checkout addons control, where each row stacks
 * four views whose text, visibility and commands bind by property name to the row's date addon
 * item view model.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.UI.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        private DataTemplate CreateDateAddonTemplate()
        {
            // The factory delegate runs for each created row, so every row gets its own views and
            // bindings.
            return new DataTemplate(() =>
            {
                var keyLabel = new Label();
                keyLabel.SetBinding(Label.TextProperty, nameof(CheckoutAddonDateItemViewModel.TranslatedKey));

                var requiredLabel = new Label();
                requiredLabel.SetBinding(Label.TextProperty, nameof(CheckoutAddonDateItemViewModel.RequiredText));

                var resetButton = new Button();
                // Both bindings resolve against the row's binding context.
                resetButton.SetBinding(VisualElement.IsVisibleProperty, nameof(CheckoutAddonDateItemViewModel.IsResetButtonVisible));
                resetButton.SetBinding(Button.CommandProperty, nameof(CheckoutAddonDateItemViewModel.ResetCommand));

                var valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty, nameof(CheckoutAddonDateItemViewModel.Value));

                // A Label has no Command property, so a tap gesture carries the date selection
                // command.
                var selectDateTap = new TapGestureRecognizer();
                selectDateTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CheckoutAddonDateItemViewModel.SelectDateCommand));
                valueLabel.GestureRecognizers.Add(selectDateTap);

                // Children order sets the top-to-bottom order on screen.
                return new StackLayout
                {
                    Children =
                    {
                        keyLabel,
                        requiredLabel,
                        resetButton,
                        valueLabel
                    }
                };
            });
        }
    }
}
