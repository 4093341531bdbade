/*
 * Code-behind for the catalog page, which reacts to its view model and manages the search bar.
 * When the view model makes search visible, the search entry takes focus. Focusing the entry, or
 * tapping the search icon, turns search mode on, which hides the cart and view-toggle buttons. On
 * Android, the view model's current state also drives the skeleton grid's layout state.
 */
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        /// <summary>
        /// Kept in step by SearchEntry_Active, so the search-icon tap knows which way to toggle.
        /// </summary>
        bool IsSearchActive { get; set; }

        public CatalogPage()
        {
            InitializeComponent();

            // Starts out of search mode, so both buttons begin visible.
            SearchEntry_Active(false);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            this.OnChanged(ViewModel, () => ViewModel.IsSearchVisible,
                () =>
                {
                    if (ViewModel.IsSearchVisible)
                    {
                        SearchEntry.Focus();
                    }
                }, true);

            this.OnChanged(ViewModel, () => ViewModel.CurrentState, () =>
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // Only Android pushes the state to skeletonGrid; other platforms leave it
                    // unchanged.
                    StateLayout.SetCurrentState(skeletonGrid, ViewModel.CurrentState);
                }
            }, false);
        }

        void SearchEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The selection is queued on the main thread rather than set directly in the focus
            // handler.
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                SearchEntry.CursorPosition = 0;
                // Selects all the text; a null Text gives a selection length of 0.
                SearchEntry.SelectionLength = SearchEntry.Text?.Length ?? 0;
            });
            SearchEntry_Active(true);
        }

        void SearchEntry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            SearchEntry_Active(false);
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            ViewModel.IsMenuVisible = false;
        }

        void TapGestureRecognizer_SearchTapped(object sender, System.EventArgs e)
        {
            IsSearchActive = !IsSearchActive;
            SearchEntry_Active(IsSearchActive);
        }

        void SearchEntry_Active(bool isOn)
        {
            // Search mode hides these buttons, and leaving it shows them again.
            ButtonShoppingCart.IsVisible = !isOn;
            ButtonViewToggle.IsVisible = !isOn;
            IsSearchActive = isOn;
        }
    }
}
