/*
 * Code-behind for a StackLayout template whose content is defined in XAML.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Templates;

public partial class OrderItemView : StackLayout
{
	public OrderItemView()
	{
		// Builds the child views declared in the paired XAML markup.
		InitializeComponent();
	}
}
