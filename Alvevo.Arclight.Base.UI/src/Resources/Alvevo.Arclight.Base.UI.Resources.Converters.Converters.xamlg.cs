/*
 * Builds a second Xamarin.Forms resource dictionary, populated when its constructor calls the
 * partial class's InitializeComponent.
 */
#pragma warning disable 1591

namespace Alvevo.Arclight.Base.UI.Resources {
    public partial class BindingConverters : global::Xamarin.Forms.ResourceDictionary {
        
        public BindingConverters() {
            this.InitializeComponent();
        }
    }
}
