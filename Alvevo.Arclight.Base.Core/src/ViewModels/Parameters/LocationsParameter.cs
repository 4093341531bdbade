/*
 * Carries the inventory mode, location operation, source and target branches, branch user and
 * location type to a location screen. DestinationResult holds the same branch, user and location
 * type kinds of data.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class LocationsParameter
    {
        public InventoryMode Mode { get; set; }
        public LocationOperations Location { get; set; }
        public WpBranch FromLocation { get; set; }
        public WpBranch ToLocation { get; set; }
        public WpUser BranchUser { get; set; }
        public LocationType LocationType { get; set; }
    }
}
