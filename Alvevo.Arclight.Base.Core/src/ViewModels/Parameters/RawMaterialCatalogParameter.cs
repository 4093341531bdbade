/*
 * A catalog parameter that its only constructor fixes to CatalogMode.SelectRawMaterial. It is
 * paired with a finished-good item that cannot be replaced after construction.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class RawMaterialCatalogParameter : CatalogParameter
    {
        public RawMaterialCatalogParameter(IFinishGoodItemViewModel finishGood) : base(CatalogMode.SelectRawMaterial)
        {
            FinishGood = finishGood;
        }

        public IFinishGoodItemViewModel FinishGood { get; }
    }
}
