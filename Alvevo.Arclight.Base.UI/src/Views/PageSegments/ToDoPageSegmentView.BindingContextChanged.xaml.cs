/*
 * Updates this view's controls on each binding-context change: Android image defaults come from a
 * to-do item view model, the check-in trigger follows its checked-in flag, and two controls are
 * shown.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using MvvmCross.Forms.Views.Reflection;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoPageSegmentView : BaseSimpleContentView
    {
        public ToDoPageSegmentView()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent so the named controls exist when the handler
            // runs.
            this.BindingContextChanged += ToDoPageSegmentView_BindingContextChanged;
        }

        private void ToDoPageSegmentView_BindingContextChanged(object sender, EventArgs e)
        { 
            VendorImage.DefaultValueNonMainThread = Device.RuntimePlatform == Device.Android ? (this.BindingContext as ToDoListItemViewModel)?.VendorImage : null;
            TaskImage.DefaultValueNonMainThread = Device.RuntimePlatform == Device.Android ? (this.BindingContext as ToDoListItemViewModel)?.TaskImage : null;

			// For first time initalization. Components need to be initialized before trigger point is activated
			CheckInTimeTrigger.IsActive = (this.BindingContext as ToDoListItemViewModel)?.HasCheckedInTime ?? false;
			// Shown on every context change, whatever HasCheckedInTime is.
			CheckInTimeLabel.IsVisible = true;
			StatusImage.IsVisible = true;
		}
    }
}
