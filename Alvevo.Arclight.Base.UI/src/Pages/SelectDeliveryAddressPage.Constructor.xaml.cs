/*
 * Defines a page typed to SelectDeliveryAddressViewModel through the generic base page, with its
 * XAML compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDeliveryAddressPage : BaseContentPage<SelectDeliveryAddressViewModel>
    {
        public SelectDeliveryAddressPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
