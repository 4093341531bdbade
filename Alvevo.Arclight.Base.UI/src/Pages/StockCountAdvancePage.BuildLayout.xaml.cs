/*
 * Builds the page's visual tree in code and ties each control to the view model by property name.
 * A title label, the item list and the confirm button are stacked vertically, and a popup view is
 * layered over them.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Common;
using MvvmCross;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountAdvancePage : BaseContentPage<StockCountAdvanceViewModel>
    {
        private void BuildLayout()
        {
            this.SetBinding(TitleProperty, nameof(StockCountAdvanceViewModel.Title));

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, nameof(StockCountAdvanceViewModel.Title));

            // Each bound item is rendered through StockCountAdvancedItemTemplate, so that template
            // must be ready before this method runs.
            var itemList = new ListView
            {
                ItemTemplate = StockCountAdvancedItemTemplate
            };
            itemList.SetBinding(ListView.ItemsSourceProperty, nameof(StockCountAdvanceViewModel.Items));

            var confirmButton = new Button();
            confirmButton.SetBinding(Button.CommandProperty, nameof(StockCountAdvanceViewModel.ConfirmationCommand));

            var popup = new ContentView();
            // TwoWay lets visibility changes made on the view flow back into IsPopupVisible.
            popup.SetBinding(IsVisibleProperty, nameof(BaseViewModel.IsPopupVisible), BindingMode.TwoWay);

            // The Grid has no row or column definitions, so both children share one cell and the
            // later-added popup draws over the stack.
            Content = new Grid
            {
                Children =
                {
                    new StackLayout
                    {
                        Children = { titleLabel, itemList, confirmButton }
                    },
                    popup
                }
            };
        }
    }
}
