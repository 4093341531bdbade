/*
 * Identifies a raw material by numeric id, name and code.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface IRawMaterialMeta {
        int Id { get; set; }
        string Name { get; set; }
        string Code { get; set; }
    }
}
