/*
 * Builds, in code, the tile shown for each task item. The tile is a Grid whose tap runs
 * PerformTaskAsyncCommand on the nearest ancestor PerformTaskViewModel, passing the tapped item.
 * It holds a bordered icon whose glyph and styles switch through data triggers on the item's state
 * and GenericName. A title below shows Name. Style resources are looked up from this view up
 * through its parents, then in the application resources.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PerformTaskPageSegmentView : BaseSimpleContentView
	{
		private object LoadTaskItemTemplate()
		{
			var layout = new Grid();
			layout.Style = (Style)FindStaticResource("TaskIconLayout");

			var tapGesture = new TapGestureRecognizer();
			// The command comes from the nearest ancestor whose BindingContext is a
			// PerformTaskViewModel, since the tile's own context is the task item.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
				new Binding("PerformTaskAsyncCommand",
					source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PerformTaskViewModel))));
			// Path "." passes the whole bound task item as the command parameter.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			layout.GestureRecognizers.Add(tapGesture);

			var iconBorder = new SfBorder();
			iconBorder.Style = (Style)FindStaticResource("TaskIconBorder");
			AddStyleTrigger(iconBorder, typeof(SfBorder), "IsCompleted", "TaskIconBorderActive");
			AddStyleTrigger(iconBorder, typeof(SfBorder), "IsPendingUpload", "TaskIconBorderPending");
			AddStyleTrigger(iconBorder, typeof(SfBorder), "IsNotPerformed", "TaskIconBorder");

			var iconLabel = new Label();
			// For example, Name "CheckIn" yields AutomationId "btnCheckIn".
			iconLabel.SetBinding(Element.AutomationIdProperty, new Binding("Name", stringFormat: "btn{0}"));
			iconLabel.Style = (Style)FindStaticResource("TaskIcon");
			// Each trigger sets the glyph when GenericName equals the translated task name; with
			// no match, the label keeps whatever text the TaskIcon style gives it.
			AddIconTrigger(iconLabel, "CheckIn", "\uE8FC");
			AddIconTrigger(iconLabel, "CheckOut", "\uE8FD");
			AddIconTrigger(iconLabel, "TakePhoto", "\uE87F");
			AddIconTrigger(iconLabel, "TakeNote", "\uE8FF");
			AddIconTrigger(iconLabel, "ReportNnd", "\uE86A");
			AddIconTrigger(iconLabel, "ReportForwardStock", "\uE909");
			AddIconTrigger(iconLabel, "TakeCountTakeOrder", "\uE903");
			AddIconTrigger(iconLabel, "StockCount", "\uE818");
			AddIconTrigger(iconLabel, "Return", "\uE902");
			AddIconTrigger(iconLabel, "Invoice", "\uE916");
			AddIconTrigger(iconLabel, "CollectPayment", "\uE854");
			AddIconTrigger(iconLabel, "Planogram", "\uE939");
			AddIconTrigger(iconLabel, "PromoCompliance", "\uE827");
			AddIconTrigger(iconLabel, "Question", "\uE94D");
			AddIconTrigger(iconLabel, "ShareOfShelf", "\uE94F");
			AddIconTrigger(iconLabel, "StockCountAdvanced", "\uE818");
			AddIconTrigger(iconLabel, "PriceCheck", "\uE938");
			AddStyleTrigger(iconLabel, typeof(Label), "IsCompleted", "TaskIconActive");
			AddStyleTrigger(iconLabel, typeof(Label), "IsPendingUpload", "TaskIconPending");
			AddStyleTrigger(iconLabel, typeof(Label), "IsNotPerformed", "TaskIcon");

			iconBorder.Content = iconLabel;
			layout.Children.Add(iconBorder);

			var titleLabel = new Label();
			titleLabel.Style = (Style)FindStaticResource("TaskTitle");
			titleLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			// Long names are cut to two lines and end in an ellipsis.
			titleLabel.MaxLines = 2;
			titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
			layout.Children.Add(titleLabel);

			return layout;
		}

		/// <summary>
		/// Swaps in the style named styleKey while the bound item property at path matches "True".
		/// </summary>
		private void AddStyleTrigger(VisualElement target, Type targetType, string path, string styleKey)
		{
			var trigger = new DataTrigger(targetType)
			{
				Binding = new Binding(path),
				Value = "True"
			};
			trigger.Setters.Add(new Setter { Property = VisualElement.StyleProperty, Value = FindStaticResource(styleKey) });
			target.Triggers.Add(trigger);
		}

		private static void AddIconTrigger(Label icon, string taskName, string glyph)
		{
			var trigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("GenericName"),
				Value = new TranslateExtension { Text = taskName }.ProvideValue(null)
			};
			trigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = glyph });
			icon.Triggers.Add(trigger);
		}

		/// <summary>
		/// Returns the first resource found under key from this element up its Parent chain, then
		/// in Application.Current. It returns null if none is found, which leaves the cast style
		/// null.
		/// </summary>
		private object FindStaticResource(string key)
		{
			Element element = this;
			while (element != null)
			{
				if (element is VisualElement visualElement && visualElement.Resources != null
					&& visualElement.Resources.TryGetValue(key, out var value))
				{
					return value;
				}
				// Before the view is attached, Parent is null, so only this view's and the
				// application's resources are searched.
				element = element.Parent;
			}

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
			{
				return appValue;
			}

			return null;
		}
	}
}
