using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Controls
{
    /// <summary>
    /// A button that can carry a red unread-count dot (SupplierHomePageSegmentView binds the notification count to it).
    /// </summary>
    public class CustomButton : Button
    {
        public static readonly BindableProperty HasRedDotProperty =
            BindableProperty.Create(nameof(HasRedDot), typeof(bool), typeof(CustomButton), false);

        public static readonly BindableProperty UnreadCountProperty =
            BindableProperty.Create(nameof(UnreadCount), typeof(string), typeof(CustomButton), null);

        public bool HasRedDot
        {
            get => (bool)GetValue(HasRedDotProperty);
            set => SetValue(HasRedDotProperty, value);
        }

        public string UnreadCount
        {
            get => (string)GetValue(UnreadCountProperty);
            set => SetValue(UnreadCountProperty, value);
        }
    }
}
