/*
 * Passes a list of call rate task records to an insights screen.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NativeInsightsCallRateParameter
    {
        public IList<WpTask> CallRateInsights { get; set; }
    }
}
