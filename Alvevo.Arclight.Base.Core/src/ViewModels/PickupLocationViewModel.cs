/*
 * Lets the customer pick a pickup branch for checkout and hands the choice back to whichever page
 * navigated here. Initialize fills Branches once; tapping a map marker stores it in SelectedBranch
 * and opens a popup; confirming through SelectBranchCommand closes this page with that branch as
 * the navigation result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Pickup Location page allows the customer to select a branch for their checkout process
    /// </summary>
    public class PickupLocationViewModel : BaseViewModel<WpBranch, WpBranch>
    {
        private readonly IBranchRepository _branchRepository;
        
        private IList<WpBranch> _branches;
        private WpBranch _selectedBranch;

        public override string Title => "PICKUP LOCATION";

        /// <summary>
        /// List of branches
        /// </summary>
        public IList<WpBranch> Branches
        {
            get => _branches;
            set
            {
                // Skipping equal values avoids raising change notifications that would make the
                // bound view redraw for nothing.
                if (Equals(Branches, value)) return;

                _branches = value;
                RaisePropertyChanged(() => Branches);
            }
        }

        /// <summary>
        /// Selected branch
        /// </summary>
        public WpBranch SelectedBranch
        {
            get => _selectedBranch;
            set
            {
                if (Equals(_selectedBranch, value)) return;

                _selectedBranch = value;
                RaisePropertyChanged(() => SelectedBranch);
            }
        }

        /// <summary>
        /// Open marked branch on popup
        /// </summary>
        public ICommand SelectMarkerCommand => new Command<WpBranch>(
            item =>
            {
                SelectMarker(item);
            });

        /// <summary>
        /// Save Selected branch for checkout
        /// </summary>
        public ICommand SelectBranchCommand => new Command<WpBranch>(
            async item =>
            {
                await SelectBranchAsync(item);
            });

        public PickupLocationViewModel(IBranchRepository branchRepository)
        {
            _branchRepository = branchRepository;
        }

        public override Task Initialize()
        {
            // Only branches flagged ShowAtCheckout are offered. If none are flagged, the list is
            // empty, not null.
            Branches = _branchRepository
                .GetBranches(Session.Supplier, false)
                .Where(x => x.ShowAtCheckout)
                .ToList();

            return Task.CompletedTask;
        }

        private void SelectMarker(WpBranch branch)
        {
            SelectedBranch = branch;
            // SelectedBranch is set first, so the popup already has the tapped branch to show when
            // it opens.
            IsPopupVisible = true;
        }

        private async Task SelectBranchAsync(WpBranch branch)
        {
            // A null branch leaves the page open and returns nothing to the caller.
            if (branch == null)
                return;

            // Close completes the caller's awaited navigation, with this branch as its result.
            await Navigation.Close(this, branch);
        }
    }
}
