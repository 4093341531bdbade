/*
 * Code-behind for a content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderItemTemplate : ContentView
	{
		public OrderItemTemplate()
		{
			// Named XAML elements stay null until this runs.
			InitializeComponent();
		}

	}
}
