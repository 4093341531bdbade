/*
 * Builds, in code, the row view that the task list's data template creates for each task item.
 * Each row is a vertical stack: a three-column grid with a task-type icon, the task name and an
 * optional delivery line, and status icons, followed by a separator. The task-type icon starts
 * with a default glyph, and data triggers swap it to the glyph paired with the bound task type.
 * Styles, fonts and colors come from FindResource, which looks in the page's resources and then
 * the application's.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilation.XamlCompilationOptions.Compile)]
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class TasksPage : BaseContentPage<TasksViewModel>
	{
		private const string DefaultTaskIcon = "\uE8FC";

		/// <summary>
		/// Pairs each task type string with its glyph. The keys are distinct, so at most one
		/// trigger built from this table matches a given task.
		/// </summary>
		private static readonly (string TaskType, string Glyph)[] TaskTypeIcons =
		{
			("check_in", "\uE8FC"),
			("check_out", "\uE8FD"),
			("send_attachments", "\uE853"),
			("send_notes", "\uE8FF"),
			("take_count_take_order", "\uE903"),
			("take_order", "\uE864"),
			("report_stock_share_of_shelf", "\uE909"),
			("report_stock_availability", "\uE86A"),
			("collect_payment", "\uE854"),
			("return", "\uE902"),
			("delivery", "\uE80C"),
			("invoice", "\uE916"),
			("planogram", "\uE939"),
			("promo_compliance", "\uE827"),
			("question", "\uE94D"),
			("share_of_shelf_advanced", "\uE94F"),
			("stock_count_advanced", "\uE818"),
			("price_check", "\uE938"),
		};

		public TasksPage()
		{
			InitializeComponent();
		}

		private DataTemplate CreateTaskItemTemplate()
		{
			// Passes the factory rather than a built view, so each list item gets its own fresh
			// view tree.
			return new DataTemplate(CreateTaskItemView);
		}

		private View CreateTaskItemView()
		{
			var root = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};

			// Column 0 takes the icon's width, column 1 takes the remaining width for the text,
			// and column 2 takes the status icon's width.
			var grid = new Grid
			{
				Padding = new Thickness(16),
				ColumnSpacing = 0,
				RowSpacing = 0,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};

			// No column is set on the icon, so the grid places it in column 0.
			grid.Children.Add(CreateTaskTypeIcon());

			var textStack = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetColumn(textStack, 1);

			var nameLabel = new Label
			{
				FontSize = 14,
				Style = (Style)FindResource("LabelMain"),
				VerticalTextAlignment = TextAlignment.Center
			};
			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			var cannotPerformTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("CanPerform"),
				Value = "false"
			};
			cannotPerformTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Gray });
			nameLabel.Triggers.Add(cannotPerformTrigger);
			textStack.Children.Add(nameLabel);

			var deliveryLabel = new Label();
			// The delivery line is shown only when the bound IsTripV2DeliveryTask is true.
			deliveryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTripV2DeliveryTask"));
			deliveryLabel.SetBinding(Label.TextProperty, new Binding("DeliveryDocumentNumberAndStatusString"));
			deliveryLabel.Style = (Style)FindResource("LabelSecondary");
			textStack.Children.Add(deliveryLabel);

			grid.Children.Add(textStack);

			// All three status icons sit in the same cell of column 2, and only their visibility
			// bindings decide which one shows. If more than one flag is true, the icons overlap.
			grid.Children.Add(CreateStatusIcon("IsCompleted", "\uE8E1", "GreenColor"));
			grid.Children.Add(CreateStatusIcon("IsPendingUpload", "\uE85A", "WarningColor"));
			grid.Children.Add(CreateStatusIcon("IsNotPerformed", "\uE85A", "LightGray"));

			root.Children.Add(grid);

			var separator = new BoxView
			{
				Margin = new Thickness(16, 0),
				Style = (Style)FindResource("Separator")
			};
			root.Children.Add(separator);

			return root;
		}

		private Label CreateTaskTypeIcon()
		{
			var icon = new Label
			{
				Margin = new Thickness(0, 0, 8, 0),
				FontSize = 24,
				Style = (Style)FindResource("IconFontArclight"),
				Text = DefaultTaskIcon,
				VerticalTextAlignment = TextAlignment.Center
			};

			// One trigger is built per table entry. For example, a task whose Task.TaskType is
			// "invoice" gets the glyph paired with "invoice". A type missing from the table keeps
			// DefaultTaskIcon, which is the same string as the "check_in" glyph.
			foreach (var (taskType, glyph) in TaskTypeIcons)
			{
				var trigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("Task.TaskType"),
					Value = taskType
				};
				trigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = glyph });
				icon.Triggers.Add(trigger);
			}

			return icon;
		}

		private Label CreateStatusIcon(string visibilityPath, string glyph, string colorKey)
		{
			var icon = new Label();
			Grid.SetColumn(icon, 2);
			// Each icon's AutomationId is built from the bound Name, so Name "Delivery" gives
			// "checkCircleDelivery". All three status icons in a row get the same value.
			icon.SetBinding(Element.AutomationIdProperty, new Binding("Name", stringFormat: "checkCircle{0}"));
			icon.FontFamily = (string)FindResource("FontArclight");
			icon.FontSize = 30;
			icon.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
			icon.Text = glyph;
			// colorKey must resolve to a Color resource, because unboxing the null from a missing
			// key throws.
			icon.TextColor = (Color)FindResource(colorKey);
			return icon;
		}

		private object FindResource(string key)
		{
			// Page resources are searched first, so a page key overrides an application key with
			// the same name. If neither has the key, the method returns null.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
