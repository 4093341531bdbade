/*
 * Builds in code the view for one insight item and returns it for the page to use. The view is a
 * three-column grid: an index, an optional product thumbnail with a name, a currency amount, a
 * "New" badge and a colored growth indicator. Every shown value comes from bindings to properties
 * of the view's binding context. Styles, colors and fonts are read through GetResource.
 * DataTriggers built by CreateIconTrigger and CreateVisibilityTrigger change glyphs, colors and
 * text while a bound flag is true.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;

using FFImageLoading.Forms;

using Syncfusion.XForms.Border;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    /// <summary>
    /// New Native Insights Page Class.
    /// </summary>
    public partial class NewNativeInsightsPage : BaseContentPage<NewNativeInsightsViewModel> {
        private View LoadDataTemplate () {
            // Column 0 is star-sized and takes whatever width the amount and indicator columns
            // leave, because those two size to their content.
            Grid rootGrid = new Grid () { ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, } };

            // The 0.6 to 9 star ratio gives the index column 0.6 / 9.6, about 6% of the content
            // width, and the thumbnail and name column the remaining 94%.
            Grid contentGrid = new Grid () { VerticalOptions = LayoutOptions.Center, ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength (.6, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (9, GridUnitType.Star) }, } };

            Label indexLabel = new Label () { VerticalOptions = LayoutOptions.Center, Style = (Style) this.GetResource ("LabelSecondary") };
            Grid.SetColumn (indexLabel, 0);
            // The index is built from spans so the bound number is followed by a literal ". ", so
            // an IndexNumber of 3 shows as "3. ".
            indexLabel.FormattedText = new FormattedString ();
            Span indexSpan = new Span ();
            indexSpan.SetBinding (Span.TextProperty, new Binding { Path = "IndexNumber" });
            indexLabel.FormattedText.Spans.Add (indexSpan);
            indexLabel.FormattedText.Spans.Add (new Span { Text = ". " });
            contentGrid.Children.Add (indexLabel);

            Grid thumbnailGrid = new Grid () { ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, } };
            Grid.SetColumn (thumbnailGrid, 1);

            SfBorder sfBorder = new SfBorder () { Style = (Style) this.GetResource ("SFBorderImage"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            Grid.SetColumn (sfBorder, 0);
            // Only the border is tied to IsProduct. Hiding it hides the thumbnail it wraps, while
            // the name in column 1 stays visible.
            sfBorder.SetBinding (VisualElement.IsVisibleProperty, new Binding { Path = "IsProduct" });

            CachedImage thumbnailImage = new CachedImage () { HeightRequest = 32, WidthRequest = 32 };
            thumbnailImage.SetBinding (CachedImage.SourceProperty, new Binding { Path = "ImageUrl" });
            // When the converter's result for ImageUrl matches "False", the source becomes the
            // embedded default product image stretched with Aspect.Fill. When the condition
            // clears, the trigger's setters revert and the bound source applies again.
            thumbnailImage.Triggers.Add (new DataTrigger (typeof (CachedImage)) { Binding = new Binding { Path = "ImageUrl", Converter = (IValueConverter) this.GetResource ("StringToVisibilityConverter") }, Value = "False", Setters = { new Setter { Property = CachedImage.SourceProperty, Value = new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.ProductDefaultImg.jpg") },
                                                    new Setter { Property = CachedImage.AspectProperty, Value = Aspect.Fill }, }
            });

            sfBorder.Content = thumbnailImage;

            // Tail truncation keeps a long name on one line ending in an ellipsis, so the row
            // height does not grow.
            Label productProfileLabel = new Label () { Style = (Style) this.GetResource ("LabelSecondary"), VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
            Grid.SetColumn (productProfileLabel, 1);
            productProfileLabel.SetBinding (Label.TextProperty, new Binding { Path = "Name" });

            thumbnailGrid.Children.Add (sfBorder);
            thumbnailGrid.Children.Add (productProfileLabel);

            contentGrid.Children.Add (thumbnailGrid);

            rootGrid.Children.Add (contentGrid);

            Label orderValueLabel = new Label () { VerticalOptions = LayoutOptions.Center, Margin = new Thickness (4, 0, 0, 0), Style = (Style) this.GetResource ("LabelMain") };
            Grid.SetColumn (orderValueLabel, 1);
            // The amount label joins the currency symbol, a space and the amount text, so "$" and
            // "12.50" show as "$ 12.50".
            orderValueLabel.FormattedText = new FormattedString ();
            Span currencySpan = new Span ();
            currencySpan.SetBinding (Span.TextProperty, new Binding { Path = "CurrencySymbol" });
            orderValueLabel.FormattedText.Spans.Add (currencySpan);
            orderValueLabel.FormattedText.Spans.Add (new Span { Text = " " });
            Span amountSpan = new Span ();
            amountSpan.SetBinding (Span.TextProperty, new Binding { Path = "TotalAmountText" });
            orderValueLabel.FormattedText.Spans.Add (amountSpan);
            rootGrid.Children.Add (orderValueLabel);

            Grid newLabelGrid = new Grid () { VerticalOptions = LayoutOptions.Center };
            // This grid and the indicator grid below are both placed in root column 2, so they
            // share that cell and draw over each other.
            Grid.SetColumn (newLabelGrid, 2);

            SfBorder newLabelContainer = new SfBorder () { CornerRadius = new Thickness (4), BorderColor = (Color) this.GetResource ("ArcLightBlue"), HorizontalOptions = LayoutOptions.End };

            Label newLabel = new Label () { Margin = new Thickness (2), Style = (Style) this.GetResource ("LabelSecondary"), TextColor = (Color) this.GetResource ("ArcLightBlue"), FontSize = 8, FontAttributes = FontAttributes.Bold, Text = "New" };

            // The badge is shown only while IsNewVisible is true.
            newLabelContainer.SetBinding (VisualElement.IsVisibleProperty, new Binding { Path = "IsNewVisible" });
            newLabelContainer.BackgroundColor = (Color) this.GetResource ("ArcLightBlueBackground");
            newLabelContainer.Content = newLabel;

            newLabelGrid.Children.Add (newLabelContainer);

            rootGrid.Children.Add (newLabelGrid);

            Grid marketInsightsModuleGrid = new Grid () { VerticalOptions = LayoutOptions.Center, Margin = new Thickness (8, 0, 0, 0), ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, } };
            Grid.SetColumn (marketInsightsModuleGrid, 2);

            // The label starts with a transparent glyph, so it takes up the icon's width even when
            // no flag is true. This keeps the growth text in the same place on every row.
            Label transactionValueMargin = new Label () { VerticalOptions = LayoutOptions.Center, Style = (Style) this.GetResource ("LabelMain"), TextColor = Color.Transparent, FontFamily = "FontArclight", Text = "\uE936" };
            Grid.SetColumn (transactionValueMargin, 0);
            // Increase, decrease and remain each swap in their own glyph and color. The None and
            // New flags keep the transparent placeholder glyph, so no arrow shows.
            transactionValueMargin.Triggers.Add (this.CreateIconTrigger ("IsIncreaseVisible", this.GetResource ("DarkSuccessColor"), "\uE896"));
            transactionValueMargin.Triggers.Add (this.CreateIconTrigger ("IsDecreaseVisible", this.GetResource ("DangerColor"), "\uE935"));
            transactionValueMargin.Triggers.Add (this.CreateIconTrigger ("IsRemainVisible", this.GetResource ("ArcLightBlue"), "\uE936"));
            transactionValueMargin.Triggers.Add (this.CreateIconTrigger ("IsNoneVisible", Color.Transparent, "\uE936"));
            transactionValueMargin.Triggers.Add (this.CreateIconTrigger ("IsNewVisible", Color.Transparent, "\uE936"));

            marketInsightsModuleGrid.Children.Add (transactionValueMargin);

            Label growthLabel = new Label () { VerticalOptions = LayoutOptions.Center, Style = (Style) this.GetResource ("LabelMain"), FontSize = 12 };
            Grid.SetColumn (growthLabel, 1);
            growthLabel.SetBinding (Label.TextProperty, new Binding { Path = "GrowthValue" });
            // The growth text color follows the same flags as the icon, and the None state falls
            // back to black.
            growthLabel.Triggers.Add (CreateVisibilityTrigger ("IsIncreaseVisible", new Setter { Property = Label.TextColorProperty, Value = this.GetResource ("DarkSuccessColor") }));
            growthLabel.Triggers.Add (CreateVisibilityTrigger ("IsDecreaseVisible", new Setter { Property = Label.TextColorProperty, Value = this.GetResource ("DangerColor") }));
            growthLabel.Triggers.Add (CreateVisibilityTrigger ("IsRemainVisible", new Setter { Property = Label.TextColorProperty, Value = this.GetResource ("ArcLightBlue") }));
            growthLabel.Triggers.Add (CreateVisibilityTrigger ("IsNoneVisible", new Setter { Property = Label.TextColorProperty, Value = Color.Black }));
            // For a new item the growth value is replaced by the translated "Dash" text and made
            // transparent. ProvideValue resolves that text once, when the view is built.
            growthLabel.Triggers.Add (CreateVisibilityTrigger ("IsNewVisible",
                new Setter { Property = Label.TextColorProperty, Value = Color.Transparent },
                new Setter { Property = Label.TextProperty, Value = new TranslateExtension { Text = "Dash" }.ProvideValue (null) }));

            marketInsightsModuleGrid.Children.Add (growthLabel);

            rootGrid.Children.Add (marketInsightsModuleGrid);

            // Each call builds new controls, so every item gets its own element tree.
            return rootGrid;
        }

        /// <summary>
        /// Adds three setters to a visibility trigger: the icon color, the font family looked up
        /// under the "FontArclight" resource key, and the glyph shown while the flag at path is
        /// true.
        /// </summary>
        private DataTrigger CreateIconTrigger (string path, object textColor, string icon) {
            return CreateVisibilityTrigger (path,
                new Setter { Property = Label.TextColorProperty, Value = textColor },
                new Setter { Property = Label.FontFamilyProperty, Value = this.GetResource ("FontArclight") },
                new Setter { Property = Label.TextProperty, Value = icon });
        }

        private static DataTrigger CreateVisibilityTrigger (string path, params Setter[] setters) {
            // The trigger fires while the value at path matches "True". Setters are added in the
            // order given, and an empty array yields a trigger that changes nothing.
            DataTrigger trigger = new DataTrigger (typeof (Label)) { Binding = new Binding { Path = path }, Value = "True" };
            foreach (Setter setter in setters) {
                trigger.Setters.Add (setter);
            }
            return trigger;
        }

        private object GetResource (string key) {
            // Page resources are checked first, so a page-level entry overrides an application
            // entry with the same key. A null Resources dictionary skips straight to the fallback.
            if (this.Resources != null && this.Resources.TryGetValue (key, out object value)) {
                return value;
            }
            // The application dictionary's indexer throws for an unknown key rather than returning
            // null, so a missing resource fails while the view is being built.
            return Application.Current.Resources[key];
        }
    }
}
