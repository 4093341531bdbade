/*
 * Builds in code the view tree for one list row: a tappable StackLayout holding a two-column grid
 * with a separator beneath it. The left column shows the bound Name and Code. The right column
 * holds two stacked-over layouts, one for location stock and one for batch stock, each shown or
 * hidden by its own bound flag. Every style and colour is read from the application resource
 * dictionary through FindResource, so those keys must already be loaded when LoadDataTemplate
 * runs.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class ProductCatalogItemView : Xamarin.Forms.ContentView
    {
        private sealed partial class LocationBatchItemTemplate
        {
            /// <summary>
            /// Each call returns a new tree, so every row owns its controls; all bindings are
            /// path-only, so they resolve against whatever BindingContext the row is given.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout();

                // A tap anywhere on the row runs SelectRawMaterialMetaCommand from the row's
                // context; no CommandParameter is set, so the command receives null.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectRawMaterialMetaCommand"));
                root.GestureRecognizers.Add(tapGesture);

                var grid = new Grid();
                // The converter parses "*, *" into two star columns of equal width, the same
                // result as the XAML attribute string.
                grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, *"));

                var detailsLayout = new StackLayout();
                // No row is set, so this sits in the default row 0, as do the layouts in column 1.
                detailsLayout.SetValue(Grid.ColumnProperty, 0);
                detailsLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                detailsLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                detailsLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

                var nameLabel = new Label();
                nameLabel.Style = FindResource<Style>("LabelSecondaryBold");
                nameLabel.SetValue(Element.AutomationIdProperty, "textLocationName");
                nameLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                nameLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                detailsLayout.Children.Add(nameLabel);

                var codeLabel = new Label();
                codeLabel.Style = FindResource<Style>("LabelSecondary");
                codeLabel.SetValue(Element.AutomationIdProperty, "textLocationCode");
                codeLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                codeLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                // An explicitly set value takes precedence over any font size in the
                // LabelSecondary style.
                codeLabel.SetValue(Label.FontSizeProperty, 10.0);
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                detailsLayout.Children.Add(codeLabel);

                grid.Children.Add(detailsLayout);

                var locationLayout = new StackLayout();
                locationLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDisplayingLocation"));
                // The batch layout also targets column 1, so both share one cell; if
                // IsDisplayingLocation and IsDisplayingBatch are both true, they draw over each
                // other.
                locationLayout.SetValue(Grid.ColumnProperty, 1);
                locationLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                locationLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                locationLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

                var locationStockLabel = new Label();
                locationStockLabel.SetValue(Element.AutomationIdProperty, "textLocationStockQuantity");
                locationStockLabel.Style = FindResource<Style>("LabelSecondary");
                locationStockLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                locationStockLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                // SuccessColor is the colour in the normal case; the trigger below changes it.
                locationStockLabel.TextColor = FindResource<Color>("SuccessColor");
                locationStockLabel.SetBinding(Label.TextProperty, new Binding("StockInformation"));

                // When the bound IsRed matches the value, both setters apply, and they are undone
                // once it no longer matches. The text then turns DangerColor and the AutomationId
                // becomes textLocationNoStock, so UI tests can tell the no-stock state apart.
                var noStockTrigger = new DataTrigger(typeof(Label));
                noStockTrigger.Binding = new Binding("IsRed");
                noStockTrigger.Value = "True";
                var dangerColorSetter = new Setter();
                dangerColorSetter.Property = Label.TextColorProperty;
                // Read as object because Setter.Value is untyped; no cast to Color is needed here.
                dangerColorSetter.Value = FindResource<object>("DangerColor");
                noStockTrigger.Setters.Add(dangerColorSetter);
                var noStockIdSetter = new Setter();
                noStockIdSetter.Property = Element.AutomationIdProperty;
                noStockIdSetter.Value = "textLocationNoStock";
                noStockTrigger.Setters.Add(noStockIdSetter);
                locationStockLabel.Triggers.Add(noStockTrigger);
                locationLayout.Children.Add(locationStockLabel);

                var arrowLabel = new Label();
                arrowLabel.SetValue(Element.AutomationIdProperty, "btnViewLocationBatch");
                arrowLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsArrowVisible"));
                arrowLabel.Style = FindResource<Style>("IconFontArclight");
                // A fixed glyph rendered by the IconFontArclight style; only its visibility is
                // data-driven, through IsArrowVisible.
                arrowLabel.SetValue(Label.TextProperty, "\uE85C");
                arrowLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                arrowLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                locationLayout.Children.Add(arrowLabel);

                grid.Children.Add(locationLayout);

                var batchLayout = new StackLayout();
                batchLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDisplayingBatch"));
                batchLayout.SetValue(Grid.ColumnProperty, 1);
                batchLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                batchLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                batchLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

                // Unlike the location label, this one has no trigger or colour override, so its
                // colour comes only from the style; it centres vertically through text alignment,
                // not layout options.
                var batchStockLabel = new Label();
                batchStockLabel.SetValue(Element.AutomationIdProperty, "textBatchStockQuantity");
                batchStockLabel.Style = FindResource<Style>("LabelSecondary");
                batchStockLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                batchStockLabel.SetBinding(Label.TextProperty, new Binding("StockInformation"));
                batchStockLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                batchLayout.Children.Add(batchStockLabel);

                grid.Children.Add(batchLayout);
                root.Children.Add(grid);

                var separator = new BoxView();
                separator.Style = FindResource<Style>("Separator");
                // Thickness(0, 8) sets 0 on left and right and 8 on top and bottom.
                separator.SetValue(View.MarginProperty, new Thickness(0, 8));
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Reads only Application.Current, so it needs a running application. A missing key
            /// makes the indexer throw, and a resource of another type makes the cast throw.
            /// </summary>
            private static T FindResource<T>(string key)
            {
                return (T)Application.Current.Resources[key];
            }
        }
    }
}
