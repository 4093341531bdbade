/*
 * Holds the parameterless constructor of a XAML-compiled content page whose base class is typed to
 * NewNativeInsightsViewModel.
 */
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewNativeInsightsPage : BaseContentPage<NewNativeInsightsViewModel>
 	{
        #region Constructor
        public NewNativeInsightsPage()
        {
            // Builds the controls declared in the page's XAML, so named elements exist only after
            // this call.
            InitializeComponent();
        }
        #endregion
    }
}
