/*
 * Pairs a display name with an IncotermMode value and has no logic of its own.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class IncotermSelectionItemViewModel
    {
        public string Name { get; set; }
        public IncotermMode IncotermMode { get; set; }
    }
}
