/*
 * Code-behind for a XAML-defined ContentView; the constructor loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
	public partial class SubmissionCartItemTemplate : ContentView
	{
		public SubmissionCartItemTemplate()
		{
			InitializeComponent();
		}
	}
}
