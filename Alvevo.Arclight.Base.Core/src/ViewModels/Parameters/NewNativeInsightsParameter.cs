/*
 * Passes an insights mode string and its overall analysis model to an insights screen.
 */
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NewNativeInsightsParameter
    {
        public string InsightsMode { get; set; }
        public NativeInsightsOverallAnalysisModel NativeInsightsOverallAnalysis { get; set; }
    }
}
