/*
 * Pairs a title with a content string for a reports screen.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ReportsParameter
    {
        public string Title { get; set; }

        public string Content { get; set; }
    }
}
