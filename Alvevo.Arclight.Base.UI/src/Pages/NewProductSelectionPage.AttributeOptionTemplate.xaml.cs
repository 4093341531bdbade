/*
 * Builds the item template for attribute options on the product selection page, where each item
 * becomes a rounded button styled with success colours. The button's command is taken from the
 * nearest ancestor binding context of type NewProductSelectionViewModel, while its text and
 * command parameter come from the item itself. A data trigger switches the button to gray colours
 * while the item's IsSelected matches False.
 */
using System.Reactive;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {
        private static DataTemplate CreateAttributeOptionTemplate()
        {
            // The factory runs once for each item shown, so every item gets its own button and
            // trigger instead of sharing one instance.
            return new DataTemplate(() =>
            {
                var optionButton = new SfButton
                {
                    Padding = new Thickness(0),
                    BackgroundColor = (Color)Application.Current.Resources["BackgroundSuccessColor"],
                    BorderColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                    BorderWidth = 1,
                    CornerRadius = new Thickness(30),
                    FontFamily = (string)Application.Current.Resources["Montserrat-SemiBold"],
                    FontSize = 12,
                    HasShadow = false,
                    HeightRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                    WidthRequest = 60
                };

                // An item's binding context is the option itself, so the command has to be looked
                // up on the view model further up the tree.
                optionButton.SetBinding(SfButton.CommandProperty, new Binding("SelectVariationCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewProductSelectionViewModel))));
                // Binding to "." passes the whole option object to the command when the button is
                // pressed.
                optionButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
                optionButton.SetBinding(SfButton.TextProperty, new Binding("AttributeName"));

                var notSelectedTrigger = new DataTrigger(typeof(SfButton))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                // While the trigger holds, its setters override the initializer colours, and those
                // colours come back once IsSelected no longer matches.
                notSelectedTrigger.Setters.Add(new Setter
                {
                    Property = SfButton.BackgroundColorProperty,
                    Value = Application.Current.Resources["Gray-100"]
                });
                notSelectedTrigger.Setters.Add(new Setter
                {
                    Property = SfButton.BorderColorProperty,
                    Value = Application.Current.Resources["Gray-100"]
                });
                notSelectedTrigger.Setters.Add(new Setter
                {
                    Property = SfButton.TextColorProperty,
                    Value = Application.Current.Resources["DarkGray"]
                });
                optionButton.Triggers.Add(notSelectedTrigger);

                return optionButton;
            });
        }
    }
}
