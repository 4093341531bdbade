/*
 * A Xamarin.Forms layout whose children come from its XAML, exposing FilterInput as a two-way
 * bindable ListMultipleSelectionFilter.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListMultiSelectionFilterControl : StackLayout
    {
        #region
        /// <summary>
        /// The default filter is created once, when the property is registered, so every control
        /// that never sets FilterInput shares that one object.
        /// </summary>
        public static readonly BindableProperty FilterInputProperty =
    BindableProperty.Create(nameof(FilterInput), typeof(ListMultipleSelectionFilter), typeof(ListMultiSelectionFilterControl), new ListMultipleSelectionFilter(), BindingMode.TwoWay);

        public ListMultipleSelectionFilter FilterInput
        {
            get => (ListMultipleSelectionFilter)GetValue(FilterInputProperty);
            set => SetValue(FilterInputProperty, value);
        }
        #endregion
        public ListMultiSelectionFilterControl()
        {
            // Builds the XAML-declared children; they exist only after this call.
            InitializeComponent();

        }
    }
}
