/*
 * Cart page code-behind that sends order-history clicks and search entry completion to view model
 * commands, ignoring repeat order-history clicks until the view model is no longer busy.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryOrderCartPage : BaseContentPage<InventoryOrderCartViewModel>
    {
        public InventoryOrderCartPage()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Set while an order-history request is pending, so repeated taps run the command once
        /// until it resets.
        /// </summary>
        private bool isGoToOrderHistoryHandled = false;
		private void GoToOrderHistoryButton_Clicked(object sender, EventArgs e)
		{
			if (this.isGoToOrderHistoryHandled) return;

			this.isGoToOrderHistoryHandled = true;
			this.ViewModel.GoToOrderHistoryCommand.ExecuteIfCan();

			// WhenAnyValue emits the current IsBusy at once, so the flag clears immediately if
			// already false, otherwise on the first false.
			this.ViewModel.WhenAnyValue(x => x.IsBusy)
						  .Where(y => y == false)
						  .Subscribe(y => this.isGoToOrderHistoryHandled = false);
		}

		private void searchEntry_Completed(object sender, EventArgs e)
		{
			this.ViewModel.SearchCommand.ExecuteIfCan();
		}
	}
}
