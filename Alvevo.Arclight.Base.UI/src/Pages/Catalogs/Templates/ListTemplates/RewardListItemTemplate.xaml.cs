/*
 * Partial StackLayout whose visual content comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    public partial class RewardListItemTemplate : StackLayout
    {
        public RewardListItemTemplate()
        {
            // Loads the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
