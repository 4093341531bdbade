/*
 * Turns a popup shown through MessagingCenter messages into an awaitable yes/no answer.
 * DisplayPopup replaces the shared completion source, sends the create and show messages, and
 * waits until IsConfirm, IsCancel or SetPopupResult completes it.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Services;

public class PopupService : IPopupService
{
    private TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

    public Task<bool> PopupResponse()
    {
        return tcs.Task;
    }

    public async Task<bool> DisplayPopup(PopupModel popupModel)
    {
        tcs = new TaskCompletionSource<bool>();

        MessagingCenter.Send<object, PopupModel>(this, "CreatePopup", popupModel);

        MessagingCenter.Send<object>(this, "PopupShow");

        return await PopupResponse();
    }

    public void DismissPopup()
    {
        MessagingCenter.Send<object>(this, "PopupHide");
        MessagingCenter.Send<object>(this, "DestroyPopup");
    }

    public void IsConfirm()
    {
        SetPopupResult(true);
    }

    public void IsCancel()
    {
        SetPopupResult(false);
    }

    public void SetPopupResult(bool result)
    {
        // Only the first result per popup counts and later calls are ignored; DismissPopup alone
        // leaves the await pending.
        if (!PopupResponse().IsCompleted)
            tcs.SetResult(result);
    }
}
