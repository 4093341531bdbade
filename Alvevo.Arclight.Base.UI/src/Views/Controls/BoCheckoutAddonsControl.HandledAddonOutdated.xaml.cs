using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
	/// <summary>
	/// Checkout Addons control
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BoCheckoutAddonsControl : ContentView
	{
		/// <summary>
		/// Handled the outdated addon.
		/// </summary>
		public ICommand HandledAddonOutdated { get; set; }
	}
}
