/*
 * Builds and maintains lists of attachment items from the camera, the multi-file picker or a
 * single picked file, and opens a selected attachment for viewing. Capture methods return paths,
 * empty when nothing was obtained. The list-taking wrappers turn those paths into
 * MediaAttachmentItemViewModel entries, and a journey plan variant also records a task question
 * sequence. Picked images are compressed in storage before their paths are used. Viewing sends
 * PDFs to the PDF executor and images to an image viewer page, then removes the item from the list
 * when the viewer reports a deletion.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class AttachmentService : IAttachmentService
    {
        private readonly ICameraService _camera;
        private readonly IFilePickingService _filePickingService;
        private readonly IMvxNavigationService _navigation;
        private readonly IPhotoService _photo;
        private readonly IPdfExecutor _pdfExecutor;
        private readonly IUserDialogs _dialogs;

        public AttachmentService(ICameraService cameraService, IFilePickingService filePickingService, IMvxNavigationService navigation, IPhotoService photoService, IPdfExecutor pdfExecutor, IUserDialogs userDialogs)
        {
            _camera = cameraService;
            _filePickingService = filePickingService;
            _navigation = navigation;
            _photo = photoService;
            _pdfExecutor = pdfExecutor;
            _dialogs = userDialogs;
        }

        /// <summary>
        /// Appends a new entry without looking for an existing one, so adding the same path twice
        /// yields two entries.
        /// </summary>
        public void AddAttachmentFile(string filePath, IList<MediaAttachmentItemViewModel> mediaAttachments)
        {
            var attachment = new MediaAttachmentItemViewModel(null, filePath);
            mediaAttachments.Add(attachment);
        }

        /// <summary>
        /// Each path becomes its own entry, appended in list order.
        /// </summary>
        public void AddAttachmentFile(IList<string> filePath, IList<MediaAttachmentItemViewModel> mediaAttachments)
        {
            foreach (var path in filePath)
            {
                var attachment = new MediaAttachmentItemViewModel(null, path);
                mediaAttachments.Add(attachment);
            }
        }

        /// <summary>
        /// Works like AddAttachmentFile but tags the new entry with the given question sequence.
        /// </summary>
        public void AddAttachmentFileForJourneyPlan(string filePath, IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence)
        {
            var attachment = new MediaAttachmentItemViewModel(journeyPlanAttachmentTaskQuestionSequence, null, filePath);
            mediaAttachments.Add(attachment);
        }

        public void AddAttachmentFileForJourneyPlan(IList<string> filePath, IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence)
        {
            foreach (var path in filePath)
            {
                var attachment = new MediaAttachmentItemViewModel(journeyPlanAttachmentTaskQuestionSequence, null, path);
                mediaAttachments.Add(attachment);
            }
        }

        public void RemoveAttachmentFile(string filePath, IList<MediaAttachmentItemViewModel> mediaAttachments)
        {
            // Matches on ImageToUploadPath alone and removes only the first matching entry.
            var attachment = mediaAttachments.FirstOrDefault(a => a.ImageToUploadPath == filePath);
            mediaAttachments.Remove(attachment);
        }

        /// <summary>
        /// The deletion flag returned by the viewer decides whether the selected item is removed
        /// from the list; otherwise the list is untouched.
        /// </summary>
        public async Task ViewAttachmentFile(IList<MediaAttachmentItemViewModel> mediaAttachments, MediaAttachmentItemViewModel selectedMediaAttachment, bool isDeleteEnable = false)
        {
            var isDeleted = false;

            if (selectedMediaAttachment.IsPdf)
            {
                isDeleted = await ViewPdfAttachmentFile(selectedMediaAttachment, isDeleteEnable);
            }
            else
            {
                isDeleted = await ViewImageAttachmentFile(selectedMediaAttachment, isDeleteEnable);
            }

            if (isDeleted)
            {
                mediaAttachments.Remove(selectedMediaAttachment);
            }
        }

        public async Task<bool> ViewPdfAttachmentFile(MediaAttachmentItemViewModel selectedMediaAttachment, bool isDeleteEnable = false)
        {
            // Prefers the local upload path and falls back to the remote URL.
            var path = selectedMediaAttachment.ImageToUploadPath ?? selectedMediaAttachment.ImageUrl;

            var isUrlPdf = path.EndsWith("pdf", StringComparison.OrdinalIgnoreCase);

            var deleted = false;

            // A local file is read fully into memory and passed as a stream; every other branch
            // hands the path itself to the viewer.
            if (File.Exists(path))
            {
                var stream = new MemoryStream(File.ReadAllBytes(path));
                deleted = await _pdfExecutor.ViewAsync(AppResource.ViewAttachment, stream, null, null, isDeleteEnable);
            }
            // If PDF url doesn't contain pdf at the end then it is the image url
            else if (isUrlPdf)
            {
                deleted = await _pdfExecutor.ViewAsync(AppResource.ViewAttachment, path, null, null, isDeleteEnable);
            }
            else if (path == selectedMediaAttachment.ImageUrl)
            {
                deleted = await _pdfExecutor.ViewAsync(AppResource.ViewAttachment, path, null, null, isDeleteEnable); ;
            }
            else
            {
                // A local path whose file no longer exists reports true, so ViewAttachmentFile
                // drops the item from the list.
                await _dialogs.AlertAsync(AppResource.FileNotFoundInCacheError);
                deleted = true;
            }

            return deleted;
        }

        public async Task<bool> ViewImageAttachmentFile(MediaAttachmentItemViewModel selectedMediaAttachment, bool isDeleteEnable = false)
        {
            // The viewer page receives both the local path and the display image, and its
            // navigation result is the deletion flag.
            var viewImageAttachmentParameter = new ViewImageAttachmentParameter()
            {
                ImageToUploadPath = selectedMediaAttachment.ImageToUploadPath,
                ImageUrlAttachment = selectedMediaAttachment.ImageToDisplay,
                EnableDeletion = isDeleteEnable
            };
            var isDelete =
                await _navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(
                    viewImageAttachmentParameter);

            return isDelete;
        }

        /// <summary>
        /// Nothing is added when TakeMediaAsync returned an empty string.
        /// </summary>
        public async Task TakeMediaAsync(IList<MediaAttachmentItemViewModel> mediaAttachments)
        {
            var path = await TakeMediaAsync();
            if (path.IsNullOrEmpty())
            {
                return;
            }

            AddAttachmentFile(path, mediaAttachments);
        }

        /// <summary>
        /// Adds one entry per returned path, and only jpg, png and pdf files get through
        /// PickFilesAsync.
        /// </summary>
        public async Task PickFilesAsync(IList<MediaAttachmentItemViewModel> mediaAttachments)
        {
            var paths = await PickFilesAsync();
            if (paths.IsNullOrEmpty()) return;

            AddAttachmentFile(paths, mediaAttachments);
        }

        public async Task PickMediaAsync(IList<MediaAttachmentItemViewModel> mediaAttachments)
        {
            var path = await PickMediaAsync();
            if (path.IsNullOrEmpty()) return;

            AddAttachmentFile(path, mediaAttachments);
        }

        /// <summary>
        /// The three journey plan wrappers follow the same steps as the plain ones and tag their
        /// entries with the question sequence.
        /// </summary>
        public async Task TakeMediaForJourneyPlanAsync(IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence)
        {
            var path = await TakeMediaAsync();
            if (path.IsNullOrEmpty())
            {
                return;
            }

            AddAttachmentFileForJourneyPlan(path, mediaAttachments, journeyPlanAttachmentTaskQuestionSequence);
        }

        public async Task PickFilesForJourneyPlanAsync(IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence)
        {
            var paths = await PickFilesAsync();
            if (paths.IsNullOrEmpty()) return;

            AddAttachmentFileForJourneyPlan(paths, mediaAttachments, journeyPlanAttachmentTaskQuestionSequence);
        }

        public async Task PickMediaForJourneyPlanAsync(IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence)
        {
            var path = await PickMediaAsync();
            if (path.IsNullOrEmpty())
            {
                return;
            }

            AddAttachmentFileForJourneyPlan(path, mediaAttachments, journeyPlanAttachmentTaskQuestionSequence);
        }

        public async Task<string> TakeMediaAsync()
        {
            var file = await _camera.TakePhotoAsync();

            // A null result and a photo with an empty path both produce an empty string.
            var path = file?.Path ?? string.Empty;

            if (file != null && !string.IsNullOrEmpty(path))
            {
                return file.Path;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty list, never null, when the picker returns null.
        /// </summary>
        public async Task<IList<string>> PickFilesAsync()
        {
            var files = await _filePickingService.PickFilesAsync();

            var paths = new List<string>();
            if (files == null)
                return paths;

            // Names are checked by suffix, ignoring case. From a.JPG, b.pdf and c.docx the result
            // holds the paths of a.JPG and b.pdf, a.JPG is compressed first, and c.docx is
            // dropped.
            foreach (var file in files)
            {
                var path = file.FullPath;
                if (file.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || file.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase))
                {
                    // Compression runs on the picked file's own path before the path is listed.
                    _photo.CompressImageInStorage(path);
                    paths.Add(path);
                }

                if (file.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                {
                    paths.Add(path);
                }
            }
            return paths;
        }

        public async Task<string> PickMediaAsync()
        {
            // A null pick returns an empty string, which the wrappers treat as nothing picked.
            var file = await _filePickingService.PickFileAsync();
            if (file == null)
                return string.Empty;

            string path = file.Path;
            // Compression runs whatever the file type, unlike PickFilesAsync, which compresses
            // only jpg and png.
            _photo.CompressImageInStorage(path);

            return path;
        }
    }
}
