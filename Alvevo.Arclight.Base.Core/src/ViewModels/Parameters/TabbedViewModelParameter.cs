/*
 * Wraps one flag that tells the tabbed view model whether it was opened from a notification.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class TabbedViewModelParameter
    {
        public bool IsFromNotification { get; set; }

        public TabbedViewModelParameter(bool isFromNotification)
        {
            IsFromNotification = isFromNotification;
        }
    }
}
