/*
 * Builds, in code, the row view for a list of top customers or products as a three-column grid.
 * The star column holds the index and name, the first auto column holds the currency symbol and
 * total, and the second auto column holds growth labels. Every binding is a bare path with no
 * source, so values come from the BindingContext the row inherits from its item. Styles and
 * colours are resolved through FindTemplateResource, which checks the page's resources before the
 * application's.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.SharedLibrary;
using ReactiveUI;
using Humanizer;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Expression = System.Linq.Expressions.Expression;
using Syncfusion.ListView.XForms;
using PageService = Xamarin.Forms.DependencyService;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NativeInsightsPage : BaseContentPage<NativeInsightsViewModel>
    {
        /// <summary>
        /// Code points in the font named by the FontArclight resource, placed before the growth
        /// value by CreateGrowthLabel for the increase, decrease and remain cases.
        /// </summary>
        private const string IncreaseGlyph = "\uE896";
        private const string DecreaseGlyph = "\uE935";
        private const string RemainGlyph = "\uE936";

        // Row of the top customer / product list, bound to a TopInsightCustomerProductItemViewModel.
        private View CreateTopInsightCustomerProductItemView()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 4)
            };
            // The star column takes whatever width the amount and growth columns leave, so long
            // names are the part that gets squeezed.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameText = new FormattedString();
            var indexSpan = new Span();
            indexSpan.SetBinding(Span.TextProperty, "IndexNumber");
            nameText.Spans.Add(indexSpan);
            // A literal separator between the two bound spans, so an IndexNumber of 3 renders as
            // "3.  " followed by the Name.
            nameText.Spans.Add(new Span { Text = ".  " });
            var nameSpan = new Span();
            nameSpan.SetBinding(Span.TextProperty, "Name");
            nameText.Spans.Add(nameSpan);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start
            };
            nameLabel.SetValue(VisualElement.StyleProperty, FindTemplateResource("LabelSecondary"));
            nameLabel.VerticalTextAlignment = TextAlignment.Center;
            nameLabel.FormattedText = nameText;
            grid.Children.Add(nameLabel);

            var amountText = new FormattedString();
            var currencySpan = new Span();
            currencySpan.SetBinding(Span.TextProperty, "CurrencySymbol");
            amountText.Spans.Add(currencySpan);
            var totalSpan = new Span();
            // "{0:F}" is fixed-point with the culture's default decimal digits; with two digits,
            // 1234.5 shows as 1234.50 after the currency symbol.
            totalSpan.SetBinding(Span.TextProperty, "TotalAmount", stringFormat: "{0:F}");
            amountText.Spans.Add(totalSpan);

            var amountLabel = new Label
            {
                Padding = new Thickness(0, 0, 4, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(amountLabel, 1);
            amountLabel.SetValue(VisualElement.StyleProperty, FindTemplateResource("LabelMain"));
            amountLabel.VerticalTextAlignment = TextAlignment.Center;
            amountLabel.FormattedText = amountText;
            grid.Children.Add(amountLabel);

            // All three growth labels and noneLabel share column 2, so the bound flags decide what
            // shows there; labels would overlap if several flags were true at once.
            grid.Children.Add(CreateGrowthLabel("IsIncreaseVisible", FindTemplateResource("DarkSuccessColor"), IncreaseGlyph));
            grid.Children.Add(CreateGrowthLabel("IsDecreaseVisible", FindTemplateResource("DangerColor"), DecreaseGlyph));
            grid.Children.Add(CreateGrowthLabel("IsRemainVisible", Color.FromHex("#3E9DF0"), RemainGlyph));

            var noneLabel = new Label();
            Grid.SetColumn(noneLabel, 2);
            noneLabel.SetBinding(VisualElement.IsVisibleProperty, "IsNoneVisible");
            noneLabel.SetValue(VisualElement.StyleProperty, FindTemplateResource("LabelMain"));
            noneLabel.SetBinding(Label.TextProperty, "GrowthValue");
            // A locally set TextColor takes precedence over the style's colour, so this label is
            // always black.
            noneLabel.TextColor = Color.Black;
            noneLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(noneLabel);

            return grid;
        }

        /// <summary>
        /// textColor is typed as object so it can take either a resource lookup or a Color;
        /// SetValue applies it unchanged, so a resource passed here must hold a Color.
        /// </summary>
        private Label CreateGrowthLabel(string visibilityPath, object textColor, string glyph)
        {
            var label = new Label();
            Grid.SetColumn(label, 2);
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            label.SetValue(VisualElement.StyleProperty, FindTemplateResource("LabelMain"));
            label.SetValue(Label.TextColorProperty, textColor);
            label.VerticalTextAlignment = TextAlignment.Center;

            var text = new FormattedString();
            var glyphSpan = new Span();
            // Only the glyph span uses the icon font; the growth span keeps the label's styled
            // font.
            glyphSpan.SetValue(Span.FontFamilyProperty, FindTemplateResource("FontArclight"));
            glyphSpan.Text = glyph;
            text.Spans.Add(glyphSpan);
            var growthSpan = new Span();
            growthSpan.SetBinding(Span.TextProperty, "GrowthValue");
            text.Spans.Add(growthSpan);
            label.FormattedText = text;

            return label;
        }

        /// <summary>
        /// The page's own dictionary wins. If the key is absent there, the application dictionary's
        /// indexer is used, and it throws rather than returning null when the key is also missing.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
