/*
 * Code-behind for an orders page segment whose compiled XAML wires two handlers: one resets the
 * documents selector when the group selector changes, the other hides the rep filter on the bound
 * view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("Microsoft.Style", "IDE0060", Justification = "Pending")]
    [SuppressMessage("Microsoft.Style", "IDE0044", Justification = "Pending")]
    [SuppressMessage("Microsoft.Style", "IDE0062", Justification = "Pending")]
    [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Pending")]
    [SuppressMessage("Microsoft.Performance", "CA1823", Justification = "Pending")]
    public partial class OrdersPageSegmentView : BaseSimpleContentView
    {
        public OrdersPageSegmentView()
        {
            InitializeComponent();
        }

        private void DocumentViewGroupsSegmentedControl_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Any change of group sends the documents selector back to its first entry.
            documentsSegmentedControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Requires BindingContext to be an OrdersViewModel, since the cast result is used
        /// directly.
        /// </summary>
        private void CloseListMulitpleSelectionPopup(object sender, EventArgs e)
        {
            (BindingContext as OrdersViewModel).IsRepFilterVisible = false;
        }
    }
}
