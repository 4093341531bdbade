/*
 * Code-behind for a catalog page that shows the view model's state on a skeleton grid and switches
 * a search mode. Focus, unfocus and the search tap all go through SearchEntry_Active, which hides
 * the cart and view-toggle buttons while search is on. Tapping the other gesture target hides the
 * menu.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.BadgeView;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MixSkuPage : BaseContentPage<MixedSkuCatalogViewModel>
    {
        private bool IsSearchActive { get; set; }

        public MixSkuPage() : base()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Only Android pushes each CurrentState change into the skeleton grid's state layout.
            OnChanged(ViewModel, () => ViewModel.CurrentState, () =>
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                    StateLayout.SetCurrentState(skeletonGrid, ViewModel.CurrentState);
            }, false);
        }

        void SearchEntry_Focused(object sender, FocusEventArgs e)
        {
            // The select-all is queued rather than set directly, so it runs after this focus
            // handler returns.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                SearchEntry.CursorPosition = 0;
                // Null text selects zero characters.
                SearchEntry.SelectionLength = SearchEntry.Text?.Length ?? 0;
            });
            SearchEntry_Active(true);
        }

        void SearchEntry_Unfocused(object sender, FocusEventArgs e)
        {
            SearchEntry_Active(false);
        }

        void TapGestureRecognizer_SearchTapped(object sender, EventArgs e)
        {
            IsSearchActive = !IsSearchActive;
            SearchEntry_Active(IsSearchActive);
        }

        private void SearchEntry_Active(bool isOn)
        {
            ButtonShoppingCart.IsVisible = !isOn;
            ButtonViewToggle.IsVisible = !isOn;
            // Focus events also set the flag, so the next search tap toggles from the real state.
            IsSearchActive = isOn;
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsMenuVisible = false;
        }
    }
}
