/*
 * A StackLayout whose content is defined in its paired XAML markup.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History.Templates
{
    public partial class HistoryDocumentSelectionItemView : StackLayout
    {
        public HistoryDocumentSelectionItemView()
        {
            // Builds the XAML-declared children; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
