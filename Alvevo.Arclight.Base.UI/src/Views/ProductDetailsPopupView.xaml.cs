/*
 * A Xamarin.Forms view built from compiled XAML that exposes one bindable property, so a parent
 * can bind the selected product's view model into it.
 */
namespace Alvevo.Arclight.Base.UI.Views
{
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailsPopupView : ContentView
    {
        /// <summary>
        /// Defaults to null and binds one-way, so values flow from the source into this view only.
        /// </summary>
        public static readonly BindableProperty SelectedProductItemViewModelProperty = BindableProperty.Create("SelectedProductItemViewModel", typeof(SelectedProductItemViewModel), typeof(ProductDetailsPopupView), null, defaultBindingMode: BindingMode.OneWay);
        public SelectedProductItemViewModel SelectedProductItemViewModel { get { return (SelectedProductItemViewModel)GetValue(SelectedProductItemViewModelProperty); } set { SetValue(SelectedProductItemViewModelProperty, value); } }

        public ProductDetailsPopupView()
        {
            // Builds the XAML-defined layout; named elements exist only after this runs.
            InitializeComponent();
        }
    }
}
