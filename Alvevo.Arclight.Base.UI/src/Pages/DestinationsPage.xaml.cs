/*
 * Builds a segmented header of destination categories and maps the chosen segment to a tab. The
 * header always lists Customers and Resources, and adds Suppliers only in stock-in mode. It is
 * filled once the view model is set, because it reads the view model's initial parameter. On
 * selection, certain operation and location combinations pin the tab to index 0.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Collections.Generic;
using Syncfusion.XForms.Buttons;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class DestinationsPage : BaseContentPage<DestinationsViewModel>
    {
        public DestinationsPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Runs here rather than in the constructor because it reads
            // ViewModel.InitialParameter.
            UpdateSegmentedControlHeader();
        }


        private void UpdateSegmentedControlHeader()
        {
            var selections = new List<string> { AppResource.Customers, AppResource.Resources };

            if (ViewModel.InitialParameter.Mode == InventoryMode.StockIn) {
                selections.Add(AppResource.Suppliers);
            }

            segmentedControl.ItemsSource = selections;
        }

        private void HeaderButtonsSelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as DestinationsViewModel;

            // Stock requests, stock-in showing to-locations and stock-out showing from-locations
            // all ignore the segment and stay on tab 0.
            if (viewModel.IsStockRequestOperation ||
                viewModel.IsStockInOperation && viewModel.IsShowingToLocations ||
                viewModel.IsStockOutOperation && viewModel.IsShowingFromLocations)
                Tab.SelectedIndex = 0;
            else
                Tab.SelectedIndex = e.Index + 1;
        }
    }
}
