/*
 * Code-behind for the push notifications page, which MvvmCross presents wrapped in a navigation
 * page and which is typed to PushNotificationsViewModel through its generic base page.
 */
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushNotificationsPage : BaseContentPage<PushNotificationsViewModel>
    {

        #region --Constructor--

        public PushNotificationsPage()
        {
            // Builds the controls declared in the compiled XAML, so named elements stay null until
            // this call.
            InitializeComponent();
        }

        #endregion

        private void SfListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
        }
    }

}
