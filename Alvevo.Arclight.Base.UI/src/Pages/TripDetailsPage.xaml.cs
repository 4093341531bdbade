/*
 * Xamarin.Forms page typed on TripDetailsViewModel through the generic BaseContentPage; its
 * constructor only loads the page's XAML markup.
 */
using Alvevo.Arclight.Base.Core.ViewModels;

using Alvevo.Arclight.Base.UI;
using Alvevo.Arclight.Base.UI.Pages;

using Alvevo.Arclight.Base.UI; 
using Alvevo.Arclight.Base.UI.Pages;

using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
   public partial class TripDetailsPage : BaseContentPage <TripDetailsViewModel>
    {
        public TripDetailsPage()
        {
            // Builds the XAML-defined content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
