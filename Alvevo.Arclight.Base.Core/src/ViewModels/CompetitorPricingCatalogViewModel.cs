/*
 * Catalog screen view model with no state, only a fixed title.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class CompetitorPricingCatalogViewModel : BaseViewModel
    {
        public CompetitorPricingCatalogViewModel()
        {
        }

        public override string Title { get { return "Catalog"; } }
    }
}
