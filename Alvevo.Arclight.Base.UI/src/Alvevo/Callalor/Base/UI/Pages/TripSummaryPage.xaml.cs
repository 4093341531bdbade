/*
 * Xamarin.Forms page for the trip summary, built on a base page typed on TripSummaryViewModel; it
 * only loads its XAML.
 */
using Alvevo.Callalor.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{
    public partial class TripSummaryPage : BaseContentPage<TripSummaryViewModel>
    {
        public TripSummaryPage()
        {
            // Builds the controls declared in the page's XAML; without it the page renders empty.
            InitializeComponent();
        }
    }
}
