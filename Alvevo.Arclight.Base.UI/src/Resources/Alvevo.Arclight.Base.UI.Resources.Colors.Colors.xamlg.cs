/*
 * Builds a Xamarin.Forms resource dictionary whose entries are loaded when its constructor calls
 * InitializeComponent.
 */
#pragma warning disable 1591

namespace Alvevo.Arclight.Base.UI.Resources {
    public partial class Colors : global::Xamarin.Forms.ResourceDictionary {
        
        public Colors() {
            this.InitializeComponent();
        }
    }
}
