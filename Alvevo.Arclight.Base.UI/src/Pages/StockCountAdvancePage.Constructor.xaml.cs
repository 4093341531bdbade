/*
 * Parameterless constructor that loads the page's XAML-defined content.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountAdvancePage
    {
        public StockCountAdvancePage()
        {
            // Named XAML elements are assigned here, so they stay null before it.
            InitializeComponent();
        }
    }
}
