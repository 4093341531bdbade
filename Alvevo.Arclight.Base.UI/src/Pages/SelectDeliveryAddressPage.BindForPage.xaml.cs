/*
 * Binds the delivery-address picker page. It keeps the list view's selected row matched to the
 * view model's selected address, supplies the dropdown icon and the two-line address format, and
 * turns swipes on a row into delete or set-default commands.
 */
using Alvevo.Arclight.Base.Core.Models;
using Essential.Localization;
using ReactiveUI;
using Syncfusion.ListView.XForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.UI.Services;
using Xamarin.CommunityToolkit.Extensions;

namespace Alvevo.Arclight.Base.UI.Pages
{
    using ViewModels;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Svc = Core.Services;


    public partial class SelectDeliveryAddressPage
    {
        protected override void BindForPage(CompositeDisposable disposable)
        {
            DeliveryList.CommandParameter = ViewModel;

            this.WhenAnyValue(x => x.ViewModel.AddressList, x => x.ViewModel.SelectedAddress).Subscribe(_ =>
             {
                 // A null selection maps to -1, which leaves no row selected.
                 SelectDeliveryAddressListView.SelectedIndex = ViewModel.SelectedAddress == null ? -1 : ViewModel.AddressList.IndexOf(ViewModel.SelectedAddress);
             }).DisposeWith(disposable);
            base.BindForPage(disposable);
        }

        string DropDownSvg(bool isFocused) =>
          isFocused ? "ic_hook_up.svg" : "ic_hook_down.svg";
        /// <summary>
        /// Puts the two formatted values on separate lines.
        /// </summary>
        string PickAddressFormatString() => "{0}\n{1}";

        private async void DeliveryAddressListView_SwipeStarting_1(object sender, SwipeStartingEventArgs e)
        {
            // While the view model is busy, swipes are refused so a second command cannot start
            // over one still running.
            if (ViewModel.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            var deliveryAddress = e.ItemData as DeliveryAddressItemViewModel;
            if (deliveryAddress == null)
            {
                e.Cancel = true;
                return;
            }
            switch (e.Direction)
            {
                case Syncfusion.ListView.XForms.SwipeDirection.Left:
                    // Subscribe is what makes the ReactiveUI command actually run.
                    deliveryAddress.DeleteAddressCommand.Execute().Subscribe();
                    // Cancelling the swipe only stops the row from staying open; the command has
                    // already started.
                    e.Cancel = true;
                    break;
                case Syncfusion.ListView.XForms.SwipeDirection.Right:
                    ViewModel.SetDefaultAddressCommand.Execute(deliveryAddress).Subscribe();
                    e.Cancel = true;
                    break;
            } 
        }
    }
}
