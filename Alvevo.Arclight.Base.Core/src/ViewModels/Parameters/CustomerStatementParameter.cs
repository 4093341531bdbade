/*
 * Pairs a details mode with the user whose customer statement is shown.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CustomerStatementParameter
    {
        public DetailsMode Mode { get; set; }

        public WpUser User { get; set; }
    }
}
