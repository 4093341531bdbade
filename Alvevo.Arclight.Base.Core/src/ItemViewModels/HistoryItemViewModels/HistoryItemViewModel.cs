using Alvevo.Arclight.Base.Core.Models.WordPress;
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.HistoryItemViewModels
{
    /// <summary>
    /// Base for rows in the history list. The list sorts by GetDateForSorting and identifies rows
    /// by GetId.
    /// </summary>
    public abstract class HistoryItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Returns the order date for sorting purpose.
        /// </summary>
        public abstract DateTime GetDateForSorting();
        public abstract int GetId();
    }
}
