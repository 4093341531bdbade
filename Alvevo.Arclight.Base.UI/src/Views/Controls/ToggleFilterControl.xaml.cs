/*
 * Hosts a ToggleFilter in a StackLayout and exposes it as a two-way bindable property, so edits
 * made in the control's XAML flow back to the bound source.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToggleFilterControl : StackLayout
    {
        #region Constant

        /// <summary>
        /// The default ToggleFilter is created once here, so every control left unbound returns
        /// that same object.
        /// </summary>
        public static readonly BindableProperty FilterInputProperty = BindableProperty.Create(nameof(FilterInput), typeof(ToggleFilter), typeof(ToggleFilterControl), new ToggleFilter(), BindingMode.TwoWay);
        #endregion Constant

        #region Binding
        public ToggleFilter FilterInput
        {
            get
            {
                return (ToggleFilter)GetValue(FilterInputProperty);
            }
            set
            {
                SetValue(FilterInputProperty, value);
            }
        }
        #endregion Binding
        public ToggleFilterControl()
        {
            // Builds the child views from the compiled XAML; they exist only after this call.
            InitializeComponent();
        }
    }
}
