/*
 * Shows a payment segment in which one list displays either the owe or the have documents of a
 * PaymentViewModel, and two rectangles are styled as selected or unselected to mark which set is
 * shown. On each binding context change the list binds to the owe items first, and callbacks
 * passed to OnChanged rebind it and restyle the matching rectangle when either show flag changes.
 * The filters control is cancelled when the popup flag turns false, and a tap hides the menu.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Alvevo.Arclight.Base.UI.Views.Controls;


namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class PaymentPageSegmentView : BaseSimpleContentView
    {
         private PaymentViewModel ViewModel => BindingContext as PaymentViewModel;

        #region Constructor

        public PaymentPageSegmentView()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Nav/Binding

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context or any other type returns here and leaves the earlier bindings as
            // they were.
            if (!(this.BindingContext is PaymentViewModel vm))
                return;

            // Owe documents are the default until a flag callback rebinds the list.
            docsListView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, nameof(vm.OweDocumentItems));

            OnChanged(vm, () => vm.ShouldShowOweDocuments, () =>
            {
                if (vm.ShouldShowOweDocuments)
                {
                    this.leftRectangle.Style = (Style)base.Resources["selectedRectangleStyle"];
                    docsListView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, nameof(vm.OweDocumentItems));
                }
                else
                {
                    this.leftRectangle.Style = (Style)base.Resources["unselectedRectangleStyle"];
                }
            });


            OnChanged(vm, () => vm.ShouldShowHaveDocuments, () =>
            {
                // Only a true flag rebinds the list, so a false flag changes the style but leaves
                // the last bound collection in place.
                if (vm.ShouldShowHaveDocuments)
                {
                    this.rightRectangle.Style = (Style)base.Resources["selectedRectangleStyle"];
                    docsListView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, nameof(vm.HaveDocumentItems));
                }
                else
                {
                    this.rightRectangle.Style = (Style)base.Resources["unselectedRectangleStyle"];
                }
            });
        }
        #endregion

        #region Events

        private void BoFiltersControl_BindingContextChanged(object sender, EventArgs e)
        {

            // This reads the view's own context, not the sender's.
            if (!(this.BindingContext is PaymentViewModel vm))
                return;

            OnChanged(vm, () => vm.IsPopupVisible, () =>
            {
                if (!vm.IsPopupVisible)
                {
                    (sender as BoFiltersControl).Cancel();
                }
            });
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!(this.BindingContext is BaseViewModel vm))
                return;

            // Any BaseViewModel qualifies here, not just PaymentViewModel.
            vm.IsMenuVisible = false;
        }
        #endregion
    }
}
