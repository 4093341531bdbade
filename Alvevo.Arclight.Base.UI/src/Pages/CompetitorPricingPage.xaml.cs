/*
 * Code-behind for a XAML page typed on the competitor pricing view model.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CompetitorPricingPage : BaseContentPage<Core.ViewModels.CompetitorPricingViewModel>
    {
        public CompetitorPricingPage()
        {
            // Loads the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
