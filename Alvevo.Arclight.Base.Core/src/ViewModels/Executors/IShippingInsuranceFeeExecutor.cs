/*
 * Declares one asynchronous request to edit an order's fee lines in a named cart. FeeLinesType
 * tells which kind of fee lines are being edited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels.Executors
{
    public interface IShippingInsuranceFeeExecutor
    {
        Task EditFeeRequestAsync(WpOrder order, IList<WpSmFeeMethod> feeLines, string cartName, FeeLinesType feeLinesType);
    }
}
