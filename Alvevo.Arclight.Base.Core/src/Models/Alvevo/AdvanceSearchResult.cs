/*
 * Carries a single string identifier for one advance search result.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class AdvanceSearchResult
    {
        public string Id { get; set; }
    }
}
