/*
 * Keeps the page's Lottie viewer, image carousel and category label in step with the view model's
 * selected item. The constructor builds the XAML controls and then subscribes four streams to
 * SelectedItem changes. Each subscription re-reads ViewModel.SelectedItem instead of using its
 * projected tuple, and each is registered with DisposeOnDisappear.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MixSkuPage : BaseContentPage<MixedSkuCatalogViewModel>
    {
        public MixSkuPage()
        {
            InitializeComponent();
            // The subscriptions write to controls that InitializeComponent creates, so they must
            // start after it.
            StartObservingProperties();
        }

        private void StartObservingProperties()
        {
            DisposeOnDisappear(ViewModel.ObserveProperty(x => x.SelectedItem)
                .Select(x => (x?.SelectItemCommand, x != null))
                .Subscribe((x) =>
                {
                    var item = ViewModel?.SelectedItem;
                    lottieView.SelectTappedCommand = item?.SelectItemCommand;
                    // A null selection clears the tap command and disables the viewer.
                    lottieView.IsEnabled = item != null;
                }));

            DisposeOnDisappear(ViewModel.ObserveProperty(x => x.SelectedItem)
                .Select(e => (e?.IsImageVisible, e != null))
                .Subscribe((result) => {
                    var item = ViewModel?.SelectedItem;
                    var isImageVisible = item?.IsImageVisible;

                    carouselView.IsVisible = isImageVisible ?? false;
                    // With no item, isImageVisible is null, so both the carousel and the viewer
                    // container end up hidden.
                    viewerContainer.IsVisible = !isImageVisible ?? false;
                    carouselView.ItemsSource = item?.ImageUrl;

                }));

            DisposeOnDisappear(ViewModel
                .ObserveProperty(x => x.SelectedItem)
                .Select(e => (e?.ImageUrl, e != null))
                .Subscribe((x) => lottieView.ResourceUrl = ViewModel.SelectedItem?.ImageUrl));

            DisposeOnDisappear(ViewModel
                .ObserveProperty(x => x.SelectedItem)
                .Select(e => (e?.CategoryDisplayName, e != null))
                .Subscribe((x) => lbCategory.Text = ViewModel.SelectedItem?.CategoryDisplayName));
        }
    }
}
