/*
 * Builds in code the visual tree for one attachment tile: a fixed 80 by 80 rounded frame that
 * stacks an image thumbnail, a PDF icon and a file name label, all bound by property name to the
 * tile's binding context. IsPdf decides which of the image and the icon is visible. Styles, colors
 * and the converter are read from Application.Current resources, so those keys must exist before
 * this runs, or the indexer lookup throws.
 */
using System;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
	public partial class EditFinishGoodItemView : ContentView
	{
		private sealed partial class AttachmentTemplateLoader
		{
			/// <summary>
			/// Creates new elements on every call, so no two tiles share views.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// DownsampleToViewSize decodes the picture at the displayed 45-unit size rather
				// than at full resolution.
				var image = new FFImageLoading.Forms.CachedImage
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Aspect = Aspect.AspectFill,
					DownsampleToViewSize = true
				};
				// Binding paths are plain strings, so renaming ImageToDisplay, IsPdf or FileName
				// on the item breaks the binding without a compile error.
				image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding { Path = "ImageToDisplay" });

				var imageBorder = new Syncfusion.XForms.Border.SfBorder
				{
					AutomationId = "imgProductImage",
					Margin = new Thickness(0,4,0,0),
					HeightRequest=45,
					WidthRequest=45,
					Style = (Style)Application.Current.Resources["SFBorderImage"],
					Content = image,
					BorderWidth = 0,
					CornerRadius = new Thickness (10.0),
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				// The inverted IsPdf hides the thumbnail for PDFs, and the binding on the icon
				// below shows it, so exactly one of the two is visible.
				imageBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding
				{
					Path = "IsPdf",
					Converter = (IValueConverter)Application.Current.Resources["InverseBoolConverter"]
				});

				var pdfIcon = new Label
				{
					Style = (Style)Application.Current.Resources["IconFontArclight"],
					Text = "\uE810",
					Margin = new Thickness(0,4,0,0),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 24,
					HorizontalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
					VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
				};
				pdfIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsPdf" });

				var fileName = new Label
				{
					Style = (Style)Application.Current.Resources["LabelSecondary"],
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Margin = new Thickness(0,0,0,4),
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
					FontSize = 10,
					MaxLines = 2,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				// Two lines with tail truncation keep long names inside the fixed tile.
				fileName.SetBinding(Label.TextProperty, new Binding { Path = "FileName" });

				// IsClippedToBounds makes the children follow the 10-unit rounded corners.
				var frame = new Frame { BorderColor = (Color)Application.Current.Resources["VeryLightGray"],
					CornerRadius = 10f, Padding = new Thickness (0.0),
					Content = new StackLayout ()
					{
						Orientation = StackOrientation.Vertical,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Spacing = 0.0,
						Children =
						{
							imageBorder,
							pdfIcon,
							fileName
						}
					},
					WidthRequest = 80.0,
					HeightRequest = 80.0,
					HorizontalOptions = LayoutOptions.Start,
					IsClippedToBounds = true,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				// The "." path passes the whole item, not one of its properties, as the touch
				// command parameter.
				frame.SetBinding(TouchEffect.CommandParameterProperty, new Binding ("."));
				frame.SetValue(TouchEffect.NativeAnimationProperty, true);
				frame.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)Application.Current.Resources["RippleColor"]);
				return frame;
			}
		}
	}
}
