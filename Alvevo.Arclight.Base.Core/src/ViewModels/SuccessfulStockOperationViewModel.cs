using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Shows the confirmation screen after a stock operation and offers to open the submitted order
    /// or to leave. The message and the order link both depend on whether the parameter carries an
    /// order. Leaving broadcasts a close request to the other views and then closes this screen.
    /// </summary>
    public class SuccessfulStockOperationViewModel : BaseViewModel<StockOperationCartParameter>
    {
        public override string Title => AppResource.Success;

        public string SuccessMessage
        {
            get
            {
                // With no submitted order, a generic message about updated documents is shown
                // instead.
                if (!CanViewSubmittedOrder)
                {
                    return AppResource.SelectedDocumentsUpdatedMessage;
                }

                // StockIn and VanStockIn count as stock in. Every other mode is reported as stock
                // out.
                var stockOperationType = (InitialParameter.Mode == InventoryMode.StockIn || InitialParameter.Mode == InventoryMode.VanStockIn)
                    ? AppResource.StockIn
                    : AppResource.StockOut;

                string formattedStockOperationMessage = string.Format(
                    AppResource.YourStockOperationIsSuccessful, stockOperationType);

                return formattedStockOperationMessage;
            }
        }
        public bool CanViewSubmittedOrder => InitialParameter.Order != null;

        public ICommand GoToOrderDetailsCommand => new Xamarin.Forms.Command(async () =>
        {
            await GoToOrderDetailsPageAsync();
        });

        public ICommand GoToStockOperationsCommand => new Xamarin.Forms.Command(async () =>
        {
            await OnClickingDoneAsync();
        });

        public override bool OnBack()
        {
            // Broadcasts the close request so other open views can close, closes this screen, and
            // returns true to mark the back action as handled.
            MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            Navigation.Close(this);
            return true;
        }

        private async Task GoToOrderDetailsPageAsync()
        {
            var parameter = new OrderParameter(InitialParameter.Order, true, true);

            await Navigation.OpenInventoryOrderDetailPageAsync(parameter);
        }

        private async Task<bool> OnClickingDoneAsync()
        {
            // Done follows the same path as the back button.
            return OnBack();
        }
    }
}
