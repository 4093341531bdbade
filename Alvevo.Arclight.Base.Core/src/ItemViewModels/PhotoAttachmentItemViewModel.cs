/*
 * Holds one photo attachment for binding: a local file path awaiting upload, a server URL, or
 * both, plus the task image and ids it came from. Each property setter skips unchanged values and
 * raises change notifications for itself and for the computed flags and ImageToDisplay that read
 * it, so bound views refresh. GetImageToDisplay prefers the local path over the URL. Static
 * helpers copy only the path or the URL to and from the damaged stock count photo and WpImage
 * models.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class PhotoAttachmentItemViewModel : BaseItemViewModel
	{
		private string _imageServerId;
		private WpTaskDataImage _imageItem;
		private int? _imageId;
		private string _imageToUploadPath;
		private string _imageUrl;

		public PhotoAttachmentItemViewModel()
		{
		}

		/// <summary>
		/// Takes the id, path and URL from imageItem first. A non-empty imageToUploadPath or
		/// imageUrl then overrides the item's value, while a null or empty argument leaves the
		/// item's value in place.
		/// </summary>
		public PhotoAttachmentItemViewModel(WpTaskDataImage imageItem = null, string imageToUploadPath = null, string imageUrl = null)
		{
			if(imageItem != null)
			{
				ImageItem = imageItem;
				ImageId = imageItem.Id;
				ImageToUploadPath = imageItem.ImageFilePath;
				ImageUrl = imageItem.ImageUrl;
			}

			if(!string.IsNullOrEmpty(imageToUploadPath))
			{
				ImageToUploadPath = imageToUploadPath;
			}

			if(!string.IsNullOrEmpty(imageUrl))
			{
				ImageUrl = imageUrl;
			}
		}

		public PhotoAttachmentItemViewModel(string imageServerId, string imageUrl)
		{
			ImageServerId = imageServerId;
			ImageUrl = imageUrl;
		}

		public PhotoAttachmentItemViewModel(string localImagePath)
		{
			ImageToUploadPath = localImagePath;
		}

		public string ImageServerId
		{
			get => _imageServerId;
			set
			{
				if(string.Equals(_imageServerId, value, StringComparison.Ordinal))
				{
					return;
				}

				_imageServerId = value;
				RaisePropertyChanged(() => ImageServerId);
			}
		}

		public WpTaskDataImage ImageItem
		{
			get => _imageItem;
			set
			{
				if(Equals(_imageItem, value))
				{
					return;
				}

				_imageItem = value;
				RaisePropertyChanged(() => ImageItem);
			}
		}

		public int? ImageId
		{
			get => _imageId;
			set
			{
				if(Equals(ImageId, value))
				{
					return;
				}

				_imageId = value;
				RaisePropertyChanged(() => ImageId);
			}
		}

		public string ImageToUploadPath
		{
			get => _imageToUploadPath;
			set
			{
				if(string.Equals(_imageToUploadPath, value, StringComparison.Ordinal))
				{
					return;
				}

				_imageToUploadPath = value;
				// HasImagePath, HasImageToDisplay and ImageToDisplay are computed from this field,
				// so they are raised too; HasImageUrl does not read it, so it is not raised.
				RaisePropertyChanged(() => HasImagePath);
				RaisePropertyChanged(() => HasImageToDisplay);
				RaisePropertyChanged(() => ImageToDisplay);
				RaisePropertyChanged(() => ImageToUploadPath);
			}
		}

		public string ImageUrl
		{
			get => _imageUrl;
			set
			{
				if(string.Equals(_imageUrl, value, StringComparison.Ordinal))
				{
					return;
				}

				_imageUrl = value;
				RaisePropertyChanged(() => HasImageUrl);
				RaisePropertyChanged(() => HasImagePath);
				RaisePropertyChanged(() => HasImageToDisplay);
				RaisePropertyChanged(() => ImageToDisplay);
				RaisePropertyChanged(() => ImageUrl);
			}
		}

		/// <summary>
		/// True when there is no URL, or when a local path is set: URL null with path null gives
		/// true, and URL set with path empty gives false.
		/// </summary>
		public bool HasImagePath => !HasImageUrl || !string.IsNullOrEmpty(ImageToUploadPath);
		public bool HasImageUrl => !string.IsNullOrEmpty(ImageUrl);

		public bool HasImageToDisplay => HasImagePath || HasImageUrl;

		public string ImageToDisplay => GetImageToDisplay();

		/// <summary>
		/// When a local path and a URL are both set, the path wins. When only a URL is set,
		/// HasImagePath is false and the URL is returned.
		/// </summary>
		public string GetImageToDisplay()
		{
			if(HasImagePath)
			{
				return ImageToUploadPath;
			}

			if(HasImageUrl)
			{
				return ImageUrl;
			}

			return string.Empty;
		}

		public static DamagedStockCountItemPhoto ToDamagedStockCountItemPhoto(PhotoAttachmentItemViewModel photo)
		{
			return new DamagedStockCountItemPhoto
			{
				ImageToUploadPath = photo.ImageToUploadPath
			};
		}

		public static PhotoAttachmentItemViewModel ToPhotoAttachmentItemViewModel(DamagedStockCountItemPhoto photo)
		{
			return new PhotoAttachmentItemViewModel
			{
				ImageToUploadPath = photo.ImageToUploadPath
			};
		}

		public static PhotoAttachmentItemViewModel ToPhotoAttachmentItemViewModel(WpImage photo)
		{
			return new PhotoAttachmentItemViewModel
			{
				ImageUrl = photo.Url
			};
		}
	}
}
