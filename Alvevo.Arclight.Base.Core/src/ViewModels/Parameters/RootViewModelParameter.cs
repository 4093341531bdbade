/*
 * Tells the root view model whether it was opened from a notification.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class RootViewModelParameter
    {
        public RootViewModelParameter(bool isFromNotification) => IsFromNotification = isFromNotification;

        public bool IsFromNotification { get; set; }
    }
}
