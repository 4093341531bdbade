/*
 * A Grid-based control that carries a ToggleMultiSelectionFilter model through one bindable
 * property, so its compiled XAML and the hosting page share the filter.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToggleMultiSelectionFilterControl : Grid
    {
        public ToggleMultiSelectionFilter FilterInput
        {
            get => (ToggleMultiSelectionFilter)GetValue(FilterInputProperty);
            set => SetValue(FilterInputProperty, value);
        }

        /// <summary>
        /// Binds two-way by default, so a filter assigned inside the control flows back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty FilterInputProperty =
            BindableProperty.Create(nameof(FilterInput), typeof(ToggleMultiSelectionFilter), typeof(ToggleMultiSelectionFilterControl), new ToggleMultiSelectionFilter(), BindingMode.TwoWay, null, null);
        public ToggleMultiSelectionFilterControl()
        {
            // Builds the XAML-defined children, which exist only after this call.
            InitializeComponent();
        }
    }
}
