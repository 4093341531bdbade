/*
 * Shows a screen with the fixed title "Notification"; its initialization does nothing and
 * completes at once.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.SharedLibrary.Models;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NotificationViewModel : BaseViewModel
    {
        public NotificationViewModel()
        {
        }

        public override string Title => "Notification";

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
