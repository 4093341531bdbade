/*
 * Describes one index: a field name, the expression to index, and whether its values must be
 * unique.
 */
namespace Alvevo.SharedLibrary.Models.Database
{
    public class LiteIndex
    {
        public string Field { get; set; }
        public string Expression { get; set; }
        public bool IsUnique { get; set; }
        public LiteIndex()
        {

        }

        public LiteIndex(string field, bool isUnique = false)
        {
            Field = field;
            // A field "Name" becomes the expression "$.Name", a path from the document root.
            Expression = "$." + field;
            IsUnique = isUnique;
        }

        public LiteIndex(string field, string expression, bool isUnique = false)
        {
            Field = field;
            Expression = expression;
            IsUnique = isUnique;
        }
    }
}
