/*
 * Code-behind for a page typed to HistoryViewModel through its generic base page; construction
 * only loads its XAML.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class HistoryPage : BaseSimpleContentPage<HistoryViewModel>
    {
        public HistoryPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
