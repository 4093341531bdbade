/*
 * Presents one inventory order as a list row whose properties notify bound views of changes.
 * Instances come only from FromWpOrder. It copies the date, status and id from the order and
 * formats document numbers through an extension method. It also resolves the source and
 * destination branch ids against a supplied branch list to show their location codes. Each setter
 * compares the new value with the stored one and raises change notification only when they differ,
 * so repeated assignments cause no view refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class InventoryOrderItemViewModel : BaseItemViewModel
    {
        DateTime _date;
        public DateTime Date
        {
            get => _date;
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different Kind counts as no change and raises nothing.
                if (DateTime.Equals(_date, value))
                    return;

                _date = value;
                RaisePropertyChanged(nameof(Date));
            }
        }

        string _displayDocumentNumbers;
        public string DisplayDocumentNumbers
        {
            get => _displayDocumentNumbers;
            set
            {
                // Ordinal comparison is case-sensitive, so a change in letter case alone still
                // counts as a new value and notifies.
                if (string.Equals(_displayDocumentNumbers, value, StringComparison.Ordinal))
                    return;

                _displayDocumentNumbers = value;
                RaisePropertyChanged(nameof(DisplayDocumentNumbers));
            }
        }

        string _displayFromLocation;
        public string DisplayFromLocation
        {
            get => _displayFromLocation;
            set
            {
                if (string.Equals(_displayFromLocation, value, StringComparison.Ordinal))
                    return;

                _displayFromLocation = value;
                RaisePropertyChanged(nameof(DisplayFromLocation));
            }
        }

        string _displayToLocation;
        public string DisplayToLocation
        {
            get => _displayToLocation;
            set
            {
                if (string.Equals(_displayToLocation, value, StringComparison.Ordinal))
                    return;

                _displayToLocation = value;
                RaisePropertyChanged(nameof(DisplayToLocation));
            }
        }

        WpOrder _order;
        public WpOrder Order
        {
            get => _order;
            set
            {
                // object.Equals is used, so whether another WpOrder instance counts as unchanged
                // follows WpOrder's own equality.
                if (Equals(_order, value))
                    return;

                _order = value;
                RaisePropertyChanged(nameof(Order));
            }
        }

        int _orderId;
        public int OrderId
        {
            get => _orderId;
            set
            {
                if (_orderId == value)
                    return;

                _orderId = value;
                RaisePropertyChanged(nameof(OrderId));
            }
        }

        bool _shouldShowFromLocation;
        public bool ShouldShowFromLocation
        {
            get => _shouldShowFromLocation;
            set
            {
                if (_shouldShowFromLocation == value)
                    return;

                _shouldShowFromLocation = value;
                RaisePropertyChanged(nameof(ShouldShowFromLocation));
            }
        }

        bool _shouldShowToLocation;
        public bool ShouldShowToLocation
        {
            get => _shouldShowToLocation;
            set
            {
                if (_shouldShowToLocation == value)
                    return;

                _shouldShowToLocation = value;
                RaisePropertyChanged(nameof(ShouldShowToLocation));
            }
        }

        string _status;
        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                    return;

                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Private, so outside code must build rows through FromWpOrder, which keeps the display
        /// fields consistent with the order they came from.
        /// </summary>
        InventoryOrderItemViewModel()
        {
        }

        /// <summary>
        /// Each branch id is matched by Id against branches, and a miss leaves the location code
        /// empty. The text is then just the From or To resource followed by a space. For example,
        /// ToBranchId 7 with no branch of Id 7 yields the To text and a trailing space. Both order
        /// and branches must be non-null. The two flags only feed the ShouldShow properties and do
        /// not change the text.
        /// </summary>
        public static InventoryOrderItemViewModel FromWpOrder(WpOrder order, IList<WpBranch> branches, bool shouldShowFromLocation = false, bool shouldShowToLocation = false)
        {
            var fromBranch = branches.FirstOrDefault(branch => branch.Id == order.FromBranchId);
            var toBranch = branches.FirstOrDefault(branch => branch.Id == order.ToBranchId);

            // The setters run inside the initializer and raise PropertyChanged, but nothing can be
            // subscribed to the new instance yet, so those notifications reach no one.
            return new InventoryOrderItemViewModel
            {
                Date = order.CreatedAt,
                DisplayDocumentNumbers = order.GetDisplayDocumentNumbers(),
                DisplayFromLocation = $"{AppResource.From} {fromBranch?.LocationCode}",
                DisplayToLocation = $"{AppResource.To} {toBranch?.LocationCode}",
                Order = order,
                OrderId = order.Id,
                Status = order.Status,
                ShouldShowFromLocation = shouldShowFromLocation,
                ShouldShowToLocation = shouldShowToLocation
            };
        }
    }
}
