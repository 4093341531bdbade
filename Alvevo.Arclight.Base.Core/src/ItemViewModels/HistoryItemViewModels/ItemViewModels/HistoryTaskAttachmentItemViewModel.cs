/*
 * Wraps one task image as a bindable row holding only its image URL, copied once from the source
 * image at construction.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels.ItemViewModels
{
    public class HistoryTaskAttachmentItemViewModel : BaseItemViewModel
    {
        private string _imageUrl;


        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value))
                {
                    return;
                }
                _imageUrl = value;
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        #region Constructors

        /// <summary>
        /// wpTaskDataImage must not be null; the URL goes through the setter, so a change
        /// notification fires during construction.
        /// </summary>
        public HistoryTaskAttachmentItemViewModel(WpTaskDataImage wpTaskDataImage)
        {
            ImageUrl = wpTaskDataImage.ImageUrl;
        }

        #endregion Constructors
    }
}
