/*
 * Describes an image to show: a local path to upload, a URL attachment, a title, and flags that
 * enable deletion and sharing.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ViewImageAttachmentParameter
    {
        public ViewImageAttachmentParameter()
        {
        }

        public string ImageToUploadPath { get; set; }

        public string ImageUrlAttachment { get; set; }

        public bool EnableDeletion { get; set; }

        public bool EnableImageSharing { get; set; }

        public string ImageTitle { get; set; }
    }
}
