/*
 * Code-behind for a cart list: when its binding context is a StockOperationCartViewModel, it
 * watches the view model's scroll flag, scrolls the list to the requested row and then clears the
 * flag. Tapping hides the view model's menu.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Controls;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class StockOperationCartPageSegmentView : BaseSimpleContentView
    {
        public StockOperationCartPageSegmentView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = (BindingContext as StockOperationCartViewModel);

            OnChanged(viewModel, () => viewModel.ToScrollToItemIndex, () =>
            {
                if (!viewModel.ToScrollToItemIndex)
                    return;

                listView.IsEnabled = false;

                var items = listView.DataSource.DisplayItems;
                // Out-of-range indexes are clamped to the last row. With 5 display items, index 2
                // scrolls to row 2, while index 7 scrolls to row 4.
                if (items.Count > 0 && items.Count > viewModel.ScrollToItemIndex)
                    listView.LayoutManager.ScrollToRowIndex(viewModel.ScrollToItemIndex, true);
                else if (items.Count <= viewModel.ScrollToItemIndex)
                    listView.LayoutManager.ScrollToRowIndex(items.Count - 1, true);

                // Clearing the flag marks this request as handled, so a later true value asks for
                // a new scroll.
                viewModel.ToScrollToItemIndex = false;

                listView.IsEnabled = true;
            }, false);
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Taps do nothing unless the binding context is the cart view model.
            if ((BindingContext as StockOperationCartViewModel) is StockOperationCartViewModel viewModel)
                viewModel.IsMenuVisible = false;
        }
    }
}
