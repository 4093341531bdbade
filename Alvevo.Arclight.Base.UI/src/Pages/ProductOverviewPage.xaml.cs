/*
 * A content view compiled from XAML that exposes a selected-product view model as a two-way
 * bindable property for its parent to bind.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductOverviewPage : ContentView
    {
        /// <summary>
        /// The default value is null, and the two-way default mode pushes values set inside the
        /// view back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedProductItemViewModelProperty = BindableProperty.Create(nameof(SelectedProductItemViewModel), typeof(SelectedProductItemViewModel), typeof(ProductOverviewPage), null, BindingMode.TwoWay);

        public SelectedProductItemViewModel SelectedProductItemViewModel
        {
            get => (SelectedProductItemViewModel)GetValue(SelectedProductItemViewModelProperty);
            set => SetValue(SelectedProductItemViewModelProperty, value);
        }

        public ProductOverviewPage()
        {
            InitializeComponent();
        }
    }
}
