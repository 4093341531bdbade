/*
 * A StackLayout view whose children are declared in its compiled XAML; the code-behind only loads
 * that markup and keeps default binding behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryRewardItemView : StackLayout
    {
        public HistoryRewardItemView()
        {
            // Builds the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Calling base lets the new binding context reach the child elements.
            base.OnBindingContextChanged();
        }
    }
}
