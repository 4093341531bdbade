/*
 * Builds this content view from its paired XAML markup, which is compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomersPageSegmentView : BaseSimpleContentView
    {
        public CustomersPageSegmentView()
        {
            // Named XAML elements stay null until this call builds the visual tree.
            InitializeComponent();
        }
    }
}
