/*
 * Builds in code, with no XAML, the row view shown for each task in the page's list. A row holds a
 * default product image, the task name over a percentage label and progress bar, and a round check
 * mark. The row binds to TaskName, TaskPercentage, IsTaskRunning and IsTaskCompleted on its
 * binding context, and data triggers change colors when those values change. Styles and colors
 * come from FindResource, which checks the page's resources first and the application's second.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Attributes;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ProgressBar;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PromoComplianceListPage : BaseContentPage<PromoComplianceListViewModel>
	{
		public PromoComplianceListPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each read of this property creates a new DataTemplate. The template calls
		/// CreateTaskItemView for each row it builds, so rows never share controls or triggers.
		/// </summary>
		private DataTemplate TaskItemTemplate => new DataTemplate(CreateTaskItemView);

		private View CreateTaskItemView()
		{
			// The image loads from an embedded resource through FFImageLoading's converter.
			// Nothing here binds its source, so every row shows the same image.
			var image = new CachedImage
			{
				AutomationId = "btnProductImage",
				Source = (Xamarin.Forms.ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.ProductDefaultImg.jpg"),
				Aspect = Aspect.AspectFit,
				Style = (Style)FindResource("FFImageSize")
			};

			var imageBorder = new SfBorder
			{
				IsVisible = true,
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)FindResource("SFBorderImage"),
				HeightRequest = 32,
				WidthRequest = 32,
				BorderWidth = 0,
				Content = image
			};

			var titleLabel = new Label
			{
				Style = (Style)FindResource("LabelMain")
			};
			// The AutomationId is "title" followed by the task name, for example "titleRestock"
			// when TaskName is "Restock". Rows therefore get distinct ids when their task names
			// differ.
			titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("TaskName", stringFormat: "title{0}"));
			titleLabel.SetBinding(Label.TextProperty, "TaskName");

			var percentageLabel = new Label
			{
				Style = (Style)FindResource("LabelSecondaryBold"),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};

			// These two triggers set the percentage text color from IsTaskRunning: DangerColor
			// when it is false, DarkSuccessColor when it is true.
			var notRunningTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsTaskRunning"), Value = "False" };
			notRunningTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("DangerColor") });
			percentageLabel.Triggers.Add(notRunningTrigger);

			var runningTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsTaskRunning"), Value = "True" };
			runningTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("DarkSuccessColor") });
			percentageLabel.Triggers.Add(runningTrigger);

			var percentageSpan = new Span();
			percentageSpan.SetBinding(Span.TextProperty, "TaskPercentage");
			// The bound span and the literal "%" span combine, so a TaskPercentage of 45 displays
			// as "45%".
			percentageLabel.FormattedText = new FormattedString { Spans = { percentageSpan, new Span { Text = "%" } } };

			var progressBar = new SfLinearProgressBar
			{
				VerticalOptions = LayoutOptions.Center,
				IsIndeterminate = false,
				HeightRequest = 8,
				CornerRadius = 16,
				AnimationDuration = 0,
				TrackColor = (Color)FindResource("GreyBaseBackground"),
				TrackHeight = 8
			};
			Grid.SetColumn(progressBar, 1);
			// The bar binds to the same TaskPercentage as the label, so the two stay in step. With
			// AnimationDuration set to 0, the bar jumps to a new value instead of animating.
			progressBar.SetBinding(ProgressBarBase.ProgressProperty, "TaskPercentage");
			// SetDynamicResource keeps the bar tied to the resource key, so replacing
			// DarkSuccessColor later recolors the bar. Values fetched with FindResource are read
			// only once.
			progressBar.SetDynamicResource(ProgressBarBase.ProgressColorProperty, "DarkSuccessColor");

			// The 1.2 and 8.8 star widths give the percentage about 12% of the width and the bar
			// about 88%. The grid starts hidden.
			var progressGrid = new Grid
			{
				IsVisible = false,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(8.8, GridUnitType.Star) }
				}
			};
			progressGrid.Children.Add(percentageLabel);
			progressGrid.Children.Add(progressBar);

			var textStack = new StackLayout
			{
				Margin = new Thickness(8, 0),
				Spacing = 4,
				VerticalOptions = LayoutOptions.Center,
				Children = { titleLabel, progressGrid }
			};
			Grid.SetColumn(textStack, 1);

			// The glyph is drawn in the FontAwesomeSolid family. Its starting gray is replaced by
			// the IsTaskCompleted triggers below.
			var checkLabel = new Label
			{
				FontSize = 13,
				Style = (Style)FindResource("IconFontArclight"),
				Text = "\uF00C",
				FontFamily = (string)FindResource("FontAwesomeSolid"),
				TextColor = (Color)FindResource("Gray"),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			// The AutomationId is "checkCircle" followed by the task name, matching the pattern
			// used for the title.
			checkLabel.SetBinding(Element.AutomationIdProperty, new Binding("TaskName", stringFormat: "checkCircle{0}"));
			Grid.SetColumn(checkLabel, 2);

			var checkNotCompletedTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsTaskCompleted"), Value = "False" };
			checkNotCompletedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("Gray") });
			checkLabel.Triggers.Add(checkNotCompletedTrigger);

			var checkCompletedTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsTaskCompleted"), Value = "True" };
			checkCompletedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
			checkLabel.Triggers.Add(checkCompletedTrigger);

			// A corner radius of 13 on a 26 by 26 border makes it a circle.
			var checkBorder = new SfBorder
			{
				VerticalOptions = LayoutOptions.Center,
				IsVisible = true,
				BorderWidth = 2,
				Style = (Style)FindResource("SFBorderImage"),
				HeightRequest = 26,
				WidthRequest = 26,
				CornerRadius = new Thickness(13),
				Content = checkLabel
			};
			Grid.SetColumn(checkBorder, 2);
			checkBorder.SetDynamicResource(SfBorder.BorderColorProperty, "Gray");

			// When the task is not completed, the border is a gray ring on white. When it is
			// completed, the border fills with DarkSuccessColor and the check turns white.
			var borderNotCompletedTrigger = new DataTrigger(typeof(SfBorder)) { Binding = new Binding("IsTaskCompleted"), Value = "False" };
			borderNotCompletedTrigger.Setters.Add(new Setter { Property = SfBorder.BorderColorProperty, Value = FindResource("Gray") });
			borderNotCompletedTrigger.Setters.Add(new Setter { Property = SfBorder.BackgroundColorProperty, Value = Color.White });
			checkBorder.Triggers.Add(borderNotCompletedTrigger);

			var borderCompletedTrigger = new DataTrigger(typeof(SfBorder)) { Binding = new Binding("IsTaskCompleted"), Value = "True" };
			borderCompletedTrigger.Setters.Add(new Setter { Property = SfBorder.BorderColorProperty, Value = FindResource("DarkSuccessColor") });
			borderCompletedTrigger.Setters.Add(new Setter { Property = SfBorder.BackgroundColorProperty, Value = FindResource("DarkSuccessColor") });
			checkBorder.Triggers.Add(borderCompletedTrigger);

			// The image and check columns size to their content, and the text column takes the
			// width left over.
			var rowGrid = new Grid
			{
				Padding = new Thickness(0, 14),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			rowGrid.Children.Add(imageBorder);
			rowGrid.Children.Add(textStack);
			rowGrid.Children.Add(checkBorder);

			// The -16 margin cancels the root's 16 padding, so the separator spans the full row
			// width.
			var separator = new BoxView
			{
				Margin = new Thickness(-16, 0),
				Style = (Style)FindResource("Separator")
			};

			var root = new StackLayout
			{
				Padding = new Thickness(16, 0),
				Style = (Style)FindResource("BaseStackLayout"),
				Spacing = 0
			};
			root.Children.Add(rowGrid);
			root.Children.Add(separator);
			return root;
		}

		/// <summary>
		/// This returns null when neither dictionary has the key. A reference cast such as (Style)
		/// then passes null on, but an unboxing cast such as (Color) throws.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			object appValue = null;
			// If there is no current application or it has no resources, appValue stays null.
			Application.Current?.Resources?.TryGetValue(key, out appValue);
			return appValue;
		}
	}
}
