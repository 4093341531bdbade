/*
 * Code-behind for a Syncfusion border control whose content is declared in its paired XAML,
 * compiled at build time and built by the constructor.
 */
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.UI.Pages.Popup.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralPopupTemplate : Syncfusion.XForms.Border.SfBorder
    {
        #region Constructor

        public GeneralPopupTemplate()
        {
            // Builds the elements declared in the XAML; without this call the border shows
            // nothing.
            InitializeComponent();
        }

        #endregion
    }
}
