/*
 * XAML page code-behind whose base class takes ManufactureViewModel as its type argument.
 */
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ManufacturePage : BaseContentPage<ManufactureViewModel>
    {
        public ManufacturePage()
        {
            // Builds the controls declared in the paired XAML markup.
            this.InitializeComponent();
        }
    }
}
