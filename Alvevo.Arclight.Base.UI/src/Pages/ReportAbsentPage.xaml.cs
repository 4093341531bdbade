/*
 * Code-behind for a compiled-XAML Xamarin.Forms page whose base class is parameterized with
 * ReportAbsentViewModel.
 */
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportAbsentPage : BaseContentPage<ReportAbsentViewModel>
    {
        public ReportAbsentPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
