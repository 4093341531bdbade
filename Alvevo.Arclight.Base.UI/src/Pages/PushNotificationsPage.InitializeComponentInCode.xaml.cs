/*
 * Builds the notifications page's visual tree by hand: a bound title and a two-button menu, then a
 * grid that switches between an empty-state view and a list grouped by "Date".
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.ThemeThumbs;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
namespace Alvevo.Arclight.Base.UI.Pages;

public partial class PushNotificationsPage : BaseContentPage<PushNotificationsViewModel> {
	/// <summary>
	/// The list shares the data source and templates stored in the page resources, so those are
	/// created before the list.
	/// </summary>
	private void InitializeComponent() {
		INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);
		nameScope.RegisterName("This", this);
		StyleId = StyleId ?? "This";
		var groupHeaderTemplate = new DataTemplate();
		nameScope.RegisterName("GroupHeaderTemplate", groupHeaderTemplate);
		This = this;
		GroupHeaderTemplate = groupHeaderTemplate;

		SetBinding(TitleProperty, "Title");
		SetValue(BackgroundColorProperty, Color.White);
		SetValue(HideBackButtonProperty, false);
		SetValue(IsMenuButtonVisibleProperty, true);
		SetBinding(IsMenuVisibleProperty, "IsMenuVisible");
		SetValue(IsTopBarVisibleProperty, true);
		SetValue(NavigationPage.HasNavigationBarProperty, false);
		SetBinding(ShowMenuCommandProperty, "ShowMenuCommand");

		var dataSource = new Syncfusion.DataSource.DataSource();
		dataSource.GroupDescriptors.Add(new GroupDescriptor {
			PropertyName = "Date"
		});
		Resources.Add("dataSource", dataSource);
		((IDataTemplate)groupHeaderTemplate).LoadTemplate = new nb {
			parentValues = new object[] { groupHeaderTemplate, this },
			root = this
		}.LoadDataTemplate;
		Resources.Add("headerTemplate", groupHeaderTemplate);
		var notificationDataTemplate = new DataTemplate();
		((IDataTemplate)notificationDataTemplate).LoadTemplate = new nc {
			parentValues = new object[] { notificationDataTemplate, this },
			root = this
		}.LoadDataTemplate;
		Resources.Add("notificationDataTemplate", notificationDataTemplate);

		var menuContent = new StackLayout {
			Padding = new Thickness(6, 0)
		};
		menuContent.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

		var markAllAsReadButton = new SfButton();
		markAllAsReadButton.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);
		markAllAsReadButton.SetBinding(SfButton.CommandProperty, "MarkAllAsReadCommand");
		markAllAsReadButton.SetValue(SfBorder.HasShadowProperty, false);
		markAllAsReadButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		markAllAsReadButton.SetValue(VisualElement.WidthRequestProperty, -1d);
		var markAllAsReadLabel = new Label {
			FontSize = 14,
			Style = (Style)Application.Current.Resources["LabelMain"],
			Text = (string)((IMarkupExtension)new TranslateExtension { Text = "MarkAllAsRead" }).ProvideValue(null)
		};
		markAllAsReadButton.SetValue(SfButton.ContentProperty, markAllAsReadLabel);
		menuContent.Children.Add(markAllAsReadButton);

		var deleteAllButton = new SfButton();
		deleteAllButton.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);
		deleteAllButton.SetBinding(SfButton.CommandProperty, "DeleteAllCommand");
		deleteAllButton.SetValue(SfBorder.HasShadowProperty, false);
		deleteAllButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		deleteAllButton.SetValue(VisualElement.WidthRequestProperty, -1d);
		var deleteAllLabel = new Label {
			FontSize = 14,
			Style = (Style)Application.Current.Resources["LabelMain"],
			Text = (string)((IMarkupExtension)new TranslateExtension { Text = "DeleteAll" }).ProvideValue(null)
		};
		deleteAllButton.SetValue(SfButton.ContentProperty, deleteAllLabel);
		menuContent.Children.Add(deleteAllButton);
		SetValue(MenuContentProperty, menuContent);

		var topBarContent = new Grid {
			ColumnDefinitions = {
				new ColumnDefinition { Width = GridLength.Star },
				new ColumnDefinition { Width = GridLength.Auto }
			},
			RowSpacing = 0
		};
		topBarContent.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
		var titleLabel = new Label {
			Style = (Style)Application.Current.Resources["HeaderTitleLeft"]
		};
		titleLabel.SetBinding(Label.TextProperty, "Title");
		topBarContent.Children.Add(titleLabel);
		SetValue(TopBarContentProperty, topBarContent);

		var contentGrid = new Grid();
		contentGrid.SetBinding(StateLayout.CurrentStateProperty, "CurrentState");
		contentGrid.BackgroundColor = (Color)Application.Current.Resources["GreyBaseBackground"];

		var emptyStateView = new StateView();
		emptyStateView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
		emptyStateView.SetValue(StateView.StateKeyProperty, State.Empty);
		emptyStateView.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
		var emptyRefreshView = new RefreshView();
		emptyRefreshView.SetBinding(RefreshView.CommandProperty, "ReloadCommand");
		emptyRefreshView.HorizontalOptions = LayoutOptions.FillAndExpand;
		emptyRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
		emptyRefreshView.VerticalOptions = LayoutOptions.FillAndExpand;
		var emptyContent = new StackLayout {
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center
		};
		emptyContent.Children.Add(new EmptySearchView());
		var emptyLabel = new Label {
			FontSize = 20,
			HorizontalTextAlignment = TextAlignment.Center,
			Style = (Style)Application.Current.Resources["LabelMain"],
			Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NoNotificationsFound" }).ProvideValue(null),
			VerticalTextAlignment = TextAlignment.Center
		};
		emptyContent.Children.Add(emptyLabel);
		emptyRefreshView.Content = new ScrollView {
			Content = emptyContent
		};
		emptyStateView.SetValue(ContentView.ContentProperty, emptyRefreshView);
		((ICollection<StateView>)contentGrid.GetValue(StateLayout.StateViewsProperty)).Add(emptyStateView);

		var listRefreshView = new RefreshView();
		listRefreshView.SetBinding(RefreshView.CommandProperty, "ReloadCommand");
		listRefreshView.HorizontalOptions = LayoutOptions.FillAndExpand;
		listRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
		listRefreshView.VerticalOptions = LayoutOptions.FillAndExpand;
		var notificationsListView = new SfListView {
			AutoFitMode = AutoFitMode.Height,
			BackgroundColor = Color.White,
			DataSource = dataSource,
			GroupHeaderTemplate = groupHeaderTemplate,
			IsScrollBarVisible = true,
			ItemTemplate = notificationDataTemplate
		};
		notificationsListView.SetBinding(SfListView.ItemsSourceProperty, "Notifications");
		notificationsListView.LoadMoreOption = LoadMoreOption.AutoOnScroll;
		notificationsListView.SelectionBackgroundColor = Color.Transparent;
		notificationsListView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
		notificationsListView.Behaviors.Add(new SfListViewAnimationBehavior());
		listRefreshView.Content = notificationsListView;
		contentGrid.Children.Add(listRefreshView);
		Content = contentGrid;
	}
}
