/*
 * Builds the row template for a product-group list, with a checkbox beside the group's name in
 * each row. Both controls bind to the row's item view model, so the checked state and the text
 * follow that item's properties.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductLicensePage : BaseContentPage<ProductLicenseViewModel>
    {
        DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each row the template creates, so no two rows share
            // controls, and the bindings resolve against each row's own binding context.
            return new DataTemplate(() =>
            {
                var checkBox = new Syncfusion.XForms.Buttons.SfCheckBox();
                // This gives every checkbox an automation id built from its group name; a group
                // named "Basic" yields "BasicCheckBox".
                checkBox.SetBinding(Element.AutomationIdProperty, new Binding(nameof(ProductGroupItemViewModel.ProductGroupName), stringFormat: "{0}CheckBox"));
                checkBox.SetBinding(Syncfusion.XForms.Buttons.ToggleButton.IsCheckedProperty, new Binding(nameof(ProductGroupItemViewModel.IsChecked)));
                Grid.SetColumn(checkBox, 0);

                // Because the label is input transparent, taps on the text reach the elements
                // beneath it rather than stopping at the label.
                var label = new Label
                {
                    AutomationId = "textProductGroup",
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.Center,
                };
                label.SetBinding(Label.TextProperty, new Binding(nameof(ProductGroupItemViewModel.ProductGroupName)));
                Grid.SetColumn(label, 1);

                // The first column is sized to the checkbox, and the label takes the remaining
                // width.
                return new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto},
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    Children =
                    {
                        checkBox,
                        label,
                    },
                };
            });
        } // Grid
    }
}
