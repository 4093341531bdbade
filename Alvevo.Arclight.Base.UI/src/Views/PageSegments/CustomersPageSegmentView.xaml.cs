/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its XAML markup.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class CustomersPageSegmentView : BaseSimpleContentView
    {
        public CustomersPageSegmentView()
        {
            // Builds the XAML-declared elements; without this call the view would stay empty.
            InitializeComponent();
        }
    }
}
