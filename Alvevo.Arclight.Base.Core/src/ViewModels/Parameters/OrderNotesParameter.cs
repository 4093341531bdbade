/*
 * Passes a list of order notes to a notes screen; the parameterless constructor leaves OrderNotes
 * null until it is set.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class OrderNotesParameter
    {
        public OrderNotesParameter()
        {
        }

        public OrderNotesParameter(IList<OrderNoteItemViewModel> orderNotes)
        {
            OrderNotes = orderNotes;
        }
        public IList<OrderNoteItemViewModel> OrderNotes { get; set; }
    }
}
