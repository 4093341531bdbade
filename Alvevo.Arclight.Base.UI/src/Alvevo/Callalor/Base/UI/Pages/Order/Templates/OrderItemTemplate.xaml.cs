#pragma warning disable CS0105 // was already imported with another namespace
using Xamarin.Forms;
using Syncfusion.DataSource.Extensions;
using Alvevo.Callalor.Base.UI.Constant;
using Alvevo.Callalor.Base.UI.CustomComponents;
using Alvevo.Callalor.Base.UI.Pages.Order.Pages;
using Alvevo.Callalor.Base.UI.RenderHelper;
using Alvevo.Callalor.Base.Core.ItemViewModels;
using Alvevo.Callalor.Base.Core.Interface;
using Alvevo.Callalor.Base.Core.Session;
using Alvevo.Callalor.Base.UI.Common;
using Alvevo.Callalor.Base.Core.Constants;
using Alvevo.SharedLibrary.Support;
using GoldRatePageItemViewModel = Alvevo.Callalor.Base.Core.ItemViewModels.GoldRatePageItemViewModel;
using Syncfusion.XForms.Buttons;
using Alvevo.Callalor.Base.UI.CustomComponents;
using Alvevo.SharedLibrary.Support;
using Alvevo.Callalor.Base.UI.Pages.Order.Pages;
using Alvevo.Callalor.Base.UI.Utils;
using Alvevo.Callalor.Base.Core.ItemViewModels;
using System.Reactive.Linq;
using System.Reactive;
using Syncfusion.SfListView.XForms;
using static Alvevo.Callalor.Base.Core.Constants.Exceptions;
using Alvevo.Callalor.Base.Core.Extension;
using Alvevo.Callalor.Base.Appointment.MVVM.Models;
using Humanizer;

namespace Alvevo.Callalor.Base.UI.Pages.Order.Templates
{
    public partial class OrderItemTemplate : ContentView
    {
        #region Item Details Frame

        #region Unpaid
        /// <summary>
        /// Sets nine flags to false, including ShowPaidDropDown and
        /// ShowPaidWaitingForPickUpDropDown, so this unpaid reset also clears those paid-side
        /// flags; a null logicStateItem throws NullReferenceException on the first assignment.
        /// </summary>
        internal void CloseAllUnpaidDropDownOnInvisibleChildrenMeasureItemDetailsGrid(OrderItemViewModel logicStateItem)
        {
                logicStateItem.ShowUnpaidDropDown = false;
                logicStateItem.ShowPaidDropDown = false;
                logicStateItem.ShowUnpaidCancelledDropDown = false;
                logicStateItem.ShowUnpaidOverduedDropDown = false;
                logicStateItem.ShowUnpaidUnderQualifiedDropDown = false;
                logicStateItem.ShowUnpaidMinVoucherNotFullfiledDropDown = false;
                logicStateItem.ShowUnpaidUnderDiscountCappedDropDown = false;
                logicStateItem.ShowSelfPickUpMethodShownPanel = false;
                logicStateItem.ShowPaidWaitingForPickUpDropDown = false;
        }
        #endregion Unpaid

        #region Paid
        /// <summary>
        /// Sets five flags to false; only ShowPaidDropDown overlaps with the unpaid reset, and the
        /// unpaid-specific flags stay as they were, so a caller that needs every flag cleared must
        /// call both methods.
        /// </summary>
        internal void CloseAllPaidDropDownOnInvisibleChildrenMeasureItemDetailsGrid(OrderItemViewModel logicStateItem)
        {
                logicStateItem.ShowPaidDropDown = false;
                logicStateItem.ShowPaidDropDownVoucher = false;
                logicStateItem.ShowPaidMultipleVouchersDropDown = false;
                logicStateItem.ShowGiftFromDropDown = false;
                logicStateItem.ShowAddressDropDown = false;
        }
        #endregion Paid

        #endregion Item Details Frame
    }
}
