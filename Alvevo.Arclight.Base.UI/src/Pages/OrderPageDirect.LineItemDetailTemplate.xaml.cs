/*
 * Builds in code the row template for a line item's details on the order page: a separator, a
 * product header with code, name and image, an optional weight line, a row with quantity, unit and
 * batch number, and a read-only remark. Every control binds by property name to the row's binding
 * context. OneTime bindings are read only once, when the row is bound, while weight, quantity,
 * batch and the visibility flags use each property's default one-way mode and so follow change
 * notifications. Styles and sizes come from FindStaticResource, and fixed captions pass through
 * Translate.
 */
using System;
using System.ComponentModel;
using System.Web.Services.Description;
using System.Xml.Serialization;

using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;

using FFImageLoading.Forms;

using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;

using Alvevo.SharedLibrary.Web.Routes;
using Alvevo.SharedLibrary.Utilities;
using Alvevo.SharedLibrary.Web.Request;


using Alvevo.Arclight.Base.Core.Procedures;
using Alvevo.Arclight.Base.Core.Connections;
using Alvevo.Arclight.Base.Core.Procedures.Models.Entities;

using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.UI.Models;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Elements;
using Alvevo.Arclight.Base.UI.Sessions;
using Alvevo.Arclight.Base.UI.Converters;
using Alvevo.Arclight.Base.UI.Sections.Cells;
using Alvevo.Arclight.Base.UI.Sections.Headers;
using Alvevo.Arclight.Base.UI.Sections.DataGrid;
using Alvevo.Arclight.Base.UI.Sections.Footers;
using Alvevo.Arclight.Base.UI.Sections.Sources;
using Alvevo.Arclight.Base.UI.Effects;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.UI.Pages.Popups;
using Alvevo.Arclight.Base.UI.Sections.Templates;

