/*
 * Builds the tasks page in code. It registers the name "This", binds the title and popup state,
 * adds a row template that is built on demand, and fills the top bar, body and bottom slots. The
 * top and bottom grids bind to the page's BindingContext.DataContext, while the pull-to-refresh
 * list, its tap command and the busy bar use the inherited context.
 */
using System.Reactive;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TasksPage : BaseContentPage<TasksViewModel>
    {
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("This", this);
            if (StyleId == null)
            {
                StyleId = "This";
            }
            This = this;

            SetBinding(TitleProperty, new Binding("Title"));
            SetBinding(IsPopupVisibleProperty, new Binding("IsPopupVisible"));
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var taskTemplate = new DataTemplate();
            var taskTemplateLoader = new TaskTemplateLoader
            {
                parentValues = new object[] { taskTemplate, this },
                root = this
            };
            ((IDataTemplate)taskTemplate).LoadTemplate = taskTemplateLoader.LoadDataTemplate;
            Resources.Add("TaskTemplate", taskTemplate);

            var topBarGrid = new Grid();
            topBarGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            topBarGrid.RowSpacing = 0;
            var titleLabel = new Label
            {
                AutomationId = "titleTasksPage",
                Style = (Style)Application.Current.Resources["HeaderTitleLeft"]
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("SelectedUser.CompanyName"));
            topBarGrid.Children.Add(titleLabel);
            SetValue(TopBarContentProperty, topBarGrid);

            var contentGrid = new Grid
            {
                RowSpacing = 0,
                Style = (Style)Application.Current.Resources["BaseGrid"]
            };
            var pullToRefresh = new SfPullToRefresh();
            pullToRefresh.SetBinding(SfPullToRefresh.IsRefreshingProperty, new Binding("IsRefreshing"));
            pullToRefresh.SetBinding(SfPullToRefresh.RefreshCommandProperty, new Binding("ReloadCommand"));
            var listGrid = new Grid { RowSpacing = 0 };
            var taskList = new SfListView
            {
                AutoFitMode = AutoFitMode.Height,
                IsScrollBarVisible = true
            };
            taskList.SetBinding(SfListView.ItemsSourceProperty, new Binding("Items"));
            taskList.ItemTemplate = (DataTemplate)Resources["TaskTemplate"];
            taskList.LoadMoreOption = LoadMoreOption.AutoOnScroll;
            taskList.SelectionBackgroundColor = Color.Transparent;
            taskList.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
            taskList.SetBinding(SfListView.TapCommandProperty, new Binding("PerformTaskCommand"));
            taskList.Behaviors.Add(new SfListViewAnimationBehavior());
            listGrid.Children.Add(taskList);
            pullToRefresh.PullableContent = listGrid;
            contentGrid.Children.Add(pullToRefresh);
            var busyIndicator = new SfLinearProgressBar();
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            contentGrid.Children.Add(busyIndicator);
            Content = contentGrid;

            var bottomGrid = new Grid();
            bottomGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            var customerDetails = new CustomerDetails();
            customerDetails.SetBinding(CustomerDetails.SelectedUserItemViewModelProperty, new Binding("SelectedUser"));
            bottomGrid.Children.Add(customerDetails);
            SetValue(BottomContentProperty, bottomGrid);
        }

        private TasksPage This;

        /// <summary>
        /// Builds a row of the task list (the "TaskTemplate" resource) for one task: its name.
        /// </summary>
        private sealed class TaskTemplateLoader
        {
            internal object[] parentValues;
            internal TasksPage root;

            /// <summary>
            /// Runs once for each row the list creates, so every row gets its own label bound to
            /// that item's Name.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var nameLabel = new Label { Style = (Style)Application.Current.Resources["LabelMain"] };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                return new StackLayout { Padding = new Thickness(16), Children = { nameLabel } };
            }
        }
    }
}
