/*
 * A StackLayout whose child views are defined in its paired XAML markup.
 */
using Xamarin.Forms;

namespace Alvevo.Callalor.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    public partial class RewardListItemTemplate : StackLayout
    {
        public RewardListItemTemplate()
        {
            // Builds the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
