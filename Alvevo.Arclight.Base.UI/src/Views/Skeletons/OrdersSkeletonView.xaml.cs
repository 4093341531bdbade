/*
 * A Xamarin.Forms view whose content is defined entirely in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Skeletons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersSkeletonView : ContentView
    {
        public OrdersSkeletonView()
        {
            // Builds the XAML-declared child elements; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
