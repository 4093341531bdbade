/*
 * A reusable Xamarin.Forms view that holds an incoterm selection bar view model in a bindable
 * property, so a parent page can set it through a binding and see the view's own changes come
 * back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncotermSelectionBarView : ContentView
    {
        public IncotermSelectionBarView()
        {
            // Builds the XAML-declared children; they don't exist until this runs.
            InitializeComponent();
        }

        public IncotermSelectionBarViewModel IncotermSelectionBarViewModel
        {
            // Reads from the bindable property store, so values set by bindings and by code are
            // the same.
            get => (IncotermSelectionBarViewModel)GetValue(IncotermSelectionBarViewModelProperty);
            set => SetValue(IncotermSelectionBarViewModelProperty, value);
        }

        /// <summary>
        /// Defaults to null until bound; TwoWay means a value set on the view also updates the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty IncotermSelectionBarViewModelProperty =
            BindableProperty.Create(nameof(IncotermSelectionBarViewModel), typeof(IncotermSelectionBarViewModel), typeof(IncotermSelectionBarView), null, BindingMode.TwoWay);
    }
}
