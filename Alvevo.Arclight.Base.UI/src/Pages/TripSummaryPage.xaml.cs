/*
 * Xamarin.Forms page whose base class is typed to TripSummaryViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class TripSummaryPage : BaseContentPage<Core.ViewModels.TripSummaryViewModel>
	{        
        public TripSummaryPage()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
