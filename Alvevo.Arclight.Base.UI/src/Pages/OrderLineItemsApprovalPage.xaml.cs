/*
 * Code-behind for the order line items approval page that keeps a flag for whether the search
 * entry is active. Tapping the search control flips it, focusing the entry sets it and selects the
 * entry's text, and losing focus clears it, each through SearchEntry_Active.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class OrderLineItemsApprovalPage : BaseContentPage<OrderLineItemsApprovalViewModel>
    {
        bool IsSearchActive { get; set; }

        public OrderLineItemsApprovalPage ()
		{
			InitializeComponent ();
        }

        private void TapGestureRecognizer_SearchTapped(object sender, EventArgs e)
        {
            IsSearchActive = !IsSearchActive;
            SearchEntry_Active(IsSearchActive);
        }

        void SearchEntry_Active(bool isOn)
        {
            IsSearchActive = isOn;
        }

        private void SearchEntry_Focused(object sender, FocusEventArgs e)
        {
            // place cursor at the start and highlight all
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                SearchEntry.CursorPosition = 0;
                // A null Text gives length 0, so nothing is selected.
                SearchEntry.SelectionLength = SearchEntry.Text?.Length ?? 0;
            });

            SearchEntry_Active(true);
        }

        private void SearchEntry_Unfocused(object sender, FocusEventArgs e)
        {
            SearchEntry_Active(false);
        }
    }
}
