/*
 * Carries only the id of the representative the absence report is about.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class ReportAbsentParameter
    {
        public ReportAbsentParameter()
        {}

        public int RepresentativeId { get; set; }
    }
}
