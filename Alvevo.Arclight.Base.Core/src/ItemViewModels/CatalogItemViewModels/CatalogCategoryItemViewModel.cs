/*
 * View model for one catalog category tile. It copies the id, display name, small thumbnail URL
 * and menu order once from a WpCategory in the constructor. Each setter returns early when the
 * value is unchanged, so change notifications fire only on real changes.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    public class CatalogCategoryItemViewModel : BaseItemViewModel, IBoCatalogItemViewModel
    {
        private int _id;
        private string _displayName;
        private string _imageUrl;

        private int _menuOrder;

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;

                RaisePropertyChanged(() => Id);
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // String == compares by value, so assigning an equal but distinct string raises
                // nothing.
                if (_displayName == value)
                {
                    return;
                }

                _displayName = value;

                RaisePropertyChanged(() => DisplayName);
            }
        }

        public string ImageUrl
        {

            get { return _imageUrl; }
            set
            {
                if (_imageUrl == value)
                {
                    return;
                }

                _imageUrl = value;

                RaisePropertyChanged(() => ImageUrl);
            }
        }

        public int MenuOrder
        {
            get => _menuOrder;
            set
            {
                if (_menuOrder == value)
                {
                    return;
                }

                _menuOrder = value;

                RaisePropertyChanged(() => MenuOrder);
            }
        }

        /// <summary>
        /// The category is dereferenced without a check, so it must not be null.
        /// </summary>
        public CatalogCategoryItemViewModel(WpCategory category)
        {
            Id = category.Id;
            DisplayName = category.CategoryDisplayName;
            // The image is taken from the category's small thumbnail URL.
            ImageUrl = category.GetSmallThumbnailImageUrl();

            MenuOrder = category.MenuOrder;
        }
    }
}
