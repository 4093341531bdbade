/*
 * Map marker that also carries a WpBranch record and a MapMarkerTemplate, so each pin can hold its
 * own branch data.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Syncfusion.SfMaps.XForms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class CustomMarker : MapMarker
    {
        public WpBranch Branch { get; set; }
        public MapMarkerTemplate MapMarkerTemplate { get; set; }
    }
}
