/*
 * Bindable row for a branch location that wraps a WpBranch and exposes branch id, user, code,
 * name, type and two selection flags. Each setter returns early when the value is unchanged, so
 * change notifications fire only on real changes. Setters also raise notifications for computed
 * properties that depend on them.
 */
using System.Drawing;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class LocationItemViewModel : BaseItemViewModel
    {
        private int branchId;
        private WpUser branchUser;
        private string code;
        private string name;
        private LocationType locationType;
        private bool isSelectedInStockOperationPage;
        private bool isSelectedInLocationsFilter;

        /// <summary>
        /// Only Branch is set here; the other properties keep their defaults until assigned.
        /// </summary>
        public LocationItemViewModel(WpBranch branch)
        {
            Branch = branch;
        }

        public WpBranch Branch { get; }

        public int BranchId
        {
            get => branchId;

            // Internal, so only code in this assembly can change the id.
            internal set
            {
                if (branchId == value)
                {
                    return;
                }

                branchId = value;
                RaisePropertyChanged(() => BranchId);
            }
        }

        public WpUser BranchUser
        {
            get => branchUser;

            set
            {
                // Static object.Equals, so two null values count as equal and no notification is
                // raised.
                if (Equals(branchUser, value))
                {
                    return;
                }

                branchUser = value;
                RaisePropertyChanged(() => BranchUser);
            }
        }

        public string Code
        {
            get => code;

            set
            {
                // Ordinal comparison is case-sensitive, so changing "a" to "A" raises a
                // notification.
                if (string.Equals(code, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        public string Name
        {
            get => name;

            set
            {
                if (string.Equals(name, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public LocationType LocationType
        {
            get => locationType;

            set
            {
                if (locationType == value)
                {
                    return;
                }

                locationType = value;
                // LocationTypeIndicatorColor is computed from LocationType, so it is raised here
                // to refresh bound badges.
                RaisePropertyChanged(() => LocationTypeIndicatorColor);
                RaisePropertyChanged(() => LocationType);
            }
        }

        public Color LocationTypeIndicatorColor
        {
            get
            {
                // Branch maps to blue, customer to the success color, supplier to yellow, and any
                // other value to white.
                switch (LocationType)
                {
                    case LocationType.Branch:
                        return ColorStyle.BlueBadgeColor;
                    case LocationType.Customer:
                        return ColorStyle.SuccessColor;
                    case LocationType.Supplier:
                        return ColorStyle.YellowBadgeColor;
                    default:
                        return ColorStyle.WhiteColor;
                }
            }
        }

        public bool IsSelectedInStockOperationPage
        {
            get => isSelectedInStockOperationPage;

            set
            {
                if (isSelectedInStockOperationPage == value)
                {
                    return;
                }

                isSelectedInStockOperationPage = value;
                // Reversed logic
                RaisePropertyChanged(() => IsNotSelected);
                RaisePropertyChanged(() => IsSelectedInStockOperationPage);
            }
        }

        public bool IsSelectedInLocationsFilter
        {
            get => isSelectedInLocationsFilter;

            set
            {
                if (isSelectedInLocationsFilter == value)
                {
                    return;
                }

                isSelectedInLocationsFilter = value;
                RaisePropertyChanged(() => IsSelectedInLocationsFilter);
            }
        }

        /// <summary>
        /// Computed only; its notification comes from the IsSelectedInStockOperationPage setter.
        /// </summary>
        public bool IsNotSelected => !IsSelectedInStockOperationPage;
    }
}
