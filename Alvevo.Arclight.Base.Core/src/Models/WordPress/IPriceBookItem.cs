/*
 * Declares a settable price tag and a user id that may be null.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public interface IPriceBookItem
    {
        string PriceTag { get; set; }
        int? UserId { get; set; }
    }
}
