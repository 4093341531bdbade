/*
 * Resolves to the platform effect exported under exactly this id, which is the group and effect
 * name joined by a dot.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Effects
{
    public class SafeAreaBottomPaddingEffect : RoutingEffect
    {
        public SafeAreaBottomPaddingEffect() : base("Alvevo.Arclight.Base.UI.Effects.SafeAreaBottomPaddingEffect")
        {
        }
    }
}
