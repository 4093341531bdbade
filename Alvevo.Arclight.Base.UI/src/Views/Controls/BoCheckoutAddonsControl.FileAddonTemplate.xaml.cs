/*
 * Builds the data template that renders one file addon in the checkout addons control. Styles and
 * item templates are looked up by key, first in the control's resources and then in the
 * application's. Each generated view binds to the addon item: its visibility follows IsVisible,
 * its title label joins TranslatedKey with RequiredText shown in red, and MediaAttachmentItems
 * fill a horizontally scrolling row.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Alvevo.Arclight.Base.Core;
using Syncfusion.XForms.ComboBox;
using System.Linq.Expressions;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
	public partial class BoCheckoutAddonsControl : ContentView
	{
		private DataTemplate CreateFileAddonTemplate()
		{
			// The factory runs each time the template is realized, so every addon item gets its
			// own new view tree, and that tree's bindings resolve against the item's
			// BindingContext.
			return new DataTemplate(() =>
			{
				var container = new StackLayout
				{
					Style = (Style)FindStaticResource("templateStackStyle"),
					Spacing = 4d
				};
				container.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

				var titleLabel = new Label();
				// If Key is "Photo", the AutomationId becomes "titlePhoto".
				titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("Key", stringFormat: "title{0}"));
				titleLabel.Style = (Style)FindStaticResource("LabelMain");

				var titleSpan = new Span();
				titleSpan.SetBinding(Span.TextProperty, "TranslatedKey");
				var requiredSpan = new Span();
				requiredSpan.SetBinding(Span.TextProperty, "RequiredText");
				requiredSpan.TextColor = Color.Red;

				// Using two spans lets the title and the red required marker share one label while
				// keeping their own colors.
				var formattedTitle = new FormattedString();
				formattedTitle.Spans.Add(titleSpan);
				formattedTitle.Spans.Add(requiredSpan);
				titleLabel.FormattedText = formattedTitle;
				container.Children.Add(titleLabel);

				var scrollView = new ScrollView
				{
					HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
					Orientation = ScrollOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center
				};

				var attachmentsLayout = new StackLayout
				{
					Spacing = 10d,
					AutomationId = "btnAttachedImageOrderPage"
				};
				// Each attachment is drawn with the shared resource template; if the key is not
				// found, null is set.
				attachmentsLayout.SetValue(BindableLayout.ItemTemplateProperty, FindStaticResource("fileAttachmentDataTemplate"));
				attachmentsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "MediaAttachmentItems");
				attachmentsLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
				attachmentsLayout.Orientation = StackOrientation.Horizontal;

				scrollView.Content = attachmentsLayout;
				container.Children.Add(scrollView);
				return container;
			});
		}

		private object FindStaticResource(string key)
		{
			// Local resources are checked first, so they override application-wide ones. When
			// neither has the key, null is returned, and the Style casts above then give no style.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
