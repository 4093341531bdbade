/*
 * Subclass of the Syncfusion SfMaps control that adds no members of its own.
 */
using Syncfusion.SfMaps.XForms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class CustomSfMap : SfMaps
    {

    }
}
