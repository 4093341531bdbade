/*
 * Catalog entry contract holding one settable WpProduct instance.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface IProductCatalogItem {
        WpProduct Product { get; set; }
    }
}
