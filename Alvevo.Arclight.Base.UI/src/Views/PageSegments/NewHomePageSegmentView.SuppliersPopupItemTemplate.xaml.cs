/*
 * Builds, in code, the view for one supplier popup item: a fixed-width grid with two equal rows,
 * each holding a supplier cell. Every cell binds to a supplier object on the item's binding
 * context and shows that supplier's logo inside a styled border with its name below. A separate
 * flag on the item controls whether the cell is visible. Tapping a cell runs a command on the
 * page's view model, passing the supplier object.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class NewHomePageSegmentView : BaseSimpleContentView
    {
        private sealed partial class SuppliersPopupItemTemplate
        {
            /// <summary>
            /// Binding paths here resolve against whatever binding context the popup gives each
            /// created item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid
                {
                    WidthRequest = 120,
                    RowSpacing = 16,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                root.Children.Add(CreateSupplierCell(0, "SupplierOne", "IsSupplierOneVisible"));
                root.Children.Add(CreateSupplierCell(1, "SupplierTwo", "IsSupplierTwoVisible"));

                return root;
            }

            /// <summary>
            /// The supplierPath value is both the tap parameter and the prefix for the logo and
            /// name paths, so a cell always shows the supplier it selects.
            /// </summary>
            private static Grid CreateSupplierCell(int row, string supplierPath, string visiblePath)
            {
                var cell = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                Grid.SetRow(cell, row);
                cell.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                TouchEffect.SetNativeAnimation(cell, true);
                // A dynamic resource rather than a fixed color, so the ripple follows the current
                // theme.
                cell.SetDynamicResource(TouchEffect.NativeAnimationColorProperty, "RippleColor");
                // The relative source walks up to the nearest ancestor whose binding context is a
                // NewHomeViewModel, because the item's own context does not supply this command.
                cell.SetBinding(TouchEffect.CommandProperty, new Binding(
                    "SelectSupplierCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewHomeViewModel))));
                // Binding to the bare path passes the supplier object itself, for example
                // SupplierTwo for the cell in row 1.
                cell.SetBinding(TouchEffect.CommandParameterProperty, supplierPath);

                var logo = new CachedImage
                {
                    HeightRequest = 42,
                    WidthRequest = 42
                };
                // The path is built by concatenation, for example "SupplierOne" becomes
                // "SupplierOne.LogoUrl".
                logo.SetBinding(CachedImage.SourceProperty, supplierPath + ".LogoUrl");

                var border = new SfBorder();
                Grid.SetRow(border, 0);
                border.SetDynamicResource(VisualElement.StyleProperty, "SFBorderImage");
                border.VerticalOptions = LayoutOptions.Center;
                border.HorizontalOptions = LayoutOptions.Center;
                border.Content = logo;
                cell.Children.Add(border);

                var name = new Label();
                Grid.SetRow(name, 1);
                name.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                // Long names are held to two lines and end with an ellipsis instead of growing the
                // cell.
                name.LineBreakMode = LineBreakMode.TailTruncation;
                name.MaxLines = 2;
                name.FontSize = 12;
                name.SetBinding(Label.TextProperty, supplierPath + ".Name");
                name.HorizontalTextAlignment = TextAlignment.Center;
                cell.Children.Add(name);

                return cell;
            }
        }
    }
}
