/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class EmptyCartView : ContentView
  {
    public EmptyCartView()
    {
      // Loads the XAML-declared children; without this call the view shows nothing.
      InitializeComponent();
    }
  }
}