using Alvevo.Arclight.Base.UI.Pages;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Extensions.Standard.Convert;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        /// <summary>
        /// Looks in the page's own dictionary first, then in the application's; the fallback uses
        /// the indexer, so a key missing from both throws rather than returning null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // The page may have no local dictionary, so a null Resources goes straight to the
            // application lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Runs the translate markup extension by hand with a null service provider and casts the
        /// result to string, so ProvideValue must return a string or null here.
        /// </summary>
        private static string Translate(string text)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        /// <summary>
        /// The factory runs once for each row the list creates, so every row gets its own control
        /// tree and repeats the resource lookups and translations.
        /// </summary>
        private DataTemplate CreateLineItemDetailTemplate()
        {
            // The lambda captures the page so that FindStaticResource can see page-level resources
            // while a row is being built.
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    Spacing = 0
                };

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    Style = (Style)FindStaticResource("Separator")
                };
                root.Children.Add(separator);

                // Product header: code, name and image
                var productGrid = new Grid
                {
                    AutomationId = "textPromotionChildProductPrice",
                    RowSpacing = 0
                };
                // The text column takes all width left after the fixed 60-unit image column in the
                // next line.
                productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                // A tap anywhere on the header runs SelectItemCommand from the row's context;
                // OneTime means the command object is read once, at bind time.
                var selectTap = new TapGestureRecognizer();
                selectTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectItemCommand", BindingMode.OneTime);
                productGrid.GestureRecognizers.Add(selectTap);

                var imageBorder = new SfBorder();
                Grid.SetColumn(imageBorder, 1);
                // Hiding the image does not free its space, because column 1 keeps its absolute
                // width of 60 even when empty.
                imageBorder.SetBinding(VisualElement.IsVisibleProperty, "IsImageVisible", BindingMode.OneTime);
                imageBorder.Style = (Style)FindStaticResource("SFBorderImage");

                // The cached image loads from ImageUrl, read once at bind time.
                var productImage = new CachedImage();
                productImage.SetBinding(CachedImage.SourceProperty, "ImageUrl", BindingMode.OneTime);
                productImage.Style = (Style)FindStaticResource("FFImageSize");
                imageBorder.Content = productImage;
                productGrid.Children.Add(imageBorder);

                var productInfo = new StackLayout { Spacing = 0 };
                Grid.SetColumn(productInfo, 0);

                // The code stays on one line and is cut at the end, while the name below may use
                // two lines before truncating.
                var skuLabel = new Label
                {
                    FontSize = 10,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    Style = (Style)FindStaticResource("LabelSecondary")
                };
                skuLabel.SetBinding(Label.TextProperty, "ProductSku", BindingMode.OneTime);
                productInfo.Children.Add(skuLabel);

                var nameLabel = new Label
                {
                    AutomationId = "textPromotionChildProductName",
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = (Style)FindStaticResource("LabelSecondary")
                };
                nameLabel.SetBinding(Label.TextProperty, "ProductDisplayName", BindingMode.OneTime);
                productInfo.Children.Add(nameLabel);

                productGrid.Children.Add(productInfo);
                root.Children.Add(productGrid);

                // Weight
                var weightLabel = new Label();
                // Visibility follows HasProductWeight with change notifications, so the line can
                // appear or disappear after binding.
                weightLabel.SetBinding(VisualElement.IsVisibleProperty, "HasProductWeight");
                weightLabel.Style = (Style)FindStaticResource("LabelSKU");

                // Three spans form one line: the translated caption, a fixed ": ±", then the bound
                // value; with a caption of "Weight" and a value of "2 kg" it reads "Weight: ±2
                // kg".
                var weightText = new FormattedString();
                weightText.Spans.Add(new Span { Text = Translate("Weight") });
                weightText.Spans.Add(new Span { Text = ": ±" });
                var weightValueSpan = new Span();
                weightValueSpan.SetBinding(Span.TextProperty, "ProductWeightDisplay");
                weightText.Spans.Add(weightValueSpan);
                weightLabel.FormattedText = weightText;
                root.Children.Add(weightLabel);

                // Quantity, unit and batch number
                var detailGrid = new Grid
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    RowSpacing = 0
                };
                // Two equal star columns share what is left after the 60-unit column; in a
                // 360-unit row, ignoring column spacing, each gets 150.
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                // Quantity sits in column 0 by default; the border goes in before the stack in the
                // same cell, so the text is drawn over it like an input field.
                var quantityGrid = new Grid();
                var quantityBorder = new SfBorder
                {
                    Style = (Style)FindStaticResource("SFBorderInputField")
                };
                quantityGrid.Children.Add(quantityBorder);

                var quantityStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };

                var quantityLabel = new Label
                {
                    AutomationId = "textPromotionChildProductQuantity",
                    HeightRequest = (double)FindStaticResource("TextInputHeightDefault"),
                    Style = (Style)FindStaticResource("LabelSecondary")
                };
                // QuantityText uses a one-way binding, so the shown quantity updates when the
                // row's value changes.
                quantityLabel.SetBinding(Label.TextProperty, "QuantityText");
                quantityLabel.VerticalTextAlignment = TextAlignment.Center;
                quantityStack.Children.Add(quantityLabel);

                var uomLabel = new Label
                {
                    AutomationId = "textPromotionChildProductUom",
                    HeightRequest = (double)FindStaticResource("TextInputHeightDefault")
                };
                // The unit label's visibility and text are both OneTime, so later changes to the
                // selected option are not shown.
                uomLabel.SetBinding(VisualElement.IsVisibleProperty, "IsAttributeOptionAndUomVisible", BindingMode.OneTime);
                uomLabel.Style = (Style)FindStaticResource("LabelSecondary");
                uomLabel.SetBinding(Label.TextProperty, "ProductSelectedAttributeOption", BindingMode.OneTime);
                uomLabel.VerticalTextAlignment = TextAlignment.Center;
                quantityStack.Children.Add(uomLabel);

                quantityGrid.Children.Add(quantityStack);
                detailGrid.Children.Add(quantityGrid);

                // The batch cell goes in column 1, and its visibility tracks HasBatchNumber
                // through change notifications.
                var batchGrid = new Grid();
                Grid.SetColumn(batchGrid, 1);
                batchGrid.SetBinding(VisualElement.IsVisibleProperty, "HasBatchNumber");

                var batchBorder = new SfBorder
                {
                    Style = (Style)FindStaticResource("SFBorderInputField")
                };
                batchGrid.Children.Add(batchBorder);

                var batchStack = new StackLayout
                {
                    Padding = new Thickness(8, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                // StartAndExpand lets the batch number take the free width and push the icon to
                // the right end.
                var batchLabel = new Label
                {
                    HeightRequest = (double)FindStaticResource("TextInputHeightDefault"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindStaticResource("LabelMain")
                };
                batchLabel.SetBinding(Label.TextProperty, "BatchNumber");
                batchLabel.VerticalTextAlignment = TextAlignment.Center;
                batchStack.Children.Add(batchLabel);

                // The glyph comes from the icon font that the IconFontArclight style sets; without
                // that style the character would not render as an icon.
                var qrIconLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Style = (Style)FindStaticResource("IconFontArclight"),
                    Text = "\uE85C"
                };
                batchStack.Children.Add(qrIconLabel);

                batchGrid.Children.Add(batchStack);
                detailGrid.Children.Add(batchGrid);
                root.Children.Add(detailGrid);

                // Remark
                var remarkStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The whole remark block, hint included, shows or hides with HasRemark.
                remarkStack.SetBinding(VisualElement.IsVisibleProperty, "HasRemark");
                remarkStack.Orientation = StackOrientation.Vertical;

                var remarkLayout = new SfTextInputLayout
                {
                    Hint = Translate("Remark"),
                    Style = (Style)FindStaticResource("InputLayoutEditor")
                };

                // The editor is read-only and bound OneTime, so it displays the remark without
                // feeding edits back to the row.
                var remarkEditor = new Editor { IsReadOnly = true };
                remarkEditor.SetBinding(Editor.TextProperty, "Remark", BindingMode.OneTime);
                remarkLayout.InputView = remarkEditor;

                remarkStack.Children.Add(remarkLayout);
                root.Children.Add(remarkStack);

                // The root is returned fresh on each factory call, so rows never share controls.
                return root;
            });
        }
    }
}
