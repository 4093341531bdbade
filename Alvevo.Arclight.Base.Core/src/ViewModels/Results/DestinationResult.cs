/*
 * Holds the chosen location branch, its branch user and the location type.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class DestinationResult
    {
        public WpBranch Location { get; set; }
        public WpUser BranchUser { get; set; }
        public LocationType LocationType { get; set; }
    }
}
