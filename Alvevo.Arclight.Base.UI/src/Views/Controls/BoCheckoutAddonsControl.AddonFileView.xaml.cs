/*
 * Builds in code the visual block for one file-type addon: a title made of the addon's translated
 * key followed by a red required marker, then a two-column row with a dashed "Upload" tile on the
 * left and a horizontally scrolling row of attached files on the right. Every changing value comes
 * from bindings on the inherited BindingContext (IsVisible, TranslatedKey, RequiredText, Key,
 * MediaAttachmentItems). Tapping the tile raises AddAttachment_Tapped, and the styles, colors and
 * file item template are looked up by key in this control's Resources, so those keys must be
 * defined before the method runs.
 */
using Alvevo.Arclight.Base.UI.Resources;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        /// <summary>
        /// Each call builds a new tree with its own tap recognizer, so several addon blocks can
        /// exist at once without sharing views or handlers.
        /// </summary>
        private View CreateAddonFileTemplate()
        {
            var stackTemplate = new Xamarin.Forms.StackLayout
            {
                Style = (Xamarin.Forms.Style)this.Resources["templateStackStyle"],
                Spacing = 4
            };
            // Binding the outer stack means the title, the upload tile and the attachments all
            // hide or show together.
            stackTemplate.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, "IsVisible");

            //title label
            var keySpan = new Xamarin.Forms.Span();
            // The key and the required marker are two spans of one label, so the marker follows
            // the key on the same line.
            keySpan.SetBinding(Xamarin.Forms.Span.TextProperty, "TranslatedKey");
            var requiredSpan = new Xamarin.Forms.Span { TextColor = Xamarin.Forms.Color.Red };
            // When RequiredText is empty, only the key text is seen.
            requiredSpan.SetBinding(Xamarin.Forms.Span.TextProperty, "RequiredText");
            var titleLabel = new Xamarin.Forms.Label
            {
                Style = (Xamarin.Forms.Style)this.Resources["LabelMain"],
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        keySpan,
                        requiredSpan
                    }
                }
            };
            // The AutomationId is formatted from Key, so Key "Photo" gives "titlePhoto" and each
            // addon's title can be told apart.
            titleLabel.SetBinding(Xamarin.Forms.Element.AutomationIdProperty, new Xamarin.Forms.Binding("Key", stringFormat: "title{0}"));
            stackTemplate.Children.Add(titleLabel);

            // Column "90,*" gives the 80-wide upload tile a fixed 90-unit column, and the
            // attachment list takes all remaining width.
            var grid = new Xamarin.Forms.Grid
            {
                ColumnDefinitions = (Xamarin.Forms.ColumnDefinitionCollection)new Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("90,*"),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.StartAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Start
            };

            // The recognizer sits on the whole 80x80 tile, so a tap on the border, the glyph or
            // the text all reach AddAttachment_Tapped.
            var addAttachmentTap = new TapGestureRecognizer();
            addAttachmentTap.Tapped += AddAttachment_Tapped;

            //add image grid view
            var addImageGrid = new Xamarin.Forms.Grid
            {
                HeightRequest = 80,
                WidthRequest = 80,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.StartAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                GestureRecognizers =
                {
                    addAttachmentTap
                },
                Children =
                {
                    //border rect
                    new Xamarin.Forms.Shapes.Rectangle
                    {
                        // The dash array "3,4" draws 3 units and leaves a 4-unit gap, scaled by
                        // the stroke thickness of 1, which gives the dashed rounded outline.
                        AutomationId="btnAddImage",
                        RadiusX=10,
                        RadiusY=10,
                        HorizontalOptions=Xamarin.Forms.LayoutOptions.FillAndExpand,
                        VerticalOptions=Xamarin.Forms.LayoutOptions.FillAndExpand,
                        Stroke= new Xamarin.Forms.SolidColorBrush((Xamarin.Forms.Color)Application.Current.Resources["ArcLightBlue"]),
                        StrokeLineCap=Xamarin.Forms.Shapes.PenLineCap.Round,
                        StrokeThickness=1,
                        StrokeDashArray = (Xamarin.Forms.DoubleCollection)new Xamarin.Forms.DoubleCollectionConverter().ConvertFromInvariantString("3,4"),
                    },
                    //inner stack
                    new Xamarin.Forms.StackLayout
                    {
                        HorizontalOptions=Xamarin.Forms.LayoutOptions.FillAndExpand,
                        VerticalOptions=Xamarin.Forms.LayoutOptions.CenterAndExpand,
                        Spacing=0,
                        Children =
                        {
                            //icon label
                            new Xamarin.Forms.Label
                            {
                                // This glyph is created hidden, so only the next glyph and the
                                // "Upload" caption show inside the tile.
                                AutomationId="btnAddImage",
                                Style= (Xamarin.Forms.Style)this.Resources["IconFontArclight"],
                                Text="\uE84B",
                                IsVisible=false,
                                HorizontalTextAlignment=Xamarin.Forms.TextAlignment.Center,
                                VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center
                            },
                            new Xamarin.Forms.Label
                            {
                                Style= (Xamarin.Forms.Style)this.Resources["IconFontArclight"],
                                Text="\uE85F",
                                TextColor=(Xamarin.Forms.Color)this.Resources["ArcLightBlue"],
                                VerticalOptions=LayoutOptions.CenterAndExpand,
                                HorizontalOptions=LayoutOptions.Center,
                                VerticalTextAlignment=TextAlignment.Center,
                                HorizontalTextAlignment=TextAlignment.Center
                            },
                            // label upload images
                            new Xamarin.Forms.Label
                            {
                                Style= (Xamarin.Forms.Style)this.Resources["LabelSecondary"],
                                TextColor=(Xamarin.Forms.Color)this.Resources["ArcLightBlue"],
                                HorizontalOptions=LayoutOptions.Center,
                                VerticalOptions=LayoutOptions.CenterAndExpand,
                                Text=(string)new TranslateExtension { Text = "Upload" }.ProvideValue(null)
                            }
                        }
                    }
                }
            };
            // The native touch animation gives the tile visible tap feedback in the RippleColor
            // resource.
            TouchEffect.SetNativeAnimation(addImageGrid, true);
            TouchEffect.SetNativeAnimationColor(addImageGrid, (Xamarin.Forms.Color)this.Resources["RippleColor"]);

            //add the content to grid
            grid.Children.Add(addImageGrid);

            //attachemnt layout
            var attachmentLayout = new Xamarin.Forms.StackLayout
            {
                AutomationId = "btnAttachedImageCartPage",
                Spacing = 10,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.StartAndExpand,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal
            };

            //set the bindings
            BindableLayout.SetItemTemplate(attachmentLayout, (Xamarin.Forms.DataTemplate)this.Resources["fileAttachmentDataTemplate"]);
            // Each entry of MediaAttachmentItems is rendered through fileAttachmentDataTemplate,
            // and BindableLayout adds or removes children when a bound collection reports changes.
            attachmentLayout.SetBinding(BindableLayout.ItemsSourceProperty, "MediaAttachmentItems");

            // Wrapping the horizontal stack in a scroll view lets many attachments scroll sideways
            // instead of pushing the grid wider than the screen.
            var attachmentScroll = new Xamarin.Forms.ScrollView
            {
                Content = attachmentLayout,
                HorizontalScrollBarVisibility = Xamarin.Forms.ScrollBarVisibility.Always,
                Orientation = Xamarin.Forms.ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            // The upload tile keeps the default column 0, so only the scroll view needs an
            // explicit column.
            Xamarin.Forms.Grid.SetColumn(attachmentScroll, 1);

            grid.Children.Add(attachmentScroll);

            // The grid goes below the title label because a StackLayout places its children in the
            // order they are added.
            stackTemplate.Children.Add(grid);

            // The caller receives the outer stack, and the view's content fills in once a
            // BindingContext is set on it or inherited.
            return stackTemplate;
        }

    }
}
