/*
 * StackLayout-based view for one history task item, with its layout declared in XAML compiled at
 * build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.StateSquid;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages.History.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryTaskItemView : StackLayout
    {
        public HistoryTaskItemView()
        {
            // Builds the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
