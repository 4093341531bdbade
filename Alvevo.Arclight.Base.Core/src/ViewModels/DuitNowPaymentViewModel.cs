/*
 * Builds a DuitNow QR payment address for the current order and reports the outcome to the caller
 * as a TransactionStatus when this view model closes. Initialize returns at once while the address
 * is built in the background under a loading indicator, with failures passed to
 * HandleExceptionAsync. CompletePayment closes with Successful and OnBack with Cancelled, while
 * PaymentError only shows an alert and leaves the screen open.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
   public class DuitNowPaymentViewModel : BaseViewModel<DuitNowPaymentParameter, TransactionStatus>
   {
      private readonly IFetchService _fetchService;
      private static readonly string TestSiteDomainUrl = "https://test.shop.example/test";


      private string requestUri;

      public override string Title => "DuitNow Payment";

      public DuitNowPaymentViewModel(IFetchService fetchService)
      {
         _fetchService = fetchService;
      }


      public string RequestUri
      {
         get => requestUri;
         set
         {
            // An ordinal match skips the change notification, so binding the same address twice
            // does not notify listeners again.
            if (string.Equals(requestUri, value, StringComparison.Ordinal))
               return;

            requestUri = value;
            RaisePropertyChanged(() => RequestUri);
         }
      }


      private WpOrder Order => InitialParameter.Order;

      private decimal Amount => InitialParameter.Amount;

      public override Task Initialize()
      {
         RunInBackground(async () =>
         {
            Dialog.ShowLoading();
            try
            {
               // Dialog.HideLoading in the finally block runs on both success and failure, so the
               // indicator is always dismissed.
               CreateRequestUri();
            }
            catch (Exception ex)
            {
               await HandleExceptionAsync(ex, false);
            }
            finally
            {
               Dialog.HideLoading();
            }
         }, false, false);

         return Task.CompletedTask;
      }

      private void CreateRequestUri()
      {
         var supplier = Session.Supplier;
         var orderId = Order.Id;
         RequestUri = GetDuitNowUrl(supplier, orderId);
      }

      private static string GetDuitNowUrl(Supplier supplier, int orderId)
      {
         return $"https://{supplier.Hostname}/payment/duitnow_qr?paymentId=" + orderId;
      }


      private async Task<string> GetTokenAsync()
      {
         var supplier = Session.Supplier;
         var customerId = Session.CurrentUser.Id;

         return await _fetchService.GetTokenBasedOnCustomerIdAsync(supplier, customerId);
      }


      public void PaymentError(string eventArgs)
      {
         // Shows the localized failure text in sentence case, then the event text on its own line.
         Dialog.AlertAsync(AppResource.PaymentFailed.ApplyCase(LetterCasing.Sentence) + "\n" + eventArgs);
      }

      public void CompletePayment()
      {
         RunInBackground(async () =>
         {
            try
            {
               Dialog.ShowLoading();
               await Navigation.Close(this, TransactionStatus.Successful);
               Dialog.HideLoading();
            }
            catch (Exception ex)
            {
               // If closing throws, the exception text is shown and the view model stays open.
               await Dialog.AlertAsync(ex.ToString());
               Dialog.HideLoading();
            }
         }, false, false);
      }

      public override bool OnBack()
      {
         // Backing out closes with Cancelled, so the caller can tell an abandoned payment from a
         // completed one.
         Navigation.Close(this, TransactionStatus.Cancelled);
         return false;
      }
   }
}
