/*
 * Connects the delivery flow page to its view model. On appearing, and only when a model is set,
 * it registers the view model's resume call with the shell and starts the view model. On
 * disappearing, it updates time and location, and clears AWB input and cancels promises if the
 * page was started.
 */
using System;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Syncfusion.EventHandles;
using Syncfusion.XForms.ComboBox;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XCT = Xamarin.CommunityToolkit;


namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
        public EpodDeliveryFlowPage()
        {
            InitializeComponent();
          
            Title = ViewModel.Title;
            BindingContext = ViewModel;
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.HideBackButton = false;

            // With no model, the method returns early and IsInitiatedPage stays false, so
            // OnDisappearing skips its reset block.
            if (ViewModel.Model is null)
            {
                return;
            }
            AddResumeCallToShell();
            ViewModel.InitiateViewModel();
            ViewModel.IsInitiatedPage = true;
        }

        /// <summary>
        /// Nothing is registered when the current shell is not an AppShell or has no view model.
        /// </summary>
        private void AddResumeCallToShell()
        {
            (Shell.Current as AppShell)?.ViewModel?.AddResumeCall(ViewModel.ResumeCall);
        }

        private void OnPageLoaded(object sender, EventArgs e)
        {
        }

        
        protected override void OnDisappearing()
        {
            // The returned task is discarded, so the page does not wait for this update.
            _ = ViewModel.UpdateTimeAndLocation(false);
            if (ViewModel.IsInitiatedPage == true)
            {
                ViewModel.AwbInputString = "";
                ViewModel.AwbNumbers.Clear();
                ViewModel.UpdateEpodAwbs();
                ViewModel.AddedEpodAwbs.Clear();
                ViewModel.IsInitiatedPage = false;
                ViewModel.CancelAllPromises();
            }
            ViewModel.IsLoadingCompleted = false;
            base.OnDisappearing();
        }
    }
}
