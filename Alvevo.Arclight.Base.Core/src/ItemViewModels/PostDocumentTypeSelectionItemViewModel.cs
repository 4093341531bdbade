/*
 * Holds a document type string and a selection flag for one entry in a selectable list, and raises
 * a change notification only when either value actually changes.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class PostDocumentTypeSelectionItemViewModel : BaseItemViewModel
    {
        private string _documentType;
        private bool _isSelected;

        public string DocumentType
        {
            get => _documentType;
            set
            {
                // With no comparison given, this is an ordinal match, and two nulls count as
                // equal.
                if (string.Equals(_documentType, value))
                {
                    return;
                }

                _documentType = value;
                RaisePropertyChanged(nameof(DocumentType));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
