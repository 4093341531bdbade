/*
 * Carries a single insights mode string to an insights screen.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NativeInsightsParameter
    {
        public string NativeInsightsMode { get; set; }
    }
}
