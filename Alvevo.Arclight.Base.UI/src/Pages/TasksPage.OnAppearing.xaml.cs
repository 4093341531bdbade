/*
 * Presents the Tasks page wrapped in a navigation page, and each time it appears, runs its view
 * model's foreground command.
 */
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Models;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core;
using Syncfusion.ListView.XForms;
using System.Reactive.Linq;
using static Alvevo.Arclight.Base.UI.Constants.Constants;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksPage : BaseContentPage<TasksViewModel>
    {
		public TasksPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			// The base handler runs before the command. If BindingContext or
			// OnAppearForegroundCommand is null, the call is skipped, and the command gets a null
			// parameter.
			base.OnAppearing();
			((TasksViewModel)BindingContext)?.OnAppearForegroundCommand?.Execute(default);
		}
	}
}
