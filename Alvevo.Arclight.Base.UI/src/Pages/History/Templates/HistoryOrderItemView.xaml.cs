using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History.Templates
{
    /// <summary>
    /// View of the Item of the order list.
    /// </summary>
    public partial class HistoryOrderItemView : StackLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryOrderItemView"/> class.
        /// </summary>
        public HistoryOrderItemView()
        {
            // Loads the layout declared in the paired XAML file; child elements referenced from
            // code are only set after this call returns.
            InitializeComponent();
        }

        /// <inheritdoc/>
        protected override void OnBindingContextChanged()
        {
            // Calling the base keeps binding propagation to child elements working when the row is
            // reused for another order.
            base.OnBindingContextChanged();
        }
    }
}
