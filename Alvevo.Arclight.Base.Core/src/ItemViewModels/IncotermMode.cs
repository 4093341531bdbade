/*
 * Selects the incoterm field being edited: Type, From or To.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels {
    public enum IncotermMode {
        Type,
        From,
        To
    }
}
