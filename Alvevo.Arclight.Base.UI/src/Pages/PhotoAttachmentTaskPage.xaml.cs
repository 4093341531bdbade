/*
 * Code-behind that relays taps to the bound PhotoAttachmentTaskViewModel: a tap on an attachment
 * runs its view command with the tap's parameter, and another tap clears the popup visibility
 * flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Interfaces;
using ZXing.Net.Mobile.Forms;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PhotoAttachmentTaskPage : BaseContentPage<PhotoAttachmentTaskViewModel>
    {
        public PhotoAttachmentTaskPage()
        {
            InitializeComponent();
        }

        private void ViewAttachment_Tapped(object sender, EventArgs e)
        {
            if (e is null)
                return;

            var eventArg = e as TappedEventArgs;

            // TappedEventArgs.Parameter carries the recognizer's CommandParameter, which
            // identifies the tapped attachment.
            ViewModel.ViewSelectedAttachmentCommand.Execute(eventArg.Parameter);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Only the view model flag changes here; the page relies on its binding to hide the
            // popup.
            ViewModel.IsPopupVisible = false;
        }
    }
}
