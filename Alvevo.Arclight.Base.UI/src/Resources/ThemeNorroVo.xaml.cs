using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThemeNorroVo : ResourceDictionary
	{
		/// <summary>
		/// Loads the ThemeNorroVo colour keys declared in the paired XAML file.
		/// </summary>
		public ThemeNorroVo()
		{
			InitializeComponent();
		}
	}
}
