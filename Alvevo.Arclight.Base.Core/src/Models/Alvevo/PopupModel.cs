/*
 * Bindable state for a confirm/cancel popup: template, title, message, button labels and the
 * user's last choice. Each setter raises PropertyChanged only when the value changes. The two
 * commands first tell an IPopupService whether the user confirmed or cancelled, then dismiss the
 * popup, and last record the choice in IsConfirm. The service comes from the constructor, or from
 * the MvvmCross IoC container when the parameterless constructor is used, so IPopupService must be
 * registered before then.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class PopupModel : INotifyPropertyChanged
    {
        private readonly IPopupService _popupService;
        private PopupTemplate popupTemplate;
        private string _title;
        private string _message;
        /// <summary>
        /// Button labels start from the localized Cancel and Confirm texts, so callers set them
        /// only to override.
        /// </summary>
        private string _cancel = AppResource.Cancel;
        private string _accept = AppResource.Confirm;
        private bool isConfirm;

        public PopupTemplate PopupTemplate
        {
            get => popupTemplate;
            set
            {
                if (popupTemplate == value)
                {
                    return;
                }

                popupTemplate = value;
                OnPropertyChanged(nameof(PopupTemplate));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change and
                // raises the event.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string Cancel
        {
            get => _cancel;
            set
            {
                if (string.Equals(_cancel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancel = value;
                OnPropertyChanged(nameof(Cancel));
            }
        }

        public string Accept
        {
            get => _accept;
            set
            {
                if (string.Equals(_accept, value, StringComparison.Ordinal))
                {
                    return;
                }

                _accept = value;
                OnPropertyChanged(nameof(Accept));
            }
        }

        public bool IsConfirm
        {
            get => isConfirm;
            set
            {
                if (isConfirm == value)
                {
                    return;
                }

                isConfirm = value;
                OnPropertyChanged(nameof(IsConfirm));
            }
        }

        /// <summary>
        /// Each read builds a new Command, so two reads return two different instances.
        /// </summary>
        public ICommand ConfirmPopupCommand => new Command(ConfirmPopupCommandFunction);

        public ICommand DismissPopupCommand => new Command(DismissPopupCommandFunction);

        public PopupModel(IPopupService popupService)
        {
            _popupService = popupService;
        }

        public PopupModel()
        {
            _popupService = Mvx.IoCProvider.Resolve<IPopupService>();
        }

        /// <summary>
        /// The service hears the choice and dismisses before IsConfirm changes, so a
        /// PropertyChanged handler for IsConfirm runs after dismissal. Confirming twice in a row
        /// raises that event only once.
        /// </summary>
        public void ConfirmPopupCommandFunction()
        {
            _popupService.IsConfirm();
            _popupService.DismissPopup();
            IsConfirm = true;
        }

        public void DismissPopupCommandFunction()
        {
            _popupService.IsCancel();
            _popupService.DismissPopup();
            IsConfirm = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
