/*
 * Immutable pair of an updated stamp program item and a sender list view model, both set once in
 * the constructor.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core
{
    public class StampDetailPageParameter
    {
        public StampDetailPageParameter(StampProgramItem updated, StampProgramListViewModel sender)
        {
            Updated = updated;
            Sender = sender;
        }
        public StampProgramItem Updated { get; }
        public StampProgramListViewModel Sender { get; }
    }
}
