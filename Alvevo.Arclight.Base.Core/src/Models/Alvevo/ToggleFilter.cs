/*
 * An on/off filter whose command flips IsChecked and marks the filter tampered only while it is
 * on; Reset clears both, and Copy clones the state.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ToggleFilter : BaseFilter
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                // ToggleFilterCommand builds a new Command on every read, so this notification
                // makes bindings fetch a fresh instance.
                RaisePropertyChanged(() => ToggleFilterCommand);
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public ToggleFilter() { }

        public ICommand ToggleFilterCommand => new Command(ToggleChecked);

        public override void Reset()
        {
            IsTampered = false;
            IsChecked = false;
        }
        
        private void ToggleChecked()
        {
            IsChecked = !IsChecked;
            IsTampered = IsChecked;
        }

        public ToggleFilter Copy()
        {
            // IsChecked is set through its setter here, not through ToggleChecked, so only the
            // change notifications run on the new object.
            return new ToggleFilter
            {
                IsTampered = IsTampered,
                IsAvailable = IsAvailable,
                Name = Name,
                Type = Type,
                SequenceNumber = SequenceNumber,
                IsChecked = IsChecked
            };
        }
    }
}
