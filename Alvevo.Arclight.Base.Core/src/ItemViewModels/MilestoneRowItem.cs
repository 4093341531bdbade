/*
 * Holds one grid row index with its milestone cells; the collection instance is fixed while its
 * contents may change.
 */
using System.Collections.ObjectModel;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class MilestoneRowItem
    {
        public ObservableCollection<MilestoneItem> CircleList { get; } = new ObservableCollection<MilestoneItem>();

        public MilestoneRowItem(int row)
        {
            Row = row;
        }

        public int Row { get; }
    }
}
