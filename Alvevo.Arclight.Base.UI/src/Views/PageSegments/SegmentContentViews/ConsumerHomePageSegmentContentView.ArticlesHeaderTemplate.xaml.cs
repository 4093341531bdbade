/*
 * Builds, in code, the articles header of the consumer home page: a vertical stack holding a
 * two-column grid, then a separator. The left column holds a translated articles label, and the
 * right column holds a view-all label and an icon glyph. LoadDataTemplate resolves styles through
 * FindStyle, which reads parentValues, so parentValues should be set before that call for parent
 * resources to be found.
 */
namespace Alvevo.Arclight.Base.UI.Views.PageSegments.SegmentContentViews {
	using System.Collections.Generic;
	using global::Alvevo.Arclight.Base.UI.Resources;
	using global::Xamarin.Forms;
	using global::Xamarin.Forms.Internals;
	using global::Xamarin.Forms.Xaml;
	using global::Xamarin.Forms.Xaml.Internals;
	
	
	public partial class ConsumerHomePageSegmentContentView : global::Xamarin.Forms.ContentView {
		
		private sealed partial class ArticlesHeaderTemplateLoader {
			internal object[] parentValues;
			
			internal object LoadDataTemplate() {
				var container = new StackLayout();
				// Gives each template instance its own name scope, so names inside it stay apart
				// from the page's names.
				NameScope.SetNameScope(container, new NameScope());
				container.Margin = new Thickness(0, 0, 0, 4);
				container.Orientation = StackOrientation.Vertical;
				
				var header = new Grid();
				// Two equal star columns split the width in half, and articlesLabel stays in the
				// default column 0.
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				header.HorizontalOptions = LayoutOptions.FillAndExpand;
				
				var articlesLabel = new Label();
				articlesLabel.Style = FindStyle("LabelSecondaryBold");
				articlesLabel.Text = Translate("Articles");
				articlesLabel.VerticalOptions = LayoutOptions.Center;
				header.Children.Add(articlesLabel);
				
				var viewAllStack = new StackLayout();
				// Column 1 is the right half, and End then pins the stack to that half's right
				// edge.
				Grid.SetColumn(viewAllStack, 1);
				viewAllStack.HorizontalOptions = LayoutOptions.End;
				viewAllStack.Orientation = StackOrientation.Horizontal;
				viewAllStack.VerticalOptions = LayoutOptions.Center;
				viewAllStack.GestureRecognizers.Add(new TapGestureRecognizer());
				
				var viewAllLabel = new Label();
				viewAllLabel.HorizontalOptions = LayoutOptions.End;
				viewAllLabel.Style = FindStyle("LabelSecondaryBold");
				viewAllLabel.Text = Translate("ViewAll");
				viewAllLabel.VerticalOptions = LayoutOptions.Center;
				viewAllStack.Children.Add(viewAllLabel);
				
				var viewAllIcon = new Label();
				viewAllIcon.Style = FindStyle("IconFontArclight");
				viewAllIcon.Text = "\uE85C";
				viewAllIcon.VerticalOptions = LayoutOptions.Center;
				viewAllStack.Children.Add(viewAllIcon);
				
				header.Children.Add(viewAllStack);
				container.Children.Add(header);
				
				var separator = new BoxView();
				separator.Style = FindStyle("Separator");
				separator.VerticalOptions = LayoutOptions.Start;
				container.Children.Add(separator);
				
				return container;
			}
			
			/// <summary>
			/// Walks parentValues in order and returns the first match from a visual element's or
			/// application's resources, then falls back to Application.Current. A found value that
			/// is not a Style throws InvalidCastException.
			/// </summary>
			private Style FindStyle(string key) {
				if (parentValues != null) {
					foreach (object parent in parentValues) {
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value)) {
							return (Style)value;
						}
						if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out object appValue)) {
							return (Style)appValue;
						}
					}
				}
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object currentValue)) {
					return (Style)currentValue;
				}
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
			
			private static string Translate(string text) {
				var extension = new TranslateExtension();
				extension.Text = text;
				// Uses a new empty service provider, so the extension gets no context from the
				// surrounding XAML.
				return (string)((IMarkupExtension)extension).ProvideValue(new XamlServiceProvider());
			}
		}
	}
}
