/*
 * Holds bindable state for a selection page that takes a LocationsParameter: busy and load-more
 * flags and the current search text. Each of these raises a change notification only when its
 * value actually changes. Initialize returns a completed task, and the clear-search button is
 * reported as always visible.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SelectionViewModel : BaseViewModel<LocationsParameter>
    {
        private bool _isBusy;
        private bool _isLoadMoreVisible;
        private string _searchText;
        public override string Title => AppResource.Document;

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsLoadMoreVisible
        {
            get => _isLoadMoreVisible;
            set
            {
                if (_isLoadMoreVisible == value)
                {
                    return;
                }
                _isLoadMoreVisible = value;
                RaisePropertyChanged(() => IsLoadMoreVisible);
            }
        }

        /// <summary>
        /// This is a constant true, so a view bound to it always shows the clear button.
        /// </summary>
        public bool IsClearSearchButtonVisible => true;

        /// <summary>
        /// Each read of these properties constructs a new Command bound to the private handler.
        /// </summary>
        public Command ClearSearchCommand => new Command(ClearSearch);
        public Command SearchCommand => new Command(Search);

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Ordinal comparison means a change of letter case alone still counts as new text
                // and notifies.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;

                RaisePropertyChanged(() => SearchText);
            }
        }

        public bool IsSearching { get; }

        private void Search()
        {

        }

        private void ClearSearch()
        {

        }

        public SelectionViewModel()
        {
        }
    }
}
