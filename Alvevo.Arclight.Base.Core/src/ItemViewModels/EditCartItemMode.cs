/*
 * Modes for editing a cart item: overview, annotation or delivery.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels {
    public enum EditCartItemMode {
        Overview,
        Annotation,
        Delivery
    }
}
