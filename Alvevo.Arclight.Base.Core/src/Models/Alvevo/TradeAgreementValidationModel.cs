/*
 * Bundles a cart's name and document type with the incoterm chosen for the document and the one
 * chosen for a line item, and an IsFromLineItem flag.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class TradeAgreementValidationModel
    {
        public string CartName { get; set; }
        public string CartDocumentType { get; set; }
        public bool IsFromLineItem { get; set; }
        public IncotermModel SelectedIncoterm { get; set; }
        public IncotermModel SelectedIncotermFromLineItem { get; set; }
    }
}
