/*
 * Content view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoCheckoutAddonsControl : ContentView
	{
		public BoCheckoutAddonsControl ()
		{
			// Builds the XAML-declared children, which stay unset until this runs.
			InitializeComponent ();
		}
	}
}
