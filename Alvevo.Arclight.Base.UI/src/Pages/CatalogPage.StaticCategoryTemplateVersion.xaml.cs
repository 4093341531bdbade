/*
 * Builds the per-item view for the catalog page: each control binds by property name to the item's
 * view model, so the item decides image visibility, text and what a tap does.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        public CatalogPage()
        {
            InitializeComponent();
        }

        private static DataTemplate CreateCatalogItemTemplate()
        {
            // This lambda runs once for each item shown, so every item gets its own controls and
            // gesture.
            return new DataTemplate(() =>
            {
                var image = new Image { Aspect = Aspect.AspectFit };
                // When the item reports no image, this hides it and only the label shows.
                image.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsImageVisible));
                image.SetBinding(Image.SourceProperty, nameof(CatalogItemViewModel.ImageUrl));

                var label = new Label();
                label.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.CategoryDisplayName));

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CatalogItemViewModel.SelectItemCommand));

                var layout = new StackLayout { Children = { image, label } };
                // The tap is attached to the whole stack, so a tap anywhere on it runs the item's
                // select command.
                layout.GestureRecognizers.Add(tap);
                return layout;
            });
        }
    }
}
