/*
 * Holds one reward-points history entry for display. The constructor fixes the creation date,
 * status text, signed points and expiry date, and the display strings and status flags are worked
 * out from them on every read. Order, OrderId and Parent are the only settable state, and each
 * raises change notifications only when its value actually changes. Selecting an item goes through
 * the owning history view model, so Parent must be set before SelectItemCommand runs.
 */
using System;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class RewardPointsItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Filter for entries with negative points; an entry with zero points does not match.
        /// </summary>
        public static readonly Func<RewardPointsItemViewModel, bool> WhereNegativeClause = (i) => i.IsRewardPointsNegative;

		public RewardPointsItemViewModel(DateTime createdAt, string orderRewardPointsStatus, decimal rewardPoints, DateTime expiredDate)
        {
            CreatedAt = createdAt;
            OrderRewardPointsStatus = orderRewardPointsStatus;
            RewardPoints = rewardPoints;
            ExpiredDate = expiredDate;
        }

        WpOrder _order;
        int? _orderId;
        RewardPointsHistoryViewModel _parent;

        public string ExpiredDateText 
        {
            get
            {
                var expiredDateText = ExpiredDate.ToString(AppResource.MilestoneDateFormat);
                return string.Format(AppResource.ExpiredDateFormat, expiredDateText);
            }
        }
        /// <summary>
        /// Dates at or before ConstantValues.NullDate count as no expiry, and the label is hidden
        /// for them.
        /// </summary>
        public bool IsExpiredDateVisible => ExpiredDate > ConstantValues.NullDate;
        public WpOrder Order
        {
            get => _order;
            set
            {
                if (Equals(_order, value))
                    return;

                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }
        public string OrderRewardPointsStatus { get; }
        public int? OrderId
        {
            get => _orderId;
            set
            {
                // Comparing nullable ints treats null and null as equal, so clearing an already
                // empty id raises nothing.
                if (OrderId == value)
                    return;

                _orderId = value;
                // IsOrderIdLabelVisible is computed from OrderId, so bindings are told to read it
                // again.
                RaisePropertyChanged(() => IsOrderIdLabelVisible);
                RaisePropertyChanged(() => OrderId);
            }
        }
        public string OrderRewardPointsTransactionDate => CreatedAt.ToString(AppResource.MilestoneDateFormat);
        public bool IsOrderIdLabelVisible => OrderId != null;
        public bool IsRewardPointsNegative => RewardPoints < 0;
        /// <summary>
        /// The status checks ignore case and need a non-null status; reading them with a null
        /// status throws.
        /// </summary>
        public bool IsStatusPending => OrderRewardPointsStatus.Equals("pending", StringComparison.OrdinalIgnoreCase);
        public bool IsStatusComplete => OrderRewardPointsStatus.Equals("completed", StringComparison.OrdinalIgnoreCase);
        public bool IsStatusClawback => OrderRewardPointsStatus.Equals(AppResource.Clawback, StringComparison.OrdinalIgnoreCase);
        public bool IsStatusRedeemed => OrderRewardPointsStatus.Equals(AppResource.Redeemed, StringComparison.OrdinalIgnoreCase);
        public bool IsStatusExpired => OrderRewardPointsStatus.Equals(AppResource.Expired, StringComparison.OrdinalIgnoreCase);
        public decimal RewardPoints { get; }
        public string RewardPointsText => RewardPoints.ToString(ConstantValues.GetNumberFormat(AppConfigurationService.Type));
        /// <summary>
        /// For example, 25 gives "+ 25" and -10 gives "-10"; zero counts as non-negative and gives
        /// "+ 0". Unlike RewardPointsText, this uses the default decimal formatting.
        /// </summary>
        public string RewardPointsString => IsRewardPointsNegative ? $"{ RewardPoints }" : $"+ { RewardPoints }";
        public RewardPointsHistoryViewModel Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value))
                    return;

                _parent = value;
                // SelectItemCommand forwards to Parent, so bindings are told to fetch it again
                // when the parent changes.
                RaisePropertyChanged(() => SelectItemCommand);
                RaisePropertyChanged(() => Parent);
            }
        }
        /// <summary>
        /// Each read builds a new Command. Running it passes the given item to the parent's command
        /// and needs Parent to be non-null at that time.
        /// </summary>
        public ICommand SelectItemCommand => new Command<RewardPointsItemViewModel>((item) => {
            Parent.SelectItemCommand.Execute(item);
        });
        public DateTime CreatedAt { get; }
		public DateTime ExpiredDate { get; }
	}
}
