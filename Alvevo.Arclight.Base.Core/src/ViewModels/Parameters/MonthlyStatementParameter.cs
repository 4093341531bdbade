/*
 * Passes a user to a monthly statement screen; the parameterless constructor leaves User null
 * until the caller sets it.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class MonthlyStatementParameter
    {
        public MonthlyStatementParameter()
        {
        }

        public MonthlyStatementParameter(WpUser user)
        {
            User = user;
        }
        public WpUser User { get; set; }
    }
}
