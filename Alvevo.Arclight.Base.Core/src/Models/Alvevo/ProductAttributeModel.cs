/*
 * Pairs a product attribute name with an integer quantity.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ProductAttributeModel
    {
        public string ProductAttributeName { get; set; }

        public int ProductAttributeQuantity { get; set; }
    }
}
