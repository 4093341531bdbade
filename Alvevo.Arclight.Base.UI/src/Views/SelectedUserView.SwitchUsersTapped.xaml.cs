/*
 * Code-behind for a content view whose layout comes from compiled XAML; the constructor builds
 * that layout.
 */
using System;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Controls.Items;
using Alvevo.Arclight.Base.UI.Styles;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectedUserView : ContentView
    {
        public SelectedUserView()
        {
           // Builds the elements declared in the XAML half of this partial class, so any named
           // elements stay null until this call returns.
           InitializeComponent();
        }

        void SwitchUsers_Tapped(System.Object sender, System.EventArgs e)
        {

        }
    }
}
