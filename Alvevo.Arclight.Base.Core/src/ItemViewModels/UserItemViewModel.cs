/*
 * Presents one user in a selectable customer list. The constructor copies display text, credit
 * flags and the user itself from a WpUser; selection, visit and visibility state then change
 * through notifying setters. Selection only takes effect when toggle selection was enabled at
 * construction, and selecting hides the light gray check circle. Tapping the item hands it to the
 * parent list's select command. Verifying sends an SMS through a lazily resolved fetch service,
 * running on the sender view model's background runner and reporting through that sender's dialog
 * and exception handler.
 */
using MvvmCross;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.SharedLibrary.ExtensionMethods;
using System;
using System.Linq;
using System.Windows.Input;
using ZXing;
using ZXing.Common;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class UserItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Snapshot of the user's two credit flags taken at construction; being bools they are
        /// copied, so later changes on the WpUser are not reflected here.
        /// </summary>
        public class CustomerCreditStatus
        {
            public bool ToBlock { get; set; }

            public bool CreditWarning { get; set; }
        }

        private bool _isSelected;

        private bool _isVisible;
        
        private bool _isLightGrayCheckCircleVisible = true;

        private bool _isVisited;

        private bool _isUserToVisit;

        private IFetchService _fetchService;

        public bool IsVisible
        {
            get => _isVisible;

            internal set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public bool IsVerifyButtonVisible { get; }

        /// <summary>
        /// Shared by the public constructor so every item starts visible; the setter is internal,
        /// so only code in the same assembly can hide items later.
        /// </summary>
        private UserItemViewModel(bool isVerifyButtonVisible)
        {
            IsVerifyButtonVisible = isVerifyButtonVisible;

            IsVisible = true;
        }

        public UserItemViewModel(
            CustomersViewModel parent,
            WpUser user,
            bool isToggleSelectionEnabled,
            bool isVerifyButtonVisible,
            BaseViewModel sender,
            Supplier supplier
            )
            : this(isVerifyButtonVisible)
        {
            // Only customers get a debtor code; other users show an empty code.
            Code = user.IsCustomer ? user.DebtorCode : string.Empty;
            // Falls back to the full name when the company name is null, empty or whitespace.
            CompanyName = !string.IsNullOrWhiteSpace(user.GetCompanyName()) ? user.GetCompanyName() : user.GetFullName();
            FullName = user.GetFullName();
            UserId = user.Id;
            Remark = user.Remark;
            // Example: tags A and B give "(A, B)"; null or empty tags give an empty string.
            PriceTagsString = user.PriceTags?.Any() == true ? $"({user.PriceTags.SafeJoin(", ")})" : string.Empty;
            // When Roles is null the null-conditional short-circuits the whole chain, so
            // RolesString ends up null rather than empty.
            RolesString = user.Roles?.Select(role => role.Name).SafeJoin(", ");
            Parent = parent;
            IsToggleSelectionEnabled = isToggleSelectionEnabled;
            Sender = sender;
            Supplier = supplier;
            CreditStatus = new CustomerCreditStatus
            {
                ToBlock = user.ToBlock,
                CreditWarning = user.CreditWarning
            };
            User = user;
        }

        public string Code { get; }

        public string CompanyName { get; }

        public string FullName { get; }

        public string Remark { get; }

        public bool HasRemark => !string.IsNullOrEmpty(Remark);

        public int UserId { get; }

        public bool IsSelected
        {
            // Reads false whenever toggle selection is disabled, whatever the stored field holds.
            get => IsToggleSelectionEnabled && _isSelected;

            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // Keeps the gray circle the inverse of selection: selecting hides it, deselecting
                // shows it.
                IsLightGrayCheckCircleVisible = !value;

                RaisePropertyChanged(() => IsSelected);
                RaisePropertyChanged(() => IsLightGrayCheckCircleVisible);
            }
        }

        public bool IsLightGrayCheckCircleVisible
        {
            // The field starts true, so an enabled but unselected item shows the gray circle;
            // items with toggle selection disabled never show it.
            get => IsToggleSelectionEnabled && _isLightGrayCheckCircleVisible;

            set
            {
                if (_isLightGrayCheckCircleVisible == value)
                {
                    return;
                }

                _isLightGrayCheckCircleVisible = value;
                RaisePropertyChanged(() => IsLightGrayCheckCircleVisible);

                RaisePropertyChanged(() => IsLightGrayCheckCircleVisible);
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsToggleSelectionEnabled { get; }

        private BaseViewModel Sender { get; }

        private Supplier Supplier { get; }

        public CustomersViewModel Parent { get; }

        public string PriceTagsString { get; }

        public string RolesString { get; }

        public CustomerCreditStatus CreditStatus { get; }

        public ICommand SelectUserCommand =>
            new Command(
                () =>
                {
                    // Passes this item to the parent's command, so Parent must be set; a new
                    // Command is built on each read of the property.
                    Parent.SelectUserCommand.Execute(this);
                });

        public bool IsVisited
        {
            get => _isVisited;
            set
            {
                if (_isVisited == value)
                {
                    return;
                }

                _isVisited = value;
                RaisePropertyChanged(() => IsVisited);
            }
        }

        public bool IsUserToVisit
        {
            get => _isUserToVisit;
            set
            {
                if (_isUserToVisit == value)
                {
                    return;
                }

                _isUserToVisit = value;
                RaisePropertyChanged(() => IsUserToVisit);
            }
        }

        public WpUser User { get; }

        /// <summary>
        /// These three fall back to empty or false if User is null.
        /// </summary>
        public string Phone => User?.Phone ?? string.Empty;

        public bool IsConsumer => User?.IsConsumer ?? false;

        public bool IsVerified => User?.IsVerified ?? false;

        public ICommand VerifyCommand =>
            new Command(()
                => VerifyUserInBackground());

        private IFetchService FetchService
        {
            get
            {
                if (_fetchService == null)
                {
                    // Resolved from the MvvmCross IoC container on first use and cached in the
                    // field for later reads.
                    _fetchService = Mvx.IoCProvider.Resolve<IFetchService>();
                }

                return _fetchService;
            }
        }

        private void VerifyUserInBackground()
            => Sender.RunInBackground(async () =>
            {
                try
                {
                    // Awaited, so the confirmation alert is shown only after the send
                    // completes.
                    await FetchService.SendVerificationSms(Supplier, User);
                    await Sender.Dialog.AlertAsync(AppResource.VerificationSmsIsSent);
                }
                catch (Exception e)
                {
                    await Sender.HandleExceptionAsync(e, true);
                }
            });
    }
}
