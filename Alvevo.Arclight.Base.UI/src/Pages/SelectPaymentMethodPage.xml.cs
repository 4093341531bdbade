/*
 * Builds the payment-method page's section header in code: a small, letter-spaced bold label
 * showing the "SelectPaymentMethod" translation, uppercased by a converter. Fonts, colours and the
 * converter are looked up in the page's resources first, then in the application's.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using Alvevo.Arclight.Base.UI.Resources;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlFilePathAttribute("Pages/SelectPaymentMethodPage.xaml")]
    public partial class SelectPaymentMethodPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.SelectPaymentMethodViewModel> {
        
        private DataTemplate CreateHeaderTemplate() {
            // The factory runs once per template instance, so each header gets its own label.
            return new DataTemplate(() => {
                var label = new Label {
                    Margin = new Thickness(16d, 10d, 0d, 0d),
                    CharacterSpacing = 1.5,
                    FontFamily = (string)FindStaticResource("Montserrat-Bold"),
                    FontSize = 10d
                };
                var translate = new TranslateExtension {
                    Converter = (IValueConverter)FindStaticResource("UppercaseConverter"),
                    Text = "SelectPaymentMethod"
                };
                // The translation is resolved immediately, so the label gets a plain string rather
                // than a binding.
                label.Text = (string)((IMarkupExtension)translate).ProvideValue(null);
                label.TextColor = (Color)FindStaticResource("EntryTextColor");
                return label;
            });
        }
        
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            // Falls back to application-wide resources; a key missing from both dictionaries
            // throws instead of returning null.
            return Application.Current.Resources[key];
        }
    }
}
