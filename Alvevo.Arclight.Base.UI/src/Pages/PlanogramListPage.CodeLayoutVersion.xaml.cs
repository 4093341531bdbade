/*
 * Builds the planogram list page in code as a three-row grid: a header, a pull-to-refresh task
 * list with a loading spinner over it, a bottom button, and a popup laid over all of it. Once the
 * layout exists, every control takes its text, visibility, items and commands from
 * PlanogramListViewModel through bindings. The bindings give only property paths, so they resolve
 * against whatever BindingContext the page carries.
 */
using Alvevo.Arclight.Base.Core.UICore;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Extensions;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public class PlanogramListPage : BaseContentPage<PlanogramListViewModel>
    {
        private Label HeaderLabel;
        private ContentView TaskInformationPopup;
        private Label TaskInformationTitleLabel;
        private ActivityIndicator ActivityIndicatorView;
        private RefreshView refreshView;
        private Label TaskListTitleLabel;
        private CollectionView JourneyPlanTaskList;
        private Button TaskCommentSendMessage;

        public PlanogramListPage()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            HeaderLabel = new Label();

            TaskInformationTitleLabel = new Label();
            // The popup shows only this label, which is bound to the same Title as the header.
            TaskInformationPopup = new ContentView { Content = TaskInformationTitleLabel };

            ActivityIndicatorView = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            TaskListTitleLabel = new Label();
            JourneyPlanTaskList = new CollectionView { SelectionMode = SelectionMode.Single };
            refreshView = new RefreshView
            {
                Content = new StackLayout
                {
                    Children = { TaskListTitleLabel, JourneyPlanTaskList }
                }
            };

            TaskCommentSendMessage = new Button();

            // The star-sized middle row takes whatever height the auto-sized header and button
            // rows leave.
            var pageLayout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            pageLayout.Children.Add(HeaderLabel, 0, 0);
            pageLayout.Children.Add(refreshView, 0, 1);
            // The spinner shares row 1 with the refresh view, and because it is added later it
            // draws on top.
            pageLayout.Children.Add(ActivityIndicatorView, 0, 1);
            pageLayout.Children.Add(TaskCommentSendMessage, 0, 2);
            // Column span 0 to 1 and row span 0 to 3 (end exclusive) cover all three rows. Added
            // last, the popup draws above every other child while IsPopupVisible is true.
            pageLayout.Children.Add(TaskInformationPopup, 0, 1, 0, 3);

            Content = pageLayout;

            // The bindings must come after the controls are created, because every field is null
            // until then.
            BindComponents();
        }

        private void BindComponents()
        {
            HeaderLabel.SetBinding(Label.TextProperty, nameof(PlanogramListViewModel.Title));
            TaskInformationPopup.SetBinding(VisualElement.IsVisibleProperty, nameof(PlanogramListViewModel.IsPopupVisible));
            TaskInformationTitleLabel.SetBinding(Label.TextProperty, nameof(PlanogramListViewModel.Title));
            ActivityIndicatorView.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PlanogramListViewModel.IsLoading));
            // IsLoading drives both properties so the spinner is hidden when idle, not just
            // stopped.
            ActivityIndicatorView.SetBinding(VisualElement.IsVisibleProperty, nameof(PlanogramListViewModel.IsLoading));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(PlanogramListViewModel.IsRefreshing));
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(PlanogramListViewModel.RefreshCommand));
            TaskListTitleLabel.SetBinding(Label.TextProperty, nameof(PlanogramListViewModel.Title));
            JourneyPlanTaskList.SetBinding(ItemsView.ItemsSourceProperty, nameof(PlanogramListViewModel.JourneyPlanTaskList));
            // The command runs with the list's selected item as its parameter.
            JourneyPlanTaskList.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, nameof(PlanogramListViewModel.SelectTaskItemCommand));
            // This binding's source is the list itself, not the view model, so the command
            // receives the current SelectedItem.
            JourneyPlanTaskList.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding(nameof(SelectableItemsView.SelectedItem), source: JourneyPlanTaskList));
            TaskCommentSendMessage.SetBinding(Button.CommandProperty, nameof(PlanogramListViewModel.ConfirmCommand));
        }
    }
}
