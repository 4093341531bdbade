/*
 * Builds the sync manager's overview screen in code and returns it as one vertical StackLayout.
 * Each control is created, bound by property path to the sync manager view model, and then added
 * to the layout. Text, visibility, commands and progress are never set directly; they all come
 * through bindings, so they resolve only once the layout or an ancestor has a BindingContext,
 * which the children inherit. The title is bound both on the page's root and on a label.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Expander;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SyncManagerPage
    {
        /// <summary>
        /// Creates new controls on every call, so two calls give two separate view trees bound to
        /// whatever context each ends up with.
        /// </summary>
        private View CreateSyncOverview()
        {
            // Title
            root.SetBinding(Page.TitleProperty, nameof(SyncManagerViewModel.Title));

            // Toolbar
            var popupLayer = new ContentView();
            // Visibility of this layer follows IsPopupVisible; as the first child it sits at the
            // top of the stack.
            popupLayer.SetBinding(VisualElement.IsVisibleProperty, nameof(SyncManagerViewModel.IsPopupVisible));

            // Title
            var labelTitle = new Label();
            labelTitle.SetBinding(Label.TextProperty, nameof(SyncManagerViewModel.Title));
            var buttonReload = new Button();
            buttonReload.SetBinding(Button.CommandProperty, nameof(SyncManagerViewModel.ReloadCommand));
            // A StackLayout stands in for a button here; when HasUploadErrors is false the whole
            // group hides, taking its labels and arrow with it whatever their own bindings say.
            var buttonInvalidUploads = new StackLayout();
            buttonInvalidUploads.SetBinding(VisualElement.IsVisibleProperty, nameof(SyncManagerViewModel.HasUploadErrors));
            var labelInvalidUploadTopMainText = new Label();
            labelInvalidUploadTopMainText.SetBinding(Label.TextProperty, nameof(SyncManagerViewModel.UploadTopMainText));
            var labelInvalidUploadTopDescriptionText = new Label();
            labelInvalidUploadTopDescriptionText.SetBinding(Label.TextProperty, nameof(SyncManagerViewModel.UploadTopDescriptionText));
            var imageInvalidUploadArrow = new Image();
            imageInvalidUploadArrow.SetBinding(VisualElement.IsVisibleProperty, nameof(SyncManagerViewModel.HasUploadErrors));
            buttonInvalidUploads.Children.Add(labelInvalidUploadTopMainText);
            buttonInvalidUploads.Children.Add(labelInvalidUploadTopDescriptionText);
            buttonInvalidUploads.Children.Add(imageInvalidUploadArrow);

            // Header Buttons
            var buttonBatch = new Button();
            buttonBatch.SetBinding(VisualElement.IsVisibleProperty, nameof(SyncManagerViewModel.HasPendingOfflineable));
            var kebabOptions = new StackLayout();
            kebabOptions.SetBinding(VisualElement.IsVisibleProperty, nameof(SyncManagerViewModel.HasPendingOfflineable));
            var buttonForceRetry = new Button();
            buttonForceRetry.SetBinding(Button.CommandProperty, nameof(SyncManagerViewModel.ForceRetryAllPendingOfflineablesCommand));
            // The retry button lives inside kebabOptions, so it shows only when
            // HasPendingOfflineable and HasFailedOfflineable are both true; failures with nothing
            // pending leave it hidden.
            buttonForceRetry.SetBinding(VisualElement.IsVisibleProperty, nameof(SyncManagerViewModel.HasFailedOfflineable));
            kebabOptions.Children.Add(buttonForceRetry);
            var labelPendingTasksCount = new Label();
            labelPendingTasksCount.SetBinding(Label.TextProperty, nameof(SyncManagerViewModel.PendingTasksCount));

            // Sync List
            var syncListView = new SfListView();
            syncListView.SetBinding(SfListView.ItemsSourceProperty, nameof(SyncManagerViewModel.OfflineableItems));
            var expanderCatalogHeader = new SfExpander();
            // From here the paths are strings rather than nameof, so the compiler does not check
            // them; a renamed segment makes the binding fail silently and the control keeps its
            // default value.
            expanderCatalogHeader.SetBinding(SfExpander.IsExpandedProperty, "DownloadItemSettings.Catalog.IsExpanded");
            checkBoxCatalogHeader.SetBinding(SfCheckBox.IsCheckedProperty, "DownloadItemSettings.Catalog.IsSelected");

            //Sync Percentage
            var catalogHeaderPercent = new Label();
            // Status text and the bar below read the same Catalog node, so the label and the
            // progress bar move together.
            catalogHeaderPercent.SetBinding(Label.TextProperty, "DownloadItemSettings.Catalog.StatusText");
            var catalogHeaderProgressBar = new SfLinearProgressBar();
            catalogHeaderProgressBar.SetBinding(ProgressBarBase.ProgressProperty, "DownloadItemSettings.Catalog.Progress");
            // The CatalogProducts node supplies the same kinds of values as Catalog (selection,
            // status text, progress) plus a description.
            cxProducts.SetBinding(SfCheckBox.IsCheckedProperty, "DownloadItemSettings.CatalogProducts.IsSelected");
            var productSummary = new Label();
            productSummary.SetBinding(Label.TextProperty, "DownloadItemSettings.CatalogProducts.Description");
            var productProgressPercent = new Label();
            productProgressPercent.SetBinding(Label.TextProperty, "DownloadItemSettings.CatalogProducts.StatusText");
            var cxProgressBar = new SfLinearProgressBar();
            cxProgressBar.SetBinding(ProgressBarBase.ProgressProperty, "DownloadItemSettings.CatalogProducts.Progress");

            // Children stack top to bottom in the order listed, so reordering this list changes
            // the screen layout.
            return new StackLayout
            {
                Children =
                {
                    popupLayer,
                    labelTitle,
                    buttonReload,
                    buttonInvalidUploads,
                    buttonBatch,
                    kebabOptions,
                    labelPendingTasksCount,
                    syncListView,
                    expanderCatalogHeader,
                    catalogHeaderPercent,
                    catalogHeaderProgressBar,
                    productSummary,
                    productProgressPercent,
                    cxProgressBar
                }
            };
        }
    }
}
