/*
 * Defines the wholesale product details view and the code-built item template for its line-item
 * groups. The constructor loads the XAML and registers an activation block, and BindVM hands the
 * view model straight to the base class. LoadDataTemplate builds each group tile: a tappable image
 * or name cell with a selection highlight and a quantity badge. Item values bind to the group's
 * own context, while HasImage, IsBulkEditMode and the select command come from the nearest
 * ancestor whose binding context is a WholesaleProductDetailsItemViewModel. Styles, colors and
 * converters are looked up by key through FindResource.
 */
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using ReactiveUI;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/WholesaleProductDetailsView.xaml")]
    public partial class WholesaleProductDetailsView : BaseContentView<WholesaleProductDetailsItemViewModel>
    {
        public WholesaleProductDetailsView()
        {
            InitializeComponent();
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                Disposable.Empty.DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Forwards the view model to the base implementation unchanged and adds no bindings of its
        /// own.
        /// </summary>
        protected override void BindVM(WholesaleProductDetailsItemViewModel vm)
        {
            base.BindVM(vm);
        }

        private sealed partial class LineItemGroupTemplate
        {
            internal object LoadDataTemplate()
            {
                var itemLayout = new StackLayout();
                // A relative flex basis of 0.166 gives each tile about a sixth of the row, so on a
                // 360-unit-wide FlexLayout a tile starts near 60 units and about six fit per line.
                itemLayout.SetValue(FlexLayout.BasisProperty, new FlexBasis(0.166f, true));

                var tapGesture = new TapGestureRecognizer();
                // The tile's own binding context is the line-item group, so the command must come
                // from the ancestor view model, while the parameter "." passes the tapped group
                // itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectLineItemGroupCommand", source: FindProductDetails()));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                itemLayout.GestureRecognizers.Add(tapGesture);

                var grid = new Grid
                {
                    Margin = new Thickness(0, 6),
                    VerticalOptions = LayoutOptions.Start
                };

                var imageBorder = new SfBorder
                {
                    Style = (Style)FindResource("SFBorderWholesaleImage")
                };

                // Highlights the image border with the success color while this group's IsSelected
                // is true.
                var selectedTrigger = new DataTrigger(typeof(SfBorder))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = SfBorder.BorderColorProperty, Value = FindResource("DarkSuccessColor") });
                imageBorder.Triggers.Add(selectedTrigger);

                // HasImage is read from the ancestor view model, so when it is false every tile of
                // the product turns gray at once.
                var noImageTrigger = new DataTrigger(typeof(SfBorder))
                {
                    Binding = new Binding("HasImage", BindingMode.OneWay, source: FindProductDetails()),
                    Value = "False"
                };
                noImageTrigger.Setters.Add(new Setter { Property = SfBorder.BackgroundColorProperty, Value = FindResource("Gray-E8") });
                imageBorder.Triggers.Add(noImageTrigger);

                var image = new CachedImage();
                // OneTime reads the URL only when the context is first applied; later changes to
                // ImageUrl do not reload the image.
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
                image.Style = (Style)FindResource("FFWholesaleImageSize");
                imageBorder.Content = image;
                grid.Children.Add(imageBorder);

                var nameLabel = new Label
                {
                    AutomationId = "textWholesaleProductName",
                    Margin = new Thickness(8, 0),
                    FontSize = 8,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 3
                };
                // The name shares the grid cell with the image border and appears only when the
                // product has no images, replacing the picture as the tile's label.
                nameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasImage", converter: (IValueConverter)FindResource("InverseBoolConverter"), source: FindProductDetails()));
                nameLabel.Style = (Style)FindResource("LabelMainBold");
                nameLabel.SetBinding(Label.TextProperty, new Binding("GroupAttributeOption", BindingMode.OneTime));
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(nameLabel);

                var quantityLayout = new StackLayout();
                // The badge container hides during bulk edit, and the badge inside also needs
                // IsQuantityTotalVisible, so the count shows only when both allow it.
                quantityLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBulkEditMode", converter: (IValueConverter)FindResource("InverseBoolConverter"), source: FindProductDetails()));

                var quantityBorder = new SfBorder
                {
                    Margin = new Thickness(0, -5, 0, 0),
                    BackgroundColor = (Color)FindResource("DarkSuccessColor"),
                    BorderWidth = 0,
                    HorizontalOptions = LayoutOptions.End
                };
                quantityBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsQuantityTotalVisible"));
                quantityBorder.Style = (Style)FindResource("SFBorderBadge");
                quantityBorder.VerticalOptions = LayoutOptions.Start;

                var quantityLabel = new Label
                {
                    AutomationId = "textWholesaleVariationQuantity",
                    Style = (Style)FindResource("LabelSecondary")
                };
                // Unlike the name and image, QuantityTotal uses the default binding mode, so the
                // badge follows quantity changes.
                quantityLabel.SetBinding(Label.TextProperty, new Binding("QuantityTotal"));
                quantityLabel.TextColor = Color.White;
                quantityLabel.VerticalTextAlignment = TextAlignment.Center;

                quantityBorder.Content = quantityLabel;
                quantityLayout.Children.Add(quantityBorder);
                grid.Children.Add(quantityLayout);
                itemLayout.Children.Add(grid);
                return itemLayout;
            }

            private static RelativeBindingSource FindProductDetails()
            {
                // A new source is made on each call, and each one resolves to the first ancestor
                // whose BindingContext is a WholesaleProductDetailsItemViewModel.
                return new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(WholesaleProductDetailsItemViewModel));
            }

            private object FindResource(string key)
            {
                // Checks the enclosing elements in the order parentValues holds them, and the
                // first one whose resources contain the key wins.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }

                // Used only when no enclosing element defines the key, so local resources override
                // application-wide ones.
                return Application.Current.Resources[key];
            }
        }
    }
}
