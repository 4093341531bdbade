/*
 * Page typed to the locations view model through its generic base class.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class LocationsPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.LocationsViewModel>
    {
        public LocationsPage()
        {
            // Builds the controls declared in this page's XAML markup.
            this.InitializeComponent();
        }
    }
}
