/*
 * Keeps the view model's header index in step with the selected tab, and copies its reset-all
 * visibility and command onto the filter control.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardPointsHistoryPage : BaseContentPage<RewardPointsHistoryViewModel>
    {
        public RewardPointsHistoryPage()
        {
            InitializeComponent();
        }

        private void SfTabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            // Tabs 0 and 1 both map to header 0; tab 2 maps to 1, tab 3 to 2.
            ViewModel.SelectedHeaderIndex = tabHeader.SelectedIndex > 0 ? tabHeader.SelectedIndex - 1 : tabHeader.SelectedIndex;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Set once per binding-context change; without a view model, reset-all is hidden and
            // its command is null.
            filterControl.ResetAllVisible = ViewModel?.IsResetAllVisible ?? false;
            filterControl.ResetAllCommand = ViewModel?.ResetAllCommand;
        }
    }
}
