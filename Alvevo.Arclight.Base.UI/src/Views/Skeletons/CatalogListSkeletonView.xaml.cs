/*
 * A StackLayout whose children are declared in its paired XAML markup.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Skeletons
{
    public partial class CatalogListSkeletonView : StackLayout
    {
        public CatalogListSkeletonView()
        {
            // Builds the XAML-declared children; they do not exist before this call.
            InitializeComponent();
        }
    }
}
