/*
 * Gives a page view model, taking a delivery address parameter and returning a WpAddress, a titled
 * screen whose Initialize finishes at once without loading anything.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class SelectFinancialProductViewModel : BaseViewModel<DeliveryAddressParameter,WpAddress>
    {
        public override string Title => AppResource.SelectFinancialProduct;
        public SelectFinancialProductViewModel()
        {
        }

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
