/*
 * Code-behind for a resource dictionary filled from its XAML, compiled at build time.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThemeInventory : ResourceDictionary
	{
		public ThemeInventory()
		{
			// Loads the XAML-declared entries.
			InitializeComponent();
		}
	}
}
