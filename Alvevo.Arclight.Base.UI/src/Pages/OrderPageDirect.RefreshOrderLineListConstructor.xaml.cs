/*
 * Builds the direct order page and ties it to its view model, so that an order line refresh raised
 * by the view model is routed to this page's handler.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Buttons;
using System.Threading;
using MvvmCross;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        #region VARIABLE
        /// <summary>
        /// Cancellation source kept for a direct order refresh; as a field without an initializer
        /// it starts as null.
        /// </summary>
        CancellationTokenSource OrderDirectRefreshCancellationSource;
        #endregion

        #region CONSTRUCTOR
        public OrderPageDirect()
        {
            InitializeComponent();
            // Subscribing only after InitializeComponent means the XAML controls already exist
            // before any refresh event can reach the handler.
            ViewModel.RefreshOrderLineList += ViewModel_RefreshOrderLineList;
        }
        #endregion
        #region FUNCTION
        #endregion
    }
}
