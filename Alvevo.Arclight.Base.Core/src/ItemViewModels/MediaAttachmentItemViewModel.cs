/*
 * Bindable attachment row that can point to a local file path, a server URL or both, optionally
 * with raw file bytes and a task image record. Constructors fill whichever sources are given.
 * Display logic prefers the local path over the URL. Each setter for path or URL raises
 * notifications for every computed property that reads it, so bound views refresh the preview,
 * file name and PDF flag together. Static helpers convert to and from damaged-stock photos and
 * WpImage, copying only the path or only the URL.
 */
#region

using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;

#endregion

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class MediaAttachmentItemViewModel : BaseItemViewModel
    {
        private int journeyPlanAttachmentTaskQuestionSequence;
        private string imageServerId;
        private WpTaskDataImage imageItem;
        private int? imageId;
        private string imageToUploadPath;
        private string imageUrl;
        private int existingMediaId;

        public MediaAttachmentItemViewModel()
        {
        }

        public MediaAttachmentItemViewModel(WpTaskDataImage imageItem = null, string imageToUploadPath = null, string imageUrl = null)
        {
            // Values from imageItem are applied first, so a non-empty imageToUploadPath or
            // imageUrl argument then overrides them. Empty or null arguments leave the imageItem
            // values in place.
            if (imageItem != null)
            {
                ImageItem = imageItem;
                ImageId = imageItem.Id;
                ImageToUploadPath = imageItem.ImageFilePath;
                ImageUrl = imageItem.ImageUrl;
            }

            if (!string.IsNullOrEmpty(imageToUploadPath))
            {
                ImageToUploadPath = imageToUploadPath;
            }

            if (!string.IsNullOrEmpty(imageUrl))
            {
                ImageUrl = imageUrl;
            }
        }

        public MediaAttachmentItemViewModel(int journeyPlanAttachmentTaskQuestionSequence, WpTaskDataImage imageItem = null, string imageToUploadPath = null, string imageUrl = null)
        {
            if (imageItem != null)
            {
                ImageItem = imageItem;
                ImageId = imageItem.Id;
                ImageToUploadPath = imageItem.ImageFilePath;
                ImageUrl = imageItem.ImageUrl;
            }

            if (!string.IsNullOrEmpty(imageToUploadPath))
            {
                ImageToUploadPath = imageToUploadPath;
            }

            if (!string.IsNullOrEmpty(imageUrl))
            {
                ImageUrl = imageUrl;
            }

            // Apart from this assignment, this constructor matches the one above.
            JourneyPlanAttachmentTaskQuestionSequence = journeyPlanAttachmentTaskQuestionSequence;
        }

        public MediaAttachmentItemViewModel(string imageServerId, string imageUrl)
        {
            ImageServerId = imageServerId;
            ImageUrl = imageUrl;
        }

        public MediaAttachmentItemViewModel(string localImagePath)
        {
            ImageToUploadPath = localImagePath;
        }

        /// <summary>
        /// FileBytes is set only by this constructor; in the others it stays null.
        /// </summary>
        public MediaAttachmentItemViewModel(string localImagePath, byte[] fileBytes)
            : this(localImagePath)
        {
            FileBytes = fileBytes;
        }

        public int JourneyPlanAttachmentTaskQuestionSequence
        {
            get => journeyPlanAttachmentTaskQuestionSequence;

            set
            {
                if (journeyPlanAttachmentTaskQuestionSequence == value)
                {
                    return;
                }

                journeyPlanAttachmentTaskQuestionSequence = value;
                RaisePropertyChanged(() => JourneyPlanAttachmentTaskQuestionSequence);
            }
        }

        public string ImageServerId
        {
            get => imageServerId;

            set
            {
                if (string.Equals(imageServerId, value, StringComparison.Ordinal))
                {
                    return;
                }

                imageServerId = value;
                RaisePropertyChanged(() => ImageServerId);
            }
        }

        public WpTaskDataImage ImageItem
        {
            get => imageItem;

            set
            {
                if (Equals(imageItem, value))
                {
                    return;
                }

                imageItem = value;
                RaisePropertyChanged(() => ImageItem);
            }
        }

        public int? ImageId
        {
            get => imageId;

            set
            {
                // Compares against the property getter, which returns imageId, so the check
                // matches the other setters.
                if (Nullable.Equals(ImageId, value))
                {
                    return;
                }

                imageId = value;
                RaisePropertyChanged(() => ImageId);
            }
        }

        public string ImageToUploadPath
        {
            get => imageToUploadPath;

            set
            {
                if (string.Equals(imageToUploadPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                imageToUploadPath = value;
                RaisePropertyChanged(() => HasImagePath);
                RaisePropertyChanged(() => HasImageToDisplay);
                RaisePropertyChanged(() => ImageToDisplay);
                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => IsPdf);
                RaisePropertyChanged(() => ImageToUploadPath);
            }
        }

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
                RaisePropertyChanged(() => HasImageUrl);
                // HasImagePath reads HasImageUrl, so a URL change must refresh it as well.
                RaisePropertyChanged(() => HasImagePath);
                RaisePropertyChanged(() => HasImageToDisplay);
                RaisePropertyChanged(() => ImageToDisplay);
                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => IsPdf);
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        /// <summary>
        /// True when there is no URL at all, or when a local path exists. Example: a URL with no
        /// path gives false; a path with or without a URL gives true; neither gives true.
        /// </summary>
        public bool HasImagePath => !HasImageUrl || !string.IsNullOrEmpty(ImageToUploadPath);

        public bool HasImageUrl => !string.IsNullOrEmpty(ImageUrl);

        public bool HasImageToDisplay => HasImagePath || HasImageUrl;

        public string ImageToDisplay => GetImageToDisplay();

        /// <summary>
        /// Case-insensitive suffix check on FileName, so "scan.PDF" is true.
        /// </summary>
        public bool IsPdf => FileName?.EndsWith("pdf", StringComparison.OrdinalIgnoreCase) ?? false;

        public string FileName
        {
            get
            {
                // The name is the text after the last '/'. With no '/', LastIndexOf returns -1, so
                // the whole string is returned; for example "a/b/c.pdf" gives "c.pdf". The URL is
                // used whenever one is present.
                if (!HasImageUrl)
                {
                    return ImageToUploadPath?.Substring(ImageToUploadPath.LastIndexOf('/') + 1) ?? string.Empty;
                }

                return ImageUrl?.Substring(ImageUrl.LastIndexOf('/') + 1) ?? string.Empty;
            }
        }

        public int ExistingMediaId
        {
            get => existingMediaId;

            set
            {
                if (existingMediaId == value)
                {
                    return;
                }

                existingMediaId = value;
                RaisePropertyChanged(() => ExistingMediaId);
            }
        }

        public byte[] FileBytes { get; }

        /// <summary>
        /// The local path wins whenever HasImagePath is true. With neither source set, HasImagePath
        /// is true, so ImageToUploadPath is returned even if it is null.
        /// </summary>
        public string GetImageToDisplay()
        {
            if (HasImagePath)
            {
                return ImageToUploadPath;
            }

            if (HasImageUrl)
            {
                return ImageUrl;
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the local path is carried over; URL, ids and bytes are dropped.
        /// </summary>
        public static DamagedStockCountItemPhoto ToDamagedStockCountItemPhoto(
            MediaAttachmentItemViewModel photo)
        {
            return new DamagedStockCountItemPhoto
            {
                ImageToUploadPath = photo.ImageToUploadPath,
            };
        }

        public static MediaAttachmentItemViewModel ToMediaAttachmentItemViewModel(DamagedStockCountItemPhoto photo)
        {
            return new MediaAttachmentItemViewModel
            {
                ImageToUploadPath = photo.ImageToUploadPath,
            };
        }

        public static MediaAttachmentItemViewModel ToMediaAttachmentItemViewModel(WpImage photo)
        {
            return new MediaAttachmentItemViewModel
            {
                ImageUrl = photo.Url,
            };
        }
    }
}
