using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Views;
using Alvevo.Arclight.Base.Core.Views.Common;
using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.UI.Pages.Common;
using Alvevo.SharedLibrary.Enums;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IApplicationSettingsService = Alvevo.Arclight.Base.Core.Views.Common.IApplicationSettingsService;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderItemTemplate : ContentView
	{
	}
}
