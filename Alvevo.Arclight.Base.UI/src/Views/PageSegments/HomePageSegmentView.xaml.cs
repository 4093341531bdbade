/*
 * Relays checkbox state changes in a home page segment to the bound home view model. A checkbox
 * bound to a shortcut item ticks an unselected shortcut, and one bound to the home view model
 * ticks select-all. Changes are ignored while the view model's prevention flag is set, and any
 * exception is logged rather than thrown.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Buttons;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
        public HomePageSegmentView()
        {
            this.InitializeComponent();
        }

        private HomeViewModel ViewModel => (HomeViewModel)BindingContext;

        private void SfCheckBox_StateChanged(object s, StateChangedEventArgs e)
        {
            try
            {
                if (ViewModel.ShouldPreventEvents)
                    return;

                // A null IsChecked is the indeterminate state, which triggers no action.
                if (e.IsChecked == null)
                    return;
                
                var dataSource = unselectedListView.DataSource;

                // The checkbox's own binding context, not the event data, decides which action
                // runs.
                var objectToCheck = ((SfCheckBox)s).BindingContext;

                if (objectToCheck is ShortcutItemViewModel)
                {
                    ViewModel.TickUnselectedShortcut();
                }
                else if (objectToCheck is HomeViewModel)
                {
                    ViewModel.TickSelectAll();
                }
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }
        }
    }
}
