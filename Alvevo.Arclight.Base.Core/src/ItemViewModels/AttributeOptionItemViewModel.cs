/*
 * Holds one attribute option's name and whether it is chosen, and raises a change notification
 * only when a value actually changes.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class AttributeOptionItemViewModel : BaseItemViewModel
    {
        private string _attributeName;
        private bool _isSelected;

        public string AttributeName
        {
            get
            {
                return _attributeName;
            }
            set
            {
                if (_attributeName == value)
                {
                    return;
                }
                _attributeName = value;
                RaisePropertyChanged(() => AttributeName);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public AttributeOptionItemViewModel(string attributeName, bool isSelected)
        {
            // Both values go through the setters. A new instance starts with null and false, so
            // passing false raises no IsSelected notification, and nothing can have subscribed
            // yet.
            AttributeName = attributeName;
            IsSelected = isSelected;
        }
    }
}
