/*
 * Bundles a WpProduct with a cart name. Both are set by the constructor and stay publicly settable
 * afterwards.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;


namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SalesReturnDocumentBindingParameter
    {
        public WpProduct Product { get; set; }

        public string CartName { get; set; }

        public SalesReturnDocumentBindingParameter(WpProduct product, string cartName)
        {
            Product = product;
            CartName = cartName;
        }
    }
}
