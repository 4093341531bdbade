/*
 * Parameterless constructor for the cart item template view, a partial class tied by attribute to
 * its XAML file.
 */
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlFilePath("Pages/Cart/Templates/SubmissionCartItemTemplate.xaml")]
    public partial class SubmissionCartItemTemplate : ContentView
    {
        public SubmissionCartItemTemplate()
        {
        }
    }
}
