/*
 * Shows general and premium tier benefits in two segments and decides in the background whether to
 * offer a Go Premium button or a pending-approval button. The selected segment index drives which
 * benefit view is marked selected, and any change to it refreshes the bound flags. Initialize
 * hides both buttons and then starts the check. The check reads the parameter, the session user
 * and the last tier change from the user integrity service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Supplier = Alvevo.Arclight.Base.Core.Models.Alvevo.Supplier;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class TierBenefitViewModel : BaseViewModel<TierBenefitPageParameter>
    {
        /// <summary>
        /// These indexes follow the order of the two segment items added in the constructor;
        /// reordering those items would swap the meaning of IsSelectingGeneral and
        /// IsSelectingPremium.
        /// </summary>
        private const int IndexOfGeneral = 0;
        private const int IndexOfPremium = 1;

        private readonly IUserIntegrityService _userIntegrityService;

        public TierBenefitViewModel(IUserIntegrityService userIntegrityService)
        {
            _userIntegrityService = userIntegrityService;
            ItemCollection = new ObservableCollection<SfSegmentItem>()
            {
                new SfSegmentItem(){Text = AppResource.General},
                new SfSegmentItem(){Text = AppResource.Premium}
            };
            // Every change of the selected index re-raises all four visibility and selection flags
            // through UpdateUi, on top of the notifications the setter raises itself.
            this.OnChanged(() => SelectedDocumentViewGroupIndex, () => { UpdateUi(); });
        }

        #region Backing Field
        private bool isGoPremiumButtonVisible;
        private bool isApprovalButtonVisible;
        private int selectedDocumentViewGroupIndex;
        private IList<string> documentViewGroupNames = new List<string>();  
        #endregion

        #region Computed Properties

        public bool IsGoPremiumButtonVisible
        {
            get => isGoPremiumButtonVisible;
            // The setter is private, so only this view model changes the flag, and an equal value
            // raises no notification.
            private set
            {
                if (isGoPremiumButtonVisible == value)
                    return;
                isGoPremiumButtonVisible = value;
                RaisePropertyChanged(nameof(IsGoPremiumButtonVisible));
            }
        }

        public bool IsApprovalButtonVisible
        {
            get => isApprovalButtonVisible;
            private set
            {
                if (isApprovalButtonVisible == value)
                    return;
                isApprovalButtonVisible = value;
                RaisePropertyChanged(nameof(IsApprovalButtonVisible));
            }
        }
        public override string Title => AppResource.TierBenefit;
        public ICommand GoPremiumCommand => new Command(GoToPremiumPage);
        public IList<string> DocumentViewGroupNames
        {
            get => documentViewGroupNames;
            set
            {
                if (Equals(DocumentViewGroupNames, value))
                    return;
                documentViewGroupNames = value;
                RaisePropertyChanged(nameof(DocumentViewGroupNames));
            }
        }

        public int SelectedDocumentViewGroupIndex
        {
            get => selectedDocumentViewGroupIndex;
            set
            {
                if (selectedDocumentViewGroupIndex == value)
                    return;
                selectedDocumentViewGroupIndex = value;
                RaisePropertyChanged(nameof(IsSelectingGeneral));
                RaisePropertyChanged(nameof(IsSelectingPremium));
                RaisePropertyChanged(nameof(SelectedDocumentViewGroupIndex));
            }
        }

        public bool IsSelectingGeneral => SelectedDocumentViewGroupIndex == IndexOfGeneral;

        public bool IsSelectingPremium => SelectedDocumentViewGroupIndex == IndexOfPremium;

        public ObservableCollection<SfSegmentItem> ItemCollection { get; }

        WpUser CurrentUser => Session.CurrentUser;
        #endregion
        #region LifeCycle

        public override Task Initialize()
        {
            // Both buttons start hidden; each path of the background check turns on at most one of
            // them.
            IsApprovalButtonVisible = false; IsGoPremiumButtonVisible = false;

            // The check is not awaited, so UpdateUi below reports the hidden state and the private
            // setters notify again when the check finishes.
            CheckPriceTagInBackground();
            UpdateUi();
            return Task.CompletedTask;
        }

        void UpdateUi()
        {
            RaisePropertyChanged(() => IsApprovalButtonVisible);
            RaisePropertyChanged(() => IsGoPremiumButtonVisible);
            RaisePropertyChanged(() => IsSelectingGeneral);
            RaisePropertyChanged(() => IsSelectingPremium);
        }

        #endregion

        #region Private

        void CheckPriceTagInBackground()
        {
            RunInBackground(async () =>
                {
                    try
                    {

                        // A pending approval flagged in the parameter takes precedence over every
                        // other case and skips the API call.
                        if (InitialParameter?.IsShowingPendingApproval ?? false)
                        {
                            IsApprovalButtonVisible = true;
                            return;
                        }

                        // A premium user never sees the Go Premium button, and no tier-change
                        // lookup is made.
                        if (CurrentUser?.IsPremium ?? false)
                        {
                            IsGoPremiumButtonVisible = false;
                            return;
                        }

                        // The helper also returns null when the service call throws, because it
                        // handles the exception itself.
                        var result = await GetLastTierChangingFromApiAsync();

                        // A null result, including one from a failed call, shows the Go Premium
                        // button.
                        if (result == null)
                        {
                            IsGoPremiumButtonVisible = true;
                            return;
                        }

                        if (result?.IsPendingStatus ?? false)
                        {
                            IsApprovalButtonVisible = true;
                            return;
                        }

                        // An approved change leaves both buttons hidden. Any other status falls
                        // through to Go Premium; for example, a non-premium user whose last change
                        // is neither pending nor approved sees that button.
                        if (result.IsApproved)
                            return;
                        IsGoPremiumButtonVisible = true;
                    }
                    catch (Exception e)
                    {
                        HandleException(e);
                    }
                }
            );
        }

        /// <summary>
        /// Passes CurrentSupplier and the session user to the service; a thrown exception is
        /// reported through HandleExceptionAsync and becomes a null result for the caller.
        /// </summary>
        async Task<WpConsumerChangeTier> GetLastTierChangingFromApiAsync()
        {
            try
            {
                Supplier supplier = CurrentSupplier;
                WpUser user = CurrentUser;
                return await _userIntegrityService.GetLastTierChanging(supplier, user);
            }
            catch (Exception e)
            {
                await HandleExceptionAsync(e);
                return null;
            }
        }

        void GoToPremiumPage()
        {
            // Navigation runs through RunInBackground, so the command handler does not wait for
            // the page to open.
            RunInBackground(async () => await Navigation.GoToPremiumRegistrationPageAsync());
        } 
        #endregion
       
    }
}
