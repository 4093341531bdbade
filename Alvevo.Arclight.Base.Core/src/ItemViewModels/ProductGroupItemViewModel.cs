/*
 * Plain selectable product group entry, with no change notification.
 */
using System.Runtime.CompilerServices;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ProductGroupItemViewModel
    {
        public bool IsChecked { get; set; }
        public string ProductGroupName { get; set; }
    }
}
