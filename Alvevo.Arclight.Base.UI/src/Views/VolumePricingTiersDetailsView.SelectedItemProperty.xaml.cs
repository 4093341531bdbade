/*
 * Declares a two-way bindable property through which a parent and this content view share the
 * selected volume pricing tier item, and builds the view from its compiled XAML.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumePricingTiersDetailsView : ContentView
    {
        /// <summary>
        /// Two-way by default, so a selection changed inside the view is written back to the bound
        /// source; with no default value given, it starts as null.
        /// </summary>
        public static readonly BindableProperty SelectedVolumePricingTiersDetailsItemViewModelProperty = BindableProperty.Create(propertyName: "SelectedVolumePricingTiersDetailsItemViewModel", returnType: typeof(VolumePricingTiersDetailsItemViewModel), declaringType: typeof(VolumePricingTiersDetailsView), defaultBindingMode: BindingMode.TwoWay);

        public VolumePricingTiersDetailsView()
        {
            // Builds the XAML-defined control tree, which must exist before any named element is
            // used.
            InitializeComponent();
        }

       
    }
}
