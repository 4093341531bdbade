/*
 * Screen model whose only content is a localized Title; it has no state or initialization work.
 */
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class AgingViewModel : BaseViewModel
    {
        public override string Title => AppResource.Aging;

        public AgingViewModel()
        {
        }
    }
}
