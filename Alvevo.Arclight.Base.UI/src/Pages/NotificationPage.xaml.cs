using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Represents UI for the Notification Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : BaseContentPage<Core.ViewModels.NotificationViewModel>
    {
        /// <summary>
        /// The view model type comes from the generic base, so this constructor needs no binding
        /// setup of its own.
        /// </summary>
        public NotificationPage()
        {
            // This builds the layout from the compiled markup and must run before any named
            // element is used.
            InitializeComponent();
        }
    }
}
