using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Interfaces.Controls;
using Alvevo.Arclight.Base.Core.Interfaces.CoreServices;
using Alvevo.Arclight.Base.Core.Interfaces.CoreServices.Model;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Controls;
using Alvevo.Arclight.Base.UI.Interfaces.Controls;
using Alvevo.Arclight.Base.UI.Views.Inputs;
using Alvevo.Arclight.Base.UI.Views.Inputs.Addons;
using Alvevo.Arclight.Base.UI.Views.Shared.Templates.Layout.InputBoxBuilder;
using Alvevo.Arclight.Base.UI.Views.Shared.Templates.Layout.InputBoxBuilder.Models;
using Alvevo.Core.CoreUtils.Interfaces;
using Alvevo.Core.CoreUtils.Model;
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
