/*
 * A Xamarin.Forms stack layout that builds its children from compiled XAML and exposes one
 * ListSelectionFilter as a two-way bindable property, so a value the control sets flows back to
 * the bound source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListSelectionFilterControl : StackLayout
    {
        public ListSelectionFilterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default filter is created once at registration, so every unbound control starts with
        /// that same shared instance.
        /// </summary>
        public static readonly BindableProperty FilterInputProperty =
            BindableProperty.Create(nameof(FilterInput), typeof(ListSelectionFilter), typeof(ListSelectionFilterControl), new ListSelectionFilter(), BindingMode.TwoWay);

        public ListSelectionFilter FilterInput
        {
            get => (ListSelectionFilter)GetValue(FilterInputProperty);
            set => SetValue(FilterInputProperty, value);
        }
    }
}
