/*
 * A Xamarin.Forms content view that exposes a bindable EditCartItemViewModel property, so a
 * containing page can bind a cart item's view model onto it.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncotermSelectionView : ContentView
    {
        /// <summary>
        /// The default value is null, so the property reads null until a binding or setter supplies
        /// a view model.
        /// </summary>
        public readonly static BindableProperty EditCartItemViewModelProperty = BindableProperty.Create(
            nameof(EditCartItemViewModel),
            typeof(EditCartItemViewModel),
            typeof(IncotermSelectionView),
            null);

        public IncotermSelectionView()
        {
            InitializeComponent();
        }

        public EditCartItemViewModel EditCartItemViewModel
        {
            // Reading and writing go through the bindable property store, so values set by a
            // binding are returned here.
            get { return (EditCartItemViewModel)GetValue(EditCartItemViewModelProperty); }
            set { SetValue(EditCartItemViewModelProperty, value); }
        }
    }
}
