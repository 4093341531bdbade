/*
 * Creates the supplier home page segment view by loading its XAML layout, which is compiled at
 * build time.
 */
using Alvevo.Arclight.Base.Core.ServiceProviders;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.SharedLibrary.ApiModelObjects;
using Alvevo.SharedLibrary.Enums;
using Alvevo.SharedLibrary.Models;
using Essential.Interfaces;
using Humanizer;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SupplierHomePageSegmentView : ContentView
	{
		public SupplierHomePageSegmentView()
		{
			// Builds the elements declared in the XAML. Named elements can be used only after this
			// call, so any setup added to this constructor must come after it.
			InitializeComponent();
        }
	}
}
