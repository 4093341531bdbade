/*
 * A XAML page typed to ReportForwardStockViewModel through its base class, only loading its
 * markup.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ReportForwardStockPage : BaseContentPage<ReportForwardStockViewModel>
    {
        public ReportForwardStockPage()
        {
            // Builds the controls declared in the page's matching XAML file.
            InitializeComponent();
        }
    }
}
