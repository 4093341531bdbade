/*
 * Declares how media attachments are collected, removed and shown for a caller-owned list of
 * MediaAttachmentItemViewModel. Files come from the camera, a file picker or a media picker. Each
 * operation has a journey plan variant that also carries an int question sequence. Three
 * parameterless overloads return picked paths instead of adding them to a list.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAttachmentService
    {
        /// <summary>
        /// Single-path and list-of-paths overloads exist for both the plain and the journey plan
        /// add calls.
        /// </summary>
        void AddAttachmentFile(string filePath, IList<MediaAttachmentItemViewModel> mediaAttachments);
        void AddAttachmentFile(IList<string> filePath, IList<MediaAttachmentItemViewModel> mediaAttachments);
        /// <summary>
        /// journeyPlanAttachmentTaskQuestionSequence ties the added file to a journey plan task
        /// question.
        /// </summary>
        void AddAttachmentFileForJourneyPlan(string filePath, IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence);
        void AddAttachmentFileForJourneyPlan(IList<string> filePath, IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence);
        void RemoveAttachmentFile(string filePath, IList<MediaAttachmentItemViewModel> mediaAttachments);
        /// <summary>
        /// isDeleteEnable defaults to false in all three view calls. The PDF and image variants
        /// return a bool, while the general one returns a plain Task.
        /// </summary>
        Task ViewAttachmentFile(IList<MediaAttachmentItemViewModel> mediaAttachments, MediaAttachmentItemViewModel selectedMediaAttachment, bool isDeleteEnable = false);
        Task<bool> ViewPdfAttachmentFile(MediaAttachmentItemViewModel selectedMediaAttachment, bool isDeleteEnable = false);
        Task<bool> ViewImageAttachmentFile(MediaAttachmentItemViewModel selectedMediaAttachment, bool isDeleteEnable = false);
        Task TakeMediaAsync(IList<MediaAttachmentItemViewModel> mediaAttachments);
        Task PickFilesAsync(IList<MediaAttachmentItemViewModel> mediaAttachments);
        Task PickMediaAsync(IList<MediaAttachmentItemViewModel> mediaAttachments);
        Task TakeMediaForJourneyPlanAsync(IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence);
        Task PickFilesForJourneyPlanAsync(IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence);
        Task PickMediaForJourneyPlanAsync(IList<MediaAttachmentItemViewModel> mediaAttachments, int journeyPlanAttachmentTaskQuestionSequence);
        /// <summary>
        /// These overloads return paths instead of filling a list: PickFilesAsync yields an
        /// IList&lt;string&gt;, while TakeMediaAsync and PickMediaAsync yield a single string.
        /// </summary>
        Task<string> TakeMediaAsync();
        Task<IList<string>> PickFilesAsync();
        Task<string> PickMediaAsync();
    }
}
