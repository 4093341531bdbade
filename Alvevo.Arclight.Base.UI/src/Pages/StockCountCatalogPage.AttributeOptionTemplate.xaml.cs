/*
 * Builds in code the view for one attribute option: a fixed-size 60 by 35 rounded button showing
 * the option's AttributeName. Tapping it runs the page view model's
 * SelectedItem.SelectAttributeOptionCommand with the option itself as the parameter. The button's
 * default colours are the success-colour resources, and a data trigger switches it to greys while
 * the option's IsSelected is false. Each resource key used here must exist in the application
 * resources and hold a value of the cast type.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class StockCountCatalogPage : BaseContentPage<StockCountCatalogViewModel> {
        private sealed partial class AttributeOptionTemplate {
            internal object LoadDataTemplate()
            {
                var resources = Application.Current.Resources;

                var button = new SfButton();
                button.SetValue(SfButton.PaddingProperty, new Thickness(0d));
                button.SetValue(Element.AutomationIdProperty, "btnUOM");
                button.BackgroundColor = (Color)resources["BackgroundSuccessColor"];
                button.BorderColor = (Color)resources["DarkSuccessColor"];
                button.SetValue(SfButton.BorderWidthProperty, 1d);
                // The source is the nearest ancestor whose BindingContext is a
                // StockCountCatalogViewModel rather than the option, so the command comes from the
                // page's selected item; if SelectedItem is null, the binding yields no command.
                button.SetBinding(SfButton.CommandProperty, new Binding("SelectedItem.SelectAttributeOptionCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(StockCountCatalogViewModel))));
                // The self path passes the whole bound option object as the command parameter.
                button.SetBinding(SfButton.CommandParameterProperty, new Binding(Binding.SelfPath));
                button.SetValue(SfBorder.CornerRadiusProperty, new Thickness(30d));
                button.FontFamily = (string)resources["Montserrat-SemiBold"];
                button.SetValue(SfButton.FontSizeProperty, 12d);
                button.SetValue(SfBorder.HasShadowProperty, false);
                button.SetValue(VisualElement.HeightRequestProperty, 35d);
                button.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                button.SetBinding(SfButton.TextProperty, new Binding("AttributeName"));
                button.TextColor = (Color)resources["DarkSuccessColor"];
                button.SetValue(VisualElement.WidthRequestProperty, 60d);

                // The setters override the success colours only while IsSelected matches; when it
                // changes back, the trigger's values are removed and the colours set above apply
                // again.
                var notSelectedTrigger = new DataTrigger(typeof(SfButton)) {
                    Binding = new Binding("IsSelected"),
                    Value = "False",
                    Setters = {
                        new Setter { Property = SfButton.BackgroundColorProperty, Value = resources["Gray-100"] },
                        new Setter { Property = SfButton.BorderColorProperty, Value = resources["Gray-100"] },
                        new Setter { Property = SfButton.TextColorProperty, Value = resources["DarkGray"] }
                    }
                };
                button.Triggers.Add(notSelectedTrigger);

                return button;
            }
        }
    }
}
