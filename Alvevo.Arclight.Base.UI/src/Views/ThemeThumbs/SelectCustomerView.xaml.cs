/*
 * Code-behind for a compiled XAML content view; constructing it only loads the markup.
 */
namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs
{
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    /// <summary>
    /// Select customer view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCustomerView : ContentView
    {
        public SelectCustomerView()
        {
            // Builds the elements declared in the paired XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
