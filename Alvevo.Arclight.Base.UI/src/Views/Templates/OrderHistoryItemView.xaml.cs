/*
 * A StackLayout whose constructor builds its child views from the paired XAML markup.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class OrderHistoryItemView : StackLayout
    {
        public OrderHistoryItemView()
        {
            InitializeComponent();
        }
    }
}
