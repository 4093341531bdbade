/*
 * Builds the header cell template for list groups: a white stack holding a label bound to the
 * group's Key through a date converter, with a separator below. Styles and the converter come from
 * the page's resources, else the application's.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class PushNotificationsPage : BaseContentPage<PushNotificationsViewModel>
	{
		DataTemplate CreateGroupHeaderTemplate()
		{
			// The factory runs for each header cell created, so no views are shared between
			// groups.
			return new DataTemplate(() =>
			{
				var label = new Label
				{
					BackgroundColor = Color.White,
					Style = (Style)FindResource("LabelMain")
				};
				label.SetBinding(Label.TextProperty, new Binding("Key", converter: (IValueConverter)FindResource("DateConverter")));

				var separator = new BoxView
				{
					Style = (Style)FindResource("Separator")
				};

				var layout = new StackLayout
				{
					Padding = new Thickness(16, 16, 16, 0),
					BackgroundColor = Color.White,
					Spacing = 16
				};
				layout.Children.Add(label);
				layout.Children.Add(separator);

				return new ViewCell { View = layout };
			});
		}

		/// <summary>
		/// Returns null when neither dictionary has the key.
		/// </summary>
		object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
