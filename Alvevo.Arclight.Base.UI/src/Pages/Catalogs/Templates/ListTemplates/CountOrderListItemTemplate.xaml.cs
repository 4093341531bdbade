/*
 * A StackLayout list-item view whose layout comes from build-time-compiled XAML; besides building
 * it, the class declares plus and minus click handlers that run no code.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountOrderListItemTemplate : StackLayout
    {
        public CountOrderListItemTemplate()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Matches the Clicked event signature, so XAML can attach it by name.
        /// </summary>
        void ImagePlusButton_Clicked(System.Object sender, System.EventArgs e)
        {
        }

        void ImageMinusButton_Clicked(System.Object sender, System.EventArgs e)
        {
        }



    }
}
