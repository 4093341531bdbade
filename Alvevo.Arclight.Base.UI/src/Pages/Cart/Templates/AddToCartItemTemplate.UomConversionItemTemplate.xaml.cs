/*
 * Builds a data template that shows a UomConversionItem as a vertical stack of two labels: its
 * unit of measure, then its conversion rate text.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    public partial class AddToCartItemTemplate : ContentView
    {
        private static DataTemplate CreateUomConversionItemTemplate()
        {
            // The factory runs each time the template is instantiated, so every item gets its own
            // fresh labels.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();
                layout.SetBinding(BindableObject.BindingContextProperty, ".");

                var unitOfMeasureLabel = new Label();
                unitOfMeasureLabel.SetBinding(Label.TextProperty, nameof(UomConversionItem.UnitOfMeasure));
                // Using the unit of measure as the automation id gives each row an id that differs
                // per unit.
                unitOfMeasureLabel.SetBinding(Element.AutomationIdProperty, nameof(UomConversionItem.UnitOfMeasure));

                var conversionRateLabel = new Label();
                conversionRateLabel.SetBinding(Label.TextProperty, nameof(UomConversionItem.ConversionRateText));

                layout.Children.Add(unitOfMeasureLabel);
                layout.Children.Add(conversionRateLabel);
                return layout;
            });
        }
    }
}
