/*
 * Holds an icon font character constant for the minimum stock holding icon.
 */
namespace Alvevo.Arclight.Base.Core.Icons
{
    public class Fontello
    {
        public const string MinimumStockHolding = "\ue937";
    }
}
