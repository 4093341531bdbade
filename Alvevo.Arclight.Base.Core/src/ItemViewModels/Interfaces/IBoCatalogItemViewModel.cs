/*
 * Catalog entry shape with numeric id, display name and image URL.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface IBoCatalogItemViewModel {
        int Id { get; set; }

        string DisplayName { get; set; }
        string ImageUrl { get; set; }
    }
}
