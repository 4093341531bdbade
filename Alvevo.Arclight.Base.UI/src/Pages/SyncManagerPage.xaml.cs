/*
 * Code-behind for a sync screen that keeps a set of download-option check boxes, grouped under
 * three tri-state header boxes, in step with the view model's DownloadItemSettings, and that
 * animates a floating panel and a button. Header handlers push their checked state down to named
 * download settings, while child handlers rebuild the header from the settings' IsSelected values
 * as checked, unchecked or indeterminate. Every check-box handler first calls TickAllBoxes, which
 * sets the other boxes of the sender's list to the passed state (always false here) and is guarded
 * by IsTickingAllBoxes against re-entry. Three per-group skip flags stop header and child handlers
 * from feeding back into each other while one of them is writing, and they also hold back the
 * filter prompts that some child boxes open through ShowFilterCommand.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SyncManagerPage : BaseContentPage<SyncManagerViewModel>
    {
         #region Attributes

        /// <summary>
        /// State of the floating panel as last set by ToggleFloatPanelVisibilityAsync; it is
        /// updated only after that method's animations finish.
        /// </summary>
        private bool _isPanelOn;
        /// <summary>
        /// Duration in milliseconds of the panel's slide animations and of its fade-out; the
        /// fade-in uses a fixed 100.
        /// </summary>
        private readonly uint _transitionSpeed = 300;
        /// <summary>
        /// Backing lists for ChildCheckBoxes and ParentCheckBoxes, filled on first access rather
        /// than here because the XAML-named boxes are assigned only by InitializeComponent.
        /// </summary>
        private List<SfCheckBox> _childCheckBoxes = new List<SfCheckBox>();
        private List<SfCheckBox> _parentCheckedBoxes = new List<SfCheckBox>();
        /// <summary>
        /// Per-group re-entry flags: while one is true, that group's header-state update returns at
        /// once and its child handlers skip their filter prompts, so writes made by a header or
        /// header-state method do not bounce back.
        /// </summary>
        private bool _skipCatalog = false;
        private bool _skipCustomers = false;
        private bool _skipDocuments = false;
        #endregion

        /// <summary>
        /// Tab index stored by Handle_SelectionChanged; it stays 0 until the first selection
        /// change, which keeps the Price History filter prompt closed until then.
        /// </summary>
        private int CurrentSelectedTabIndex { get; set; }
        /// <summary>
        /// Set for the duration of TickAllBoxes so that IsChecked changes it makes, which raise the
        /// handlers that call TickAllBoxes again, end immediately.
        /// </summary>
        private bool IsTickingAllBoxes { get; set; }

        /// <summary>
        /// Eight boxes spanning all groups plus Journey Plan, so ticking any one of them affects
        /// the other seven, across groups.
        /// </summary>
        private List<SfCheckBox> ChildCheckBoxes
        {
            get
            {
                // A non-empty list means it was filled already; this keeps the boxes from being
                // added twice.
                if (_childCheckBoxes.Count > 0)
                {
                    return _childCheckBoxes;
                }

                _childCheckBoxes.Add(cxAllDocuments);
                _childCheckBoxes.Add(cxCustomerAgeing);
                _childCheckBoxes.Add(cxCustomerInformation);
                _childCheckBoxes.Add(cxJourneyPlan);
                _childCheckBoxes.Add(cxOutstandingDocuments);
                _childCheckBoxes.Add(cxPriceHistory);
                _childCheckBoxes.Add(cxProducts);
                _childCheckBoxes.Add(cxPriceBook);
                return _childCheckBoxes;
            }
        }

        /// <summary>
        /// The three group header boxes, built lazily the same way as ChildCheckBoxes.
        /// </summary>
        private List<SfCheckBox> ParentCheckBoxes
        {
            get
            {
                if (_parentCheckedBoxes.Count > 0)
                {
                    return _parentCheckedBoxes;
                }
                _parentCheckedBoxes.Add(checkBoxCatalogHeader);
                _parentCheckedBoxes.Add(checkboxCustomersHeader);
                _parentCheckedBoxes.Add(checkBoxDocumentsHeader);

                return _parentCheckedBoxes;
            }
        }

        /// <summary>
        /// InitializeComponent must run first, since the following calls touch FloatPanel and
        /// segmentedControl.
        /// </summary>
        public SyncManagerPage()
        {
            InitializeComponent();
            // Starts the hide animation with the panel's initial false state; this runs without
            // being awaited, so the constructor continues while it plays.
            ToggleFloatPanelVisibilityAsync(_isPanelOn);
            // Places the panel 100 units down, the same offset the hide animation ends at and the
            // show animation starts from.
            FloatPanel.TranslationY = 100;
            UpdateSegmentedControlHeader();
        }

        #region Private methods

        /// <summary>
        /// Works only after the view model reports HasAppeared. The ticked box is looked up by
        /// AutomationId in the child list and then in the parent list, and in each list where it is
        /// found every other box is set to isTicked.
        /// </summary>
        private void TickAllBoxes(bool isTicked, SfCheckBox ticked)
        {
            try
            {
                if (!ViewModel.HasAppeared)
                {
                    return;
                }
                // A nested call here comes from an IsChecked change made further up this same
                // method.
                if (IsTickingAllBoxes)
                {
                    return;
                }

                // Set before touching any box and cleared after the catch, so an exception still
                // leaves the guard reset.
                IsTickingAllBoxes = true;

                var childCheckBoxes = ChildCheckBoxes;
                if (IsTickingOneOfBoxes(ticked, childCheckBoxes))
                {
                    HandleTickingBoxes(ticked, childCheckBoxes, isTicked);
                }

                // Checked on its own, not as an else, so a box found in both lists would be
                // handled in both.
                var parentCheckBoxes = ParentCheckBoxes;
                if (IsTickingOneOfBoxes(ticked, parentCheckBoxes))
                {
                    HandleTickingBoxes(ticked, parentCheckBoxes, isTicked);
                }

            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }

            // Not reached by the early returns above; for the HasAppeared return the flag was
            // never set, and for the re-entry return the outer call clears it.
            IsTickingAllBoxes = false;
        }

        /// <summary>
        /// A null list is treated as empty. The sender is skipped so its own new state is kept.
        /// </summary>
        private void HandleTickingBoxes(SfCheckBox ticked,
            List<SfCheckBox> childCheckBoxes,
            bool isTicked)
        {
            if (childCheckBoxes == null)
            {
                childCheckBoxes = new List<SfCheckBox>();
            }

            foreach (var box in childCheckBoxes)
            {
                if (box != ticked)
                {
                    box.IsChecked = isTicked;
                }
            }
        }

        /// <summary>
        /// Matches by trimmed, case-insensitive AutomationId rather than by reference. A null box
        /// or one without an id compares as an empty string, so it matches any listed box that also
        /// lacks one; a null list gives false.
        /// </summary>
        private static bool IsTickingOneOfBoxes(SfCheckBox ticked,
            IReadOnlyCollection<SfCheckBox> childCheckBoxes)
        {
            if (childCheckBoxes == null)
            {
                childCheckBoxes = new List<SfCheckBox>();
            }

            var tickedAutomationId = (ticked?.AutomationId ?? "").Trim();
            foreach (var child in childCheckBoxes)
            {
                var childAutomationId = (child?.AutomationId ?? "").Trim();
                if (childAutomationId.Equals(tickedAutomationId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the segmented control with the localized Upload and Download labels, in that
        /// order.
        /// </summary>
        private void UpdateSegmentedControlHeader()
        {
            var segments = new List<string> { AppResource.Upload, AppResource.Download };
            segmentedControl.ItemsSource= segments;
        }

        private void TriggerPanel(object sender, EventArgs e)
        {
            try
            {
                ToggleFloatPanelVisibilityAsync(true);
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        private void ClosePanel(object sender, EventArgs e)
        {
            try
            {
                ToggleFloatPanelVisibilityAsync(false);
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Showing makes the panel visible at opacity 0, then fades it in over 100 ms while it
        /// slides to offset 0 over _transitionSpeed. Hiding slides to 100 and fades out together,
        /// and only after both finish sets IsVisible false, so the fade-out stays visible.
        /// </summary>
        private async void ToggleFloatPanelVisibilityAsync(bool isOn)
        {
           
            if (isOn)
            {
                 FloatPanel.IsVisible = isOn;
                FloatPanel.Opacity = 0;
                await Task.WhenAll(
                    FloatPanel.FadeTo(1, 100, Easing.CubicInOut),
                    FloatPanel.TranslateTo(0, 0, _transitionSpeed, Easing.CubicInOut)
                );
            }
            else
            {
                await Task.WhenAll(
                    FloatPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    FloatPanel.FadeTo(0, _transitionSpeed, Easing.SinOut)
                );

                FloatPanel.IsVisible = isOn;
            }

            _isPanelOn = isOn;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Records the selected index for the Price History handler and moves the floating button;
        /// the animations are started without being awaited.
        /// </summary>
        private void Handle_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            try
            {
                var index = e.Index;
                CurrentSelectedTabIndex = index;

                // Index 1 lifts the button 70 units over 100 ms; any other index brings it back to
                // its resting offset 0.
                if (index == 1)
                {
                    button_fab.TranslateTo(0, -70, 100, Easing.CubicInOut);
                }
                else
                {
                    button_fab.TranslateTo(0, 0, 100, Easing.CubicInOut);
                }
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Writes the header's state into the three catalog download settings; an indeterminate
        /// (null) state counts as unchecked.
        /// </summary>
        private void CheckboxCatalogHeaderChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);
                // Returns here when the header change was caused by
                // UpdateCheckboxCatalogHeaderState, which holds this flag, so a computed header
                // value is never pushed back to the children.
                if (_skipCatalog)
                {
                    return;
                }

                _skipCatalog = true;

                // Names passed to SetDownloadSettingState to pick the catalog settings; they must
                // match the names that method expects.
                var list = new List<string>
                {
                    "Price Book",
                    "Price History",
                    "Products",
                };

                ViewModel.DownloadItemSettings.SetDownloadSettingState(list, e.IsChecked ?? false);

                // Unchecking, or a null state, resets the Catalog progress to 0 and Waiting;
                // checking leaves it as it was.
                if (!(e.IsChecked ?? false))
                {
                    ViewModel.DownloadItemSettings.SetProgressStatus("Catalog", 0f, string.Empty, DownloadTaskStatus.Waiting);
                }

                _skipCatalog = false;
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Unlike its sibling handlers, this one has no try/catch, so an exception here is not
        /// routed to HandleException.
        /// </summary>
        private void CheckboxCatalogProductsChanged(object sender, StateChangedEventArgs e)
        {
            var checkBox = (SfCheckBox)sender;
            TickAllBoxes(false, checkBox);
            UpdateCheckboxCatalogHeaderState();
        }

        /// <summary>
        /// After rebuilding the header, a newly checked Price History box opens its filter, but
        /// only when the stored tab index is not 0 and no catalog header write is in progress.
        /// </summary>
        private void CheckboxCatalogPriceHistoryChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);
                var filterName = "Price History";
                UpdateCheckboxCatalogHeaderState();

                if (_skipCatalog)
                {
                    return;
                }

                if (e.IsChecked == true && (CurrentSelectedTabIndex != 0))
                {
                    ViewModel.ShowFilterCommand.Execute(filterName);
                }
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        private void CheckboxCatalogPriceBookChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);
                UpdateCheckboxCatalogHeaderState();
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the catalog header from the three settings: all selected gives true, none gives
        /// false, anything else null. For example, Products and Price Book selected with Price
        /// History not gives null, shown as indeterminate.
        /// </summary>
        private void UpdateCheckboxCatalogHeaderState()
        {
            if (_skipCatalog)
            {
                return;
            }
            _skipCatalog = true;
            // Reads the view model's settings instead of the boxes, so it relies on the settings
            // already reflecting the change that raised the handler.
            if (ViewModel.DownloadItemSettings.CatalogProducts.IsSelected &&
                ViewModel.DownloadItemSettings.CatalogPriceHistory.IsSelected &&
                ViewModel.DownloadItemSettings.CatalogPriceBook.IsSelected)
            {
                checkBoxCatalogHeader.IsChecked = true;
            }
            else if (!ViewModel.DownloadItemSettings.CatalogProducts.IsSelected &&
                !ViewModel.DownloadItemSettings.CatalogPriceHistory.IsSelected &&
                !ViewModel.DownloadItemSettings.CatalogPriceBook.IsSelected)
            {
                checkBoxCatalogHeader.IsChecked = false;
            }
            else
            {
                checkBoxCatalogHeader.IsChecked = null;
            }

            // Any change to the catalog selection resets its progress to 0 and Waiting.
            ViewModel.DownloadItemSettings.SetProgressStatus("Catalog", 0f, string.Empty, DownloadTaskStatus.Waiting);
            _skipCatalog = false;
        }

        /// <summary>
        /// Pushes the header state to the customer settings; a null state counts as unchecked.
        /// </summary>
        private void CheckboxCustomersHeaderChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);

                if (_skipCustomers)
                {
                    return;
                }

                _skipCustomers = true;
                var filterList = new List<string>
                {
                    "Ageing",
                };

                // In the direct app only Ageing is driven by the header.
                if (!ViewModel.IsDirectApp)
                {
                    filterList.Add("Customers Information");
                }
                ViewModel.DownloadItemSettings.SetDownloadSettingState(filterList, e.IsChecked ?? false);

                _skipCustomers = false;
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        private void CheckboxCustomersChildChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);
                UpdateCheckboxCustomersHeaderState();
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the customers header. In the direct app Information is ignored, so Ageing alone
        /// decides true or false and null is never reached. Otherwise both selected gives true,
        /// neither gives false, and one of the two gives null.
        /// </summary>
        private void UpdateCheckboxCustomersHeaderState()
        {
            try
            {
                if (_skipCustomers)
                {
                    return;
                }

                _skipCustomers = true;
                if ((ViewModel.DownloadItemSettings.CustomersInformation.IsSelected || ViewModel.IsDirectApp)
                    && ViewModel.DownloadItemSettings.CustomersAgeing.IsSelected)
                {
                    checkboxCustomersHeader.IsChecked = true;
                }
                else if ((!ViewModel.DownloadItemSettings.CustomersInformation.IsSelected || ViewModel.IsDirectApp)
                    && !ViewModel.DownloadItemSettings.CustomersAgeing.IsSelected)
                {
                    checkboxCustomersHeader.IsChecked = false;
                }
                else
                {
                    checkboxCustomersHeader.IsChecked = null;
                }

                // As with the catalog, any customer selection change resets Customers progress to
                // 0 and Waiting.
                ViewModel.DownloadItemSettings.SetProgressStatus("Customers", 0f, string.Empty, DownloadTaskStatus.Waiting);
                _skipCustomers = false;
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Pushes the header state to both document settings, holding _skipDocuments so the
        /// document children do not recompute the header or open the All Documents filter
        /// meanwhile.
        /// </summary>
        private void CheckboxDocumentsHeaderChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);

                if (_skipDocuments)
                {
                    return;
                }

                _skipDocuments = true;
                var list = new List<string>()
                {
                    "Outstanding Documents",
                    "All Documents",
                };
                ViewModel.DownloadItemSettings.SetDownloadSettingState(list, e.IsChecked ?? false);

                _skipDocuments = false;
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        private void CheckboxDocumentsOutstandingDocumentsChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);
                UpdateCheckboxDocumentsHeaderState();
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens the All Documents filter on any tab when the box becomes checked and no documents
        /// header write is running.
        /// </summary>
        private void CheckboxDocumentsAllDocumentsChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);
                var filterName = "All Documents";
                UpdateCheckboxDocumentsHeaderState();

                if (_skipDocuments)
                {
                    return;
                }
                if (e.IsChecked == true)
                {
                    ViewModel.ShowFilterCommand.Execute(filterName);
                }
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        /// <summary>
        /// Both document settings selected gives true, neither gives false, and one of the two
        /// gives null; Documents progress is then reset to 0 and Waiting.
        /// </summary>
        private void UpdateCheckboxDocumentsHeaderState()
        {
            if (_skipDocuments)
            {
                return;
            }

            _skipDocuments = true;
            if (ViewModel.DownloadItemSettings.DocumentsAllDocuments.IsSelected &&
                ViewModel.DownloadItemSettings.DocumentsOutstandingDocuments.IsSelected)
            {
                checkBoxDocumentsHeader.IsChecked = true;
            }
            else if (!ViewModel.DownloadItemSettings.DocumentsAllDocuments.IsSelected &&
                !ViewModel.DownloadItemSettings.DocumentsOutstandingDocuments.IsSelected)
            {
                checkBoxDocumentsHeader.IsChecked = false;
            }
            else
            {
                checkBoxDocumentsHeader.IsChecked = null;
            }

            ViewModel.DownloadItemSettings.SetProgressStatus("Documents", 0f, string.Empty, DownloadTaskStatus.Waiting);
            _skipDocuments = false;
        }

        /// <summary>
        /// Journey Plan has no header; its filter opens when the box is checked.
        /// </summary>
        private void CheckboxJourneyPlanChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                var checkBox = (SfCheckBox)sender;
                TickAllBoxes(false, checkBox);
                var filterName = "Journey Plan";

                // Gated by the catalog flag, so the prompt stays closed while a catalog header
                // write is in progress.
                if (_skipCatalog)
                {
                    return;
                }
                if (e.IsChecked == true)
                {
                    ViewModel.ShowFilterCommand.Execute(filterName);
                }
            }
            catch (Exception ex)
            {
                ViewModel?.HandleException(ex);
            }
        }

        #endregion

    }
}
