/*
 * Holds the media attachments for an attachment question's answer, along with a list of
 * attachments saved earlier.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Collections.ObjectModel;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Questions
{
    public class AttachmentQuestionModel
	{
		public AttachmentQuestionModel() { }
		/// <summary>
		/// Does not copy MediaAttachment. It adds each of the source's current attachments into
		/// this instance's own PreviousMediaAttachmentSaved list, so later adds or removes on the
		/// source collection leave that list unchanged.
		/// </summary>
		public AttachmentQuestionModel(AttachmentQuestionModel attachmentQuestionModel)
		{
			PreviousMediaAttachmentSaved.Clear();
			foreach (var preImage in attachmentQuestionModel.MediaAttachment)
			{
				PreviousMediaAttachmentSaved.Add(preImage);
			}
		}

		public ObservableCollection<MediaAttachmentItemViewModel> MediaAttachment { get; set; } = new ObservableCollection<MediaAttachmentItemViewModel>();
		public List<MediaAttachmentItemViewModel> PreviousMediaAttachmentSaved { get; set; } = new List<MediaAttachmentItemViewModel>();
	}
}
