/*
 * Builds, in code, the view for one inventory order line item as a vertical stack of four rows: a
 * product header, a price and quantity block, an attachment strip and a remark row. Every style,
 * color and resource is fetched through GetResource, which checks the page dictionary before the
 * application dictionary. Fixed captions go through Translate. The SKU, name and image bindings
 * use OneTime mode and resolve against whatever BindingContext the returned view is later given.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    using System;
    using Xamarin.Forms;
    using Syncfusion.SfSignaturePad.XForms;
    using Syncfusion.XForms.Border;
    using FFImageLoading.Forms;
    using Alvevo.Arclight.Base.Core.Managers;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.Core.Reports;
    using Xamarin.Forms.Xaml;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Syncfusion.ListView.XForms;
    using Alvevo.Arclight.Base.Core.CornerStone.Http;
    using Alvevo.Arclight.Base.UI.Resources;

    [XamlFilePath("Pages/InventoryOrderDetailsPage.xaml")]
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        /// <summary>
        /// Looks in the page's own Resources first and falls back to the application-wide
        /// dictionary. A page-level entry therefore shadows an application entry with the same key.
        /// The null check lets this work before the page has any Resources set.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // The application dictionary's indexer is used without a check, so a key missing from
            // both dictionaries surfaces here rather than as a null result.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Runs the TranslateExtension markup extension by hand with no service provider, so
        /// captions built in code get the same treatment as XAML markup. A non-string result would
        /// fail at the cast.
        /// </summary>
        private static string Translate(string text)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        private View CreateLineItemView()
        {
            var root = new StackLayout
            {
                Spacing = 0
            };
            // In Xamarin.Forms a locally set value wins over a style setter, so the Spacing set
            // above still holds after the style is applied.
            root.Style = (Style)GetResource("BaseStackLayout");

            // Product header: SKU, name and image
            var itemGrid = new Grid
            {
                AutomationId = "listInventoryItem"
            };
            // A star column and a fixed 60-unit column: on a 360-unit-wide row the text column
            // gets 300 units minus column spacing, and the image column keeps 60 whatever the
            // width.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var productStack = new StackLayout
            {
                Spacing = 0
            };

            // Wrap lets content in this row flow onto a new line instead of being clipped when the
            // text column is narrow.
            var skuFlex = new FlexLayout
            {
                Margin = new Thickness(0, 0, 0, 2),
                AlignContent = FlexAlignContent.Start,
                AlignItems = FlexAlignItems.Center,
                JustifyContent = FlexJustify.Start,
                VerticalOptions = LayoutOptions.Center,
                Wrap = FlexWrap.Wrap
            };

            var skuLabel = new Label
            {
                AutomationId = "textProductSKU"
            };
            skuLabel.Style = (Style)GetResource("LabelSKU");
            // OneTime reads ProductSku once when the BindingContext is assigned, so later changes
            // to the property do not reach the label.
            skuLabel.SetBinding(Label.TextProperty, new Binding(nameof(LineItemViewModel.ProductSku), BindingMode.OneTime));
            skuFlex.Children.Add(skuLabel);
            productStack.Children.Add(skuFlex);

            var nameLabel = new Label
            {
                AutomationId = "textProductName"
            };
            nameLabel.Style = (Style)GetResource("LabelProductName");
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(LineItemViewModel.ProductDisplayName), BindingMode.OneTime));
            productStack.Children.Add(nameLabel);
            // No column is set, so the product text sits in column 0, the star column.
            itemGrid.Children.Add(productStack);

            var imageBorder = new SfBorder();
            // Puts the image in the fixed 60-unit column.
            Grid.SetColumn(imageBorder, 1);
            imageBorder.Style = (Style)GetResource("SFBorderImage");

            var productImage = new CachedImage();
            productImage.SetBinding(CachedImage.SourceProperty, new Binding(nameof(LineItemViewModel.ImageUrl), BindingMode.OneTime));
            productImage.Style = (Style)GetResource("FFImageSize");
            // Set after the style so these local sizes override any size setters the FFImageSize
            // style carries, giving a 30 by 30 image.
            productImage.HeightRequest = 30;
            productImage.WidthRequest = 30;
            imageBorder.Content = productImage;
            itemGrid.Children.Add(imageBorder);
            root.Children.Add(itemGrid);

            // Price and quantity
            var detailOuter = new StackLayout
            {
                Margin = new Thickness(0, 8, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var detailInner = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var separator = new BoxView
            {
                Margin = new Thickness(0, 0, 4, 0)
            };
            // The color is read once from resources as a Color; the cast fails if the key holds
            // another type.
            separator.BackgroundColor = (Color)GetResource("ArcLightBlue");
            separator.Style = (Style)GetResource("VerticalSeparator");
            // With fill options and a 3-unit width, the box draws a thin vertical bar as tall as
            // the price and quantity values beside it.
            separator.VerticalOptions = LayoutOptions.FillAndExpand;
            separator.WidthRequest = 3;
            detailInner.Children.Add(separator);

            var valuesStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var priceStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 2
            };

            var currencyBorder = new SfBorder();
            currencyBorder.Style = (Style)GetResource("SFBorderImage");
            currencyBorder.VerticalOptions = LayoutOptions.Center;
            currencyBorder.CornerRadius = new Thickness(4);
            currencyBorder.Padding = new Thickness(2, 0);

            var currencyLabel = new Label();
            currencyLabel.Style = (Style)GetResource("LabelSecondary");
            currencyLabel.HorizontalOptions = LayoutOptions.Center;
            currencyLabel.VerticalOptions = LayoutOptions.Center;
            currencyLabel.FontSize = 10;
            // A dynamic resource keeps the text color tied to the Gray-500 key, so replacing that
            // entry at runtime recolors the label. Values fetched through GetResource are read
            // only once.
            currencyLabel.SetDynamicResource(Label.TextColorProperty, "Gray-500");
            currencyLabel.Text = Translate("RM");
            currencyBorder.Content = currencyLabel;
            priceStack.Children.Add(currencyBorder);

            var priceLabel = new Label();
            priceLabel.Style = (Style)GetResource("LabelSecondary");
            priceLabel.SetDynamicResource(Label.TextColorProperty, "Gray-500");
            priceLabel.FontSize = 10;
            priceLabel.HorizontalOptions = LayoutOptions.End;
            priceLabel.VerticalOptions = LayoutOptions.Center;
            // Fixed text, not bound to the view model, so it stays the same for every
            // BindingContext.
            priceLabel.Text = "5";
            priceStack.Children.Add(priceLabel);
            valuesStack.Children.Add(priceStack);

            var quantityStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var quantityLabel = new Label
            {
                AutomationId = "textReturnQuantity",
                Margin = new Thickness(0, 2, 0, 0)
            };
            quantityLabel.Style = (Style)GetResource("LabelMain");
            // Three spans join into one line, "5", " " and "UNIT", giving "5 UNIT". Each part
            // stays a separate span that can be styled on its own.
            var quantityText = new FormattedString();
            quantityText.Spans.Add(new Span { Text = "5" });
            quantityText.Spans.Add(new Span { Text = " " });
            quantityText.Spans.Add(new Span { Text = "UNIT" });
            quantityLabel.FormattedText = quantityText;
            quantityStack.Children.Add(quantityLabel);

            var editIcon = new Label
            {
                AutomationId = "btnEditSalesReturn",
                VerticalOptions = LayoutOptions.Center
            };
            editIcon.Style = (Style)GetResource("IconFontArclight");
            // The character is drawn with whatever font the IconFontArclight style sets.
            editIcon.Text = "\uE85C";
            quantityStack.Children.Add(editIcon);
            valuesStack.Children.Add(quantityStack);

            detailInner.Children.Add(valuesStack);
            detailOuter.Children.Add(detailInner);
            root.Children.Add(detailOuter);

            // Attachments
            var attachmentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The Auto column shrinks to the caption's width, and the star column gives the rest
            // to the scrolling strip.
            attachmentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            attachmentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var attachmentLabel = new Label();
            attachmentLabel.Style = (Style)GetResource("LabelSecondary");
            attachmentLabel.HorizontalOptions = LayoutOptions.Start;
            attachmentLabel.VerticalOptions = LayoutOptions.Center;
            attachmentLabel.Text = Translate("Attachment");
            attachmentGrid.Children.Add(attachmentLabel);

            // A horizontal scroll lets attachments wider than the remaining column be scrolled
            // instead of clipped.
            var attachmentScroll = new ScrollView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Default,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(attachmentScroll, 1);

            var attachmentStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            var attachmentBorder = new SfBorder
            {
                Margin = new Thickness(0, 0, 4, 0)
            };
            attachmentBorder.Style = (Style)GetResource("SFBorderImage");

            var attachmentImage = new CachedImage();
            // Binds the same ImageUrl as the header image, so the strip shows one image per item,
            // held in the single border built here.
            attachmentImage.SetBinding(CachedImage.SourceProperty, new Binding(nameof(LineItemViewModel.ImageUrl), BindingMode.OneTime));
            attachmentImage.Style = (Style)GetResource("AttachmentSize");
            attachmentBorder.Content = attachmentImage;
            attachmentStack.Children.Add(attachmentBorder);
            attachmentScroll.Content = attachmentStack;
            attachmentGrid.Children.Add(attachmentScroll);
            root.Children.Add(attachmentGrid);

            // Remark
            var remarkGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Same two-column layout as the attachment row: the caption takes its own width and
            // the remark text takes the rest.
            remarkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            remarkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var remarkCaption = new Label();
            remarkCaption.Style = (Style)GetResource("LabelSecondary");
            remarkCaption.HorizontalOptions = LayoutOptions.Start;
            remarkCaption.VerticalOptions = LayoutOptions.Center;
            remarkCaption.Text = Translate("Remark");
            remarkGrid.Children.Add(remarkCaption);

            var remarkLabel = new Label();
            Grid.SetColumn(remarkLabel, 1);
            remarkLabel.Style = (Style)GetResource("LabelSecondary");
            // EndAndExpand right-aligns the remark text inside the star column.
            remarkLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            remarkLabel.VerticalOptions = LayoutOptions.Center;
            remarkLabel.Text = "This is Remark";
            remarkGrid.Children.Add(remarkLabel);
            root.Children.Add(remarkGrid);

            // The caller must give the returned view a BindingContext exposing the
            // LineItemViewModel property names. Otherwise the bound labels and images stay empty,
            // while the fixed texts still show.
            return root;
        }
    }
}
