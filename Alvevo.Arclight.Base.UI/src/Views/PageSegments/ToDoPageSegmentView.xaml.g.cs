using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
	public partial class ToDoPageSegmentView : Alvevo.Arclight.Base.UI.Views.BaseSimpleContentView
	{
		private sealed partial class es
		{
			internal object LoadDataTemplate()
			{
				var stack = new Grid
				{
					StyleId = "Stack",
					Padding = new Thickness(16, 0),
					ColumnDefinitions = new ColumnDefinitionCollection
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star }
					},
					RowSpacing = 0
				};

				var dateLabel = new Label { StyleId = "DateLabel" };

				var line = new Line { Style = (Style)FindResource("DottedLine") };
				stack.Children.Add(line);

				var indicator = new Label
				{
					BackgroundColor = (Color)FindResource("GreyBaseBackground"),
					Style = (Style)FindResource("Indicator"),
					TextColor = (Color)FindResource("LightGray")
				};

				var trigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("TextColor", source: dateLabel),
					Value = FindResource("ArcLightBlue")
				};
				trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("ArcLightBlue") });
				indicator.Triggers.Add(trigger);
				stack.Children.Add(indicator);

				Grid.SetColumn(dateLabel, 1);
				dateLabel.Padding = new Thickness(0, 16);
				dateLabel.AutomationId = "textDate";
				dateLabel.FontSize = 14;
				dateLabel.Style = (Style)FindResource("LabelMain");
				dateLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Key", stringFormat: "{0: dd MMM yyyy}", source: stack));
				dateLabel.SetBinding(Label.TextColorProperty, new Binding("BindingContext.Key", converter: (IValueConverter)FindResource("ScheduleHeaderDateConverter"), source: stack));
				stack.Children.Add(dateLabel);

				return stack;
			}

			private object FindResource(string key)
			{
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}

				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;

				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
