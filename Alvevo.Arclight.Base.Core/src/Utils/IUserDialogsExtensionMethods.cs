/*
 * Extension methods on IUserDialogs that show toasts and alerts and collect dates, remarks and
 * confirmations from the user. The toast, date and text-prompt calls are dispatched to the main
 * thread through an IMainThread resolved from the MvvmCross container. Prompt outcomes are wrapped
 * in IResult values, where cancelling gives an unsuccessful result. The list-based GetRemarkAsync
 * offers the given remarks in an action sheet. Choosing "Others" there falls through to the
 * free-text GetRemarkAsync with a remark required.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Humanizer;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using Refit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class IUserDialogsExtensionMethods
    {
        /// <summary>
        /// Resolved on every access, so IMainThread must be registered in the container before any
        /// method here runs.
        /// </summary>
        static IMainThread MainThread => Mvx.IoCProvider.Resolve<IMainThread>();

        public static void ShowToast(this IUserDialogs dialog, string message, TimeSpan? dismissTimer = null)
        {
            var toastConfig = new ToastConfig(message)
                .SetDuration(dismissTimer)
                .SetMessageTextColor(Color.WhiteSmoke);

            // BeginInvokeOnMainThread queues the toast, so ShowToast returns before the toast
            // appears.
            MainThread.BeginInvokeOnMainThread(() => dialog.Toast(toastConfig));
        }

        /// <summary>
        /// Always returns true after raising the alert, which lets a caller show the message and
        /// return the result in a single step.
        /// </summary>
        public static bool ShowNoInternetMessage(this IUserDialogs dialog)
        {
            dialog.Alert(
                AppResource.NoInternetConnectionMessage,
                AppResource.NoInternetConnection
            );

            return true;
        }

        public static async Task<IResult<DateTime>> GetDateAsync(this IUserDialogs dialog, DateTime? selectedDate = null, DateTime? minDate = null, DateTime? maxDate = null)
        {
            var dateResult = await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var datePromptConfig = new DatePromptConfig
                {
                    MinimumDate = minDate,
                    MaximumDate = maxDate,
                    SelectedDate = selectedDate
                };

                return await dialog.DatePromptAsync(datePromptConfig);
            });

            // The success flag comes from dateResult.Ok, and the selected date is passed through
            // whether or not the user confirmed.
            return new Result<DateTime>(isSuccessful: dateResult.Ok, value: dateResult.SelectedDate);
        }

        public static async Task<IResult<string>> GetRemarkAsync(this IUserDialogs dialog, bool isRequired)
        {
            var message = isRequired ? AppResource.RemarkRequired : AppResource.RemarkOptional;
            var promptResult = await MainThread.InvokeOnMainThreadAsync(async () => await dialog.PromptAsync(message));
            var remark = promptResult.Text;

            // Blank text only counts as a failure when the user confirmed and a remark is
            // required; a cancelled prompt falls through to an unsuccessful Result that carries
            // the text.
            if (promptResult.Ok && isRequired && string.IsNullOrWhiteSpace(remark))
            {
                dialog.ShowToast(AppResource.RemarkIsRequired);

                return new Failure<string>();
            }

            return new Result<string>(isSuccessful: promptResult.Ok, value: remark);
        }

        public static async Task<IResult<string>> GetRemarkAsync(
            this IUserDialogs dialog,
            IList<string> possibleRemarks,
            bool isCustomRemarkAllowed = false,
            bool isNoRemarkAllowed = false,
            string preferredResultCultureName = null
        )
        {
            // Copies the options so that the inserts below never modify the caller's list.
            var possibleRemarkItems = possibleRemarks.ToList();

            if (isNoRemarkAllowed)
            {
                possibleRemarkItems.Insert(0, AppResource.NoRemark);
            }

            if (isCustomRemarkAllowed)
            {
                possibleRemarkItems.Add(AppResource.Others);
            }

            // With possibleRemarks ["Damaged"] and both flags set, the sheet shows [NoRemark,
            // Damaged, Others]. The choice is matched by its label, so a supplied remark whose
            // text equals a Cancel, NoRemark or Others label is handled as that choice.
            var remark = await dialog.ActionSheetAsync(AppResource.Remark, AppResource.Cancel, null, null, possibleRemarkItems.ToArray());

            if (remark == AppResource.Cancel)
            {
                return new Failure<string>();
            }

            if (isNoRemarkAllowed && remark == AppResource.NoRemark)
            {
                // A successful null value separates "no remark" from a cancel, which returns a
                // Failure.
                return new Success<string>(null);
            }

            if (isCustomRemarkAllowed && remark == AppResource.Others)
            {
                // Asks for free text with isRequired true, so blank confirmed text gives a
                // Failure.
                return await dialog.GetRemarkAsync(true);
            }

            if (!string.IsNullOrWhiteSpace(preferredResultCultureName))
            {
                var translateResult = AppResourceUtil.Translate(remark, preferredResultCultureName);

                // If translation fails, the remark keeps the text as it was shown in the sheet.
                if (translateResult.IsSuccessful)
                {
                    remark = translateResult.Value;
                }
            }

            return new Success<string>(remark);
        }

        public static void AlertInvoiceIdException(this IUserDialogs dialog)
        {
            dialog.Alert(
                AppResource.UnablePlaceOfflineDocumentMessage,
                AppResource.UnableToPlaceOfflineDocument
            );
        }

        public static void ToastDebugInfo(this IUserDialogs dialog, string text)
        {
        }

        public static void AlertDebugInfo(this IUserDialogs dialog, string text)
        {
        }

        /// <summary>
        /// Returns the user's answer from ConfirmAsync, where true means the Confirm button was
        /// chosen.
        /// </summary>
        internal static async Task<bool> ConfirmStockItemAssemblyAsync(this IUserDialogs dialog)
        {
            return await dialog.ConfirmAsync(
                message: AppResource.ConfirmStockItemAssemblyMessage,
                title: AppResource.ConfirmStockItemAssembly,
                okText: AppResource.Confirm
            );
        }
    }
}
