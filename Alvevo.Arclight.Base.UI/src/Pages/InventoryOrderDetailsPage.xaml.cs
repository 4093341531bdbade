/*
 * Code-behind for the inventory order details page: once a view model is attached, it fills the
 * segmented control's headers from the view model's HeaderTabList, and a tap gesture closes the
 * menu by clearing IsMenuVisible.
 */
using System;
using System.Collections.ObjectModel;
using FFImageLoading.Work;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using FFImageLoading;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        #region Constructors

        public InventoryOrderDetailsPage()
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Hides the menu by setting the view model flag to false.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsMenuVisible = false;
        }
        #endregion

        #region Private Method

        private void UpdateSegmentedControlHeader(ObservableCollection<string> tabList)
        {
            segmentedControl.ItemsSource = tabList;
        }
        #endregion

        #region Overriden Methods

        /// <summary>
        /// With no view model, this returns before the base setup runs. Any exception from the base
        /// setup or the header update goes to the view model's HandleException with false instead
        /// of propagating.
        /// </summary>
        protected override void OnViewModelSet()
        {
            var viewmodel = ViewModel;

            if (viewmodel is null)
            {
                return;
            }

            try
            {
                // If the base setup throws, the header update below is skipped.
                base.OnViewModelSet();
                UpdateSegmentedControlHeader(viewmodel.HeaderTabList);
            }
            catch (Exception ex)
            {
                viewmodel.HandleException(ex, false);
            }
        }
        #endregion
    }
}
