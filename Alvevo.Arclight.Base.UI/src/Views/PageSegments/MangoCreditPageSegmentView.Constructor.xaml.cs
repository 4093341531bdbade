/*
 * Constructs the view, building its content from its XAML markup.
 */
namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class MangoCreditPageSegmentView
    {
        public MangoCreditPageSegmentView()
        {
            // Named elements from the markup exist only after this call.
            InitializeComponent();
        }
    }
}
