/*
 * Code-behind for a XAML page typed to DestinationsViewModel, with its markup compiled at build
 * time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DestinationsPage : BaseContentPage<DestinationsViewModel>
    {
        public DestinationsPage()
        {
            // Builds the page's visual elements from its XAML.
            InitializeComponent();
        }
    }
}
