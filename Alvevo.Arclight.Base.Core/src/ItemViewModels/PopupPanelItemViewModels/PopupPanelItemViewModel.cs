/*
 * Holds the bindable texts, image and button visibility for a popup panel. Each setter stores the
 * value and raises PropertyChanged only when it differs from the current one, comparing strings
 * ordinally, so reassigning the same value causes no refresh. The properties are independent:
 * setting ImageUrl does not change ContainImage, so a caller that shows an image sets both.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.PopupPanelItemViewModels
{
    public class PopupPanelItemViewModel : BaseItemViewModel
    {
        private string panelTitle;
        public string PanelTitle
        {
            get => panelTitle;
            set
            {
                // Ordinal comparison treats null and empty as different, so changing one to the
                // other still raises the event.
                if (string.Equals(panelTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                panelTitle = value;
                RaisePropertyChanged(nameof(PanelTitle));
            }
        }

        private string panelDescription;
        public string PanelDescription
        {
            get => panelDescription;
            set
            {
                if (string.Equals(panelDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                panelDescription = value;
                RaisePropertyChanged(nameof(PanelDescription));
            }
        }

        private string btnCancelText;
        public string BtnCancelText
        {
            get => btnCancelText;
            set
            {
                if (string.Equals(btnCancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                btnCancelText = value;
                RaisePropertyChanged(nameof(BtnCancelText));
            }
        }

        private string btnActionText;
        public string BtnActionText
        {
            get => btnActionText;
            set
            {
                if (string.Equals(btnActionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                btnActionText = value;
                RaisePropertyChanged(nameof(BtnActionText));
            }
        }

        /// <summary>
        /// Stored as given; no check is made that the text is a valid URL.
        /// </summary>
        private string imageUrl;
        public string ImageUrl
        {
            get => imageUrl;
            set
            {
                if (string.Equals(imageUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                imageUrl = value;
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        private bool containImage;
        public bool ContainImage
        {
            get => containImage;
            set
            {
                if (containImage == value)
                {
                    return;
                }

                containImage = value;
                RaisePropertyChanged(nameof(ContainImage));
            }
        }

        /// <summary>
        /// Starts false explicitly, so the button stays hidden until a caller sets it. The other
        /// fields start at their defaults: null strings and a false ContainImage.
        /// </summary>
        private bool isBtnVisible = false;
        public bool IsBtnVisible
        {
            get => isBtnVisible;
            set
            {
                if (isBtnVisible == value)
                {
                    return;
                }

                isBtnVisible = value;
                RaisePropertyChanged(nameof(IsBtnVisible));
            }
        }
    }
}
