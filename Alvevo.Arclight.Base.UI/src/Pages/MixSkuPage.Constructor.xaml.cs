/*
 * Parameterless constructor for a Xamarin.Forms page typed to MixedSkuCatalogViewModel, building
 * its XAML-declared layout.
 */
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Interfaces;
using MvvmCross;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class MixSkuPage : BaseContentPage<MixedSkuCatalogViewModel>
    {
        public MixSkuPage()
        {
            // Loads the XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
