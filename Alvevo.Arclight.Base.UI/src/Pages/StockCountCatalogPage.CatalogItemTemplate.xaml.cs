/*
 * Code-behind for the stock count catalog page, shown wrapped in a navigation page. The
 * constructor fills CatalogsTable from the view model's sections, then attaches handlers through
 * Bind that reload the table when the view model changes, hide the Shell tab bar while BackView is
 * visible, and show the selected catalog's quantity. A static helper builds a catalog row
 * template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountCatalogPage : BaseContentPage<StockCountCatalogViewModel>
    {
        public StockCountCatalogPage()
        {
            InitializeComponent();

            this.CatalogsTable.TableSections = ViewModel.Sections;

            PropertyChanged += Bind(() => ViewModel, (s, e) =>
            {
                // The pattern check skips the reload when ViewModel is null or of another type.
                if (s.ViewModel is not StockCountCatalogViewModel viewModel)
                    return;

                this.CatalogsTable.TableSections = viewModel.Sections;
            });

            PropertyChanged += Bind(() => this.BackView.IsVisible, (s, e) =>
            {
                if (s.BackView.IsVisible)
                {
                    Shell.SetTabBarIsVisible(this, false);
                }
                else
                {
                    Shell.SetTabBarIsVisible(this, true);
                }
            });

            PropertyChanged += Bind(() => ViewModel.SelectedCatalog, (s, e) =>
            {

                if (this.ViewModel.SelectedCatalog != null)
                {
                    // For example, a Quantity of 3 shows "+3", and no selection shows "0".
                    this.NoOfItemSelectedLabel.Text = $"+{this.ViewModel.SelectedCatalog.Quantity}";
                }
                else
                {
                    this.NoOfItemSelectedLabel.Text = "0";
                }
            });
        }

        private static DataTemplate CreateCatalogItemTemplate()
        {
            // Each row's bindings resolve against that row's binding context, which is expected to
            // be a StockCountCatalogItemViewModel.
            return new DataTemplate(() =>
            {
                var image = new Image();
                image.SetBinding(Image.SourceProperty, nameof(StockCountCatalogItemViewModel.ImageUrl));
                image.SetBinding(VisualElement.IsVisibleProperty, nameof(StockCountCatalogItemViewModel.IsImageVisible));

                var label = new Label { VerticalTextAlignment = TextAlignment.Center };
                label.SetBinding(Label.TextProperty, nameof(StockCountCatalogItemViewModel.CategoryDisplayName));

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(StockCountCatalogItemViewModel.SelectItemCommand));

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { image, label }
                };
                // The tap is attached to the whole row, so tapping the image or the label runs
                // SelectItemCommand.
                layout.GestureRecognizers.Add(tap);

                return layout;
            });
        }
    }
}
