using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.SharedLibrary.Helper {
    public static class AnimationHelper {
        /// <summary>
        /// Turns the view around its X axis to the given angle in degrees (Xamarin.Forms' default
        /// 250 ms animation); completes when the turn ends.
        /// </summary>
        public static Task RotateXTo(VisualElement view, double rotation)
        {
            return view.RotateXTo(rotation);
        }
    }
}
