/*
 * Two modes for editing a sales return: overview, attachments with remark.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels {
    public enum EditSalesReturnMode {
        Overview,
        AttachmentAndRemark
    }
}
