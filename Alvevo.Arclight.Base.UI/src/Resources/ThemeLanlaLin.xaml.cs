using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Resources
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThemeLanlaLin : ResourceDictionary
	{
		/// <summary>
		/// Loads the ThemeLanlaLin colour keys declared in the paired XAML file.
		/// </summary>
		public ThemeLanlaLin()
		{
			InitializeComponent();
		}
	}
}
