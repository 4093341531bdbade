/*
 * Plain holder of a catalog's from and to location settings: visibility, whether each can be
 * selected, an optional branch id and a display name.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CatalogSharedMeta
    {
        // From
        public bool IsFromLocationVisible { get; set; }

        public bool CanSelectFromLocation { get; set; }

        public int? FromBranchId { get; set; }

        public string FromLocationName { get; set; }

        // To
        public bool IsToLocationVisible { get; set; }

        public bool CanSelectToLocation { get; set; }

        public int? ToBranchId { get; set; }

        public string ToLocationName { get; set; }
    }
}
