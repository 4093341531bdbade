/*
 * Holds a single image path string for a damaged stock count item.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class DamagedStockCountItemPhoto
    {
        public string ImageToUploadPath { get; set; } 
    }
}
