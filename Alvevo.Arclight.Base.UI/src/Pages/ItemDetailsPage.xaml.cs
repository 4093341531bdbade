/*
 * Shows an item's details and opens its images full screen when the rotator is tapped. On iOS the
 * tapped image goes to the view model for navigation. Other platforms reuse one PhotoBrowser
 * loaded with the view model's photos and started at the tapped index, and its action button
 * shares a photo. A separate tap hides the menu.
 */
using System;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Stormlion.PhotoBrowser;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        /// <summary>
        /// One browser lives as long as the page, so each tap overwrites its photos, callback and
        /// start index before showing it.
        /// </summary>
        readonly PhotoBrowser _photoBrowser = new PhotoBrowser { EnableGrid = false };

        public ItemDetailsPage()
        {
            InitializeComponent();
        }

        void Rotator_ItemTapped(object sender, EventArgs e)
        {
            try
            {
                var tappedIndex = rotator.SelectedIndex;
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    ViewModel.NavigateToImageViewIOSAsync(ViewModel.Images[tappedIndex]);
                else
                {
                    var photos = ViewModel.Photos;
                    _photoBrowser.Photos = photos;
                    // The browser's reported index goes straight to ShareImage after the toast
                    // appears.
                    _photoBrowser.ActionButtonPressed = index =>
                    {
                        ViewModel.ShowToast($"{AppResource.SharingImage}...");
                        ViewModel.ShareImage(index);
                    };
                    _photoBrowser.StartIndex = tappedIndex;
                    _photoBrowser.Show();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handler, such as an index outside Images, goes to the view
                // model's handler with false instead of escaping the event.
                ViewModel.HandleException(ex, false);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsMenuVisible = false;
        }
    }
}
