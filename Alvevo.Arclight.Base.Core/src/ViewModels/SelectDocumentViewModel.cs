/*
 * Holds the bindable display flags for a document selection page: whether there are items, whether
 * the empty-search graphic shows, whether a filtered list is shown and whether a remark is
 * visible. Each setter stores its value and raises a change notification only when the value
 * differs. Nothing in the class sets these flags itself, and Initialize completes at once without
 * loading data.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SelectDocumentViewModel : BaseViewModel
    {
        /// <summary>
        /// The backing fields default to false, so every flag starts off until a caller sets it.
        /// </summary>
        private bool _hasItems;
        private bool _isEmptySearchSvgVisible;
        private bool _isShowingFilteredItems;
        private bool _isRemarkVisible;
        public bool HasItems
        {
            get => _hasItems;
            set
            {
                // Equal values return early, so repeated assignments cause no redundant UI
                // refresh.
                if (_hasItems == value)
                {
                    return;
                }
                _hasItems = value;
                RaisePropertyChanged(() => HasItems);
            }
        }

        public bool IsEmptySearchSvgVisible
        {
            get => _isEmptySearchSvgVisible;
            set
            {
                if (_isEmptySearchSvgVisible == value)
                {
                    return;
                }
                _isEmptySearchSvgVisible = value;
                RaisePropertyChanged(() => IsEmptySearchSvgVisible);
            }
        }

        public bool IsShowingFilteredItems
        {
            get => _isShowingFilteredItems;
            set
            {
                if (_isShowingFilteredItems == value)
                {
                    return;
                }
                _isShowingFilteredItems = value;
                RaisePropertyChanged(() => IsShowingFilteredItems);
            }
        }
        public bool IsRemarkVisible
        {
            get => _isRemarkVisible;
            set
            {
                if (_isRemarkVisible == value)
                {
                    return;
                }
                _isRemarkVisible = value;
                RaisePropertyChanged(() => IsRemarkVisible);
            }
        }

        public override string Title => AppResource.Document;

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public SelectDocumentViewModel()
        {
        }
    }
}
