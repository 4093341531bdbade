/*
 * Page for TasksViewModel, which MvvmCross presents wrapped in a navigation page.
 */
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class TasksPage : BaseContentPage<Core.ViewModels.TasksViewModel>
	{
		public TasksPage()
		{
			InitializeComponent();
		}
	}
}
