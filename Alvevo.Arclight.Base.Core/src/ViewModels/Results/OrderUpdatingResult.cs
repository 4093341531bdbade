/*
 * Reports an order update: the updated order, an outcome value from OrderUpdatingResultEnum, and
 * an error message for a failed update.
 */
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class OrderUpdatingResult
    {
        public WpOrder UpdatedOrder { get; set; }
        public OrderUpdatingResultEnum UpdatingResult { get; set; }
        public string UpdateFailedErrorMessage { get; set; }
    }
}
