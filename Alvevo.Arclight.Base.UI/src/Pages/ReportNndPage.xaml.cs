/*
 * Declares a page typed to ReportNndViewModel; its constructor only loads the XAML layout.
 */
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ReportNndPage : BaseContentPage<ReportNndViewModel>
    {
        public ReportNndPage()
        {
            InitializeComponent();
        }
    }
}
