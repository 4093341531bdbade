/*
 * Shows the top bar's back button once the binding context becomes a SupplierHomeViewModel, and
 * logs rather than rethrows any exception raised during that change.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class SupplierHomePageSegmentView : ContentView
    {
        public SupplierHomePageSegmentView() 
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                if (this.BindingContext is SupplierHomeViewModel)
                {
                    // The flag is only ever set to true here, so a later context of another type
                    // leaves it visible.
                    this.topBarView.BackButtonVisible = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so a binding change never fails.
                PrintingService.PrintDebugInfo(ex);
            }
        }
    }
}
