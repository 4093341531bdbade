/*
 * Drives the insights page's filter panel and modal selection flows. The filter panel slides in
 * and out, and the advanced filter switches the page between the filter panel and the chart grid
 * with its floating button. Modals open in one of two ways: a View is placed inside ModalFrame and
 * shown there, or a Page is pushed onto the navigation modal stack. Each selection page gets a
 * callback that writes its result into the view model, refreshes the page, and then pops itself
 * through CloseAllModalAsync.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.DTOs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services.Connect2;
using Alvevo.Arclight.Base.Core.Services.Connect2.Dashboard;
using Alvevo.Arclight.Base.Core.Services.Shop.Dashboard;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Converters;
using FFImageLoading.Forms;
using Humanizer;
using MvvmCross;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZCore;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NativeInsightsPage : BaseContentPage<NativeInsightsViewModel>
    {
        #region Event Methods
        private async void OpenModalButton_Clicked(object sender, EventArgs e)
        {
            await OpenModalAsync();
        }
        private async void ChartsFABButton_Clicked(object sender, EventArgs e)
        {
            // The page receives a new list built from the current keys rather than the collection
            // itself.
            var insightSelectionPage = new InsightSelectionPage(
                SelectInsightGraphsKeys.ToList(),
                async (typeOfGraphs) =>
                {
                    ViewModel.SelectedGraphKeys = typeOfGraphs.Select(s => s.InsightKey).ToList();
                    // The modal is popped before the graphs are rebuilt, so the chart refresh runs
                    // after the selection page has closed.
                    await CloseAllModalAsync();
                    await ReflectSelectedGraphsOnUI();
                });
            await OpenModalAsync(insightSelectionPage);
        }
        private void AdvancedFilterButton_Clicked(object sender, EventArgs e)
        {
            // This handler and the OK handler below set the same four visibility flags to opposite
            // values; a new panel must be added to both to stay in step.
            InsightFilterFramePanel.IsVisible = false;
            NativeInsightParentGrid.IsVisible = true;
            FABParentGrid.IsVisible = true;
            FilterMainButton.IsVisible = false;
        }
        private void OKAdvancedFilterButton_Clicked(object sender, EventArgs e)
        {
            InsightFilterFramePanel.IsVisible = true;
            NativeInsightParentGrid.IsVisible = false;
            FABParentGrid.IsVisible = false;
            FilterMainButton.IsVisible = true;
        }
        private async Task OpenModalAsync(Xamarin.Forms.View view)
        {
            // Any view already in ModalFrame is replaced, so only one in-frame modal exists at a
            // time.
            ModalFrame.Content = view;
            await SetModalFrameVisibilityAsync(true);
        }
        private async Task OpenModalAsync(Page modalPage)
        {
            await Navigation.PushModalAsync(modalPage, true);
        }
        /// <summary>
        /// Pops the modal page pushed by OpenModalAsync; callbacks from the
        /// selection pages rely on this to dismiss themselves.
        /// </summary>
        private Task CloseAllModalAsync()
        {
            // PopModalAsync removes only the topmost modal page, so each push needs its own call.
            return Navigation.PopModalAsync(true);
        }
        private async void ModalBackgroundTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // This only hides the frame; the view stays in ModalFrame.Content until the next
            // OpenModalAsync(View) call replaces it.
            await SetModalFrameVisibilityAsync(false);
        }
        private async void FilterMainButton_Clicked(object sender, EventArgs e)
        {
            // Visibility is flipped first, so the branch below tests the new state. Showing slides
            // the panel down 60 units, and hiding moves it back to 0 while it is already
            // invisible.
            InsightFilterFramePanel.IsVisible = !InsightFilterFramePanel.IsVisible;
            if (InsightFilterFramePanel.IsVisible)
            {
                await InsightFilterFramePanel.TranslateTo(0, 60);
            }
            else
            {
                await InsightFilterFramePanel.TranslateTo(0, 0);
            }
        }
        private async void SelectOutletsOrCompanyButton_Clicked(object sender, EventArgs e)
        {
            var companySelectionPage = new CompanySelectionPage(
                OutletsOrCompaniesCollectionHeader,
                OutletsOrCompaniesCollection,
                ViewModel.OutletsOrCompaniesExclusion,
                async (res) =>
                {
                    // The exclusion result is stored before the button label is built, so the view
                    // model and the label agree when the modal closes.
                    ViewModel.OutletsOrCompaniesExclusion = res;
                    // The label joins the search text with "(all)" when everything is selected, or
                    // with the number of excluded IDs otherwise; for example, three exclusions
                    // give "(3)".
                    SelectOutletsOrCompanyButton.Text = new string[]
                    {
                            res.SearchText,
                            (res.IsAllSelected ? "(all)" : $"({res.ExcludedIDs.Count})")
                    }.ToSentence();
                    await CloseAllModalAsync();
                });
            await OpenModalAsync(companySelectionPage);
        }
        private async void SelectBrandsButton_Clicked(object sender, EventArgs e)
        {
            // Same flow as the outlet selection, but it keeps its own exclusion state in
            // ViewModel.BrandsExclusion and updates its own button.
            var companySelectionPage = new CompanySelectionPage(
                BrandsCollectionHeader,
                BrandsCollection,
                ViewModel.BrandsExclusion,
                async (res) =>
                {
                    ViewModel.BrandsExclusion = res;
                    SelectBrandsButton.Text = new string[]
                    {
                            res.SearchText,
                            (res.IsAllSelected ? "(all)" : $"({res.ExcludedIDs.Count})")
                    }.ToSentence();
                    await CloseAllModalAsync();
                });
            await OpenModalAsync(companySelectionPage);
        }
        private void FilterUsageBasisSwitch_Switched(object sender, EventArgs e)
        {
            // Clearing and restoring the binding context makes every binding on this page read
            // the view model again when the switch changes.
            var viewModel = this.BindingContext;
            this.BindingContext = null;
            this.BindingContext = viewModel;
        }
        #endregion
    }
}
