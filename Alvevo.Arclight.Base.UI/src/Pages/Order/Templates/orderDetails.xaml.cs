/*
 * Compiled XAML content view; the constructor only loads its markup, adding no logic.
 */
using Syncfusion.SfListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class orderDetails : ContentView {
		public orderDetails () {
			InitializeComponent ();
		}
	}
}
