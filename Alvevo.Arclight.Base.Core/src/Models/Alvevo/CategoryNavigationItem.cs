/*
 * Pairs a category id with its name; the constructor sets both, and the public setters allow later
 * changes.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CategoryNavigationItem
    {
        public int CategoryId { get; set; }

        public string CategoryName { get; set; }

        public CategoryNavigationItem(int categoryId, string categoryName)
        {
            CategoryId = categoryId;
            CategoryName = categoryName;
        }
    }
}
