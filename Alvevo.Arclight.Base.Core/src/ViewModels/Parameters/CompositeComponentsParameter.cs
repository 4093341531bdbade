/*
 * Carries the state for picking products for one composite component. That state is the cart name
 * fixed at construction, the component itself, products already picked, the parent options and
 * requirements, a discount, the selected user and branch, and the flexi combo settings.
 */
using System.Collections.Generic;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CompositeComponentsParameter
    {
        public CompositeComponentsParameter(string cartName)
        {
            // The only place the cart name is set, since CartName has no setter.
            CartName = cartName;
        }

        public string CartName { get; }
        public WpCompositeComponent CompositeComponent { get; set; }
        public IList<CatalogItemViewModel> SelectedComponentProducts { get; set; }
        public IList<CompositeComponentItemViewModel> ParentCompositeComponentOptions { get; set; }
        public IList<CompositeComponentRequirement> CompositeComponentRequirements { get; set; }
        public decimal DiscountPercentage { get; set; }
        public WpUser SelectedUser { get; set; }
        public int BranchId { get; set; }
        public bool IsFlexiComponent { get; set; }
        /// <summary>
        /// Stays zero unless the caller assigns it.
        /// </summary>
        public int FlexiComboDealMinQuantity { get; set; }
    }
}
