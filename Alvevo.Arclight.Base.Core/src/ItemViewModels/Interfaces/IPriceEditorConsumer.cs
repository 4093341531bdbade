/*
 * Implemented by view models that expose a unit price editing command.
 */
using System.Windows.Input;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces {
    public interface IPriceEditorConsumer {
        ICommand EditUnitPriceCommand { get; }
    }
}
