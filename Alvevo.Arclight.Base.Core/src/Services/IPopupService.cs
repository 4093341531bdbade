/*
 * Declares popup control: showing a PopupModel and awaiting a bool, dismissing the popup, and
 * signalling confirm or cancel through void calls.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPopupService
    {
        Task<bool> PopupResponse();
        Task<bool> DisplayPopup(PopupModel popupModel);
        void DismissPopup();
        void IsConfirm();
        void IsCancel();

    }
}
