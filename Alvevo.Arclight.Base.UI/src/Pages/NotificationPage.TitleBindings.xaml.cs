/*
 * Binds the page title, a label used as the navigation title view, and popup visibility to
 * binding-context properties.
 */
using System.Reactive;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NotificationPage : BaseContentPage<NotificationViewModel>
    {
        /// <summary>
        /// Popup visibility binds two-way so page-side changes flow back to the source; the title
        /// bindings are one-way by default.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, nameof(NotificationViewModel.Title));
            this.SetBinding(IsPopupVisibleProperty, nameof(BaseViewModel.IsPopupVisible), BindingMode.TwoWay);

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, nameof(NotificationViewModel.Title));
            NavigationPage.SetTitleView(this, titleLabel);
        }
    }
}
