/*
 * Two-way converter between TFrom and TTo through overloads of ConvertTo.
 */
namespace Alvevo.Arclight.Base.Core.Models.Adapter {
    public interface IAdapter<TFrom, TTo> {
        TTo ConvertTo(TFrom obj);
        TFrom ConvertTo(TTo obj);
    }
}
