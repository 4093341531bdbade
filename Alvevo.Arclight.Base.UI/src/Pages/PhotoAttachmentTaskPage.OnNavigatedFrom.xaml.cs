/*
 * Shows the view model's image attachments in a photo list and in a placeholder view, with the
 * bindings made while the page is active.
 */
using System.Reactive.Disposables;

using Alvevo.Arclight.Base.Core.ViewModels;

using ReactiveUI;

using Splat;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoAttachmentTaskPage : BaseContentPage<PhotoAttachmentTaskViewModel>
    {
        public PhotoAttachmentTaskPage()
        {
            InitializeComponent();

            // Bind the view model properties to the relevant view elements.
            this.WhenActivated(disposableRegistration =>
            {
                // Each binding is disposed with the activation registration, so it ends on
                // deactivation and is made again on the next activation.
                this.OneWayBind(ViewModel, vm => vm.ImageAttachments, view => view.lvPhotos.ItemsSource)
                   .DisposeWith(disposableRegistration);
                // Needs a FormFactor registered in the Splat locator. Phones bind the placeholder
                // list, other devices the placeholder grid; the unused control is left unbound.
                if (Locator.Current.GetService<FormFactor>().IsPhone) {
                    this.OneWayBind(ViewModel, vm => vm.ImageAttachments, view => view.lvPlaceholderPhotos.ItemsSource)
                   .DisposeWith(disposableRegistration);
                } else {
                    this.OneWayBind(ViewModel, vm => vm.ImageAttachments, view => view.grPlaceholderPhotos.ItemsSource)
                   .DisposeWith(disposableRegistration);
                }
            });
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }
    }
}
