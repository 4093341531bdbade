/*
 * A compiled XAML content view that exposes one bindable property, letting a parent bind a
 * selected volume-pricing-tier item view model into it.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumePricingTiersDetailsView : ContentView
    {
        public VolumePricingTiersDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No default value is given, so the property reads null until it is bound or set; OneWay
        /// pushes source changes into the view only.
        /// </summary>
        public static readonly BindableProperty SelectedVolumePricingTiersDetailsItemViewModelProperty = BindableProperty.Create(
          propertyName: "SelectedVolumePricingTiersDetailsItemViewModel",
          returnType: typeof(VolumePricingTiersDetailsItemViewModel),
          declaringType: typeof(VolumePricingTiersDetailsView),
          defaultBindingMode: BindingMode.OneWay
        );
        public VolumePricingTiersDetailsItemViewModel SelectedVolumePricingTiersDetailsItemViewModel
        {
            // Reads from the bindable store, so values set by bindings show up here too.
            get { return (VolumePricingTiersDetailsItemViewModel)GetValue(SelectedVolumePricingTiersDetailsItemViewModelProperty); }
            set { SetValue(SelectedVolumePricingTiersDetailsItemViewModelProperty, value); }
        }
    }
}
