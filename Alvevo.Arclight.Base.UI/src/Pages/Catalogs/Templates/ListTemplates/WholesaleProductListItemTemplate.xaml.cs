/*
 * Defines a StackLayout whose child views come entirely from its XAML markup, compiled at build
 * time, with no logic beyond loading it.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WholesaleProductListItemTemplate : StackLayout
    {
        public WholesaleProductListItemTemplate()
        {
            // Builds the children declared in the XAML; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
