/*
 * Builds, in code, the per-item template for the catalog page: each item becomes a stack of an
 * image over a label, bound to item view model properties, and tapping it runs the item's select
 * command.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage=true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        public CatalogPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateCatalogItemTemplate()
        {
            // The factory runs for each realized item, so every item gets its own views and
            // recognizer, all bound against that item's binding context.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CatalogItemViewModel.SelectItemCommand));

                var lblCategory = new Label();
                lblCategory.SetBinding(Label.TextProperty, nameof(CatalogItemViewModel.CategoryDisplayName));

                var imgCategory = new Image();
                // Visibility is bound apart from the source, so a set URL stays hidden while
                // IsImageVisible is false.
                imgCategory.SetBinding(VisualElement.IsVisibleProperty, nameof(CatalogItemViewModel.IsImageVisible));
                imgCategory.SetBinding(Image.SourceProperty, nameof(CatalogItemViewModel.ImageUrl));

                var layout = new StackLayout
                {
                    Children = { imgCategory, lblCategory }
                };
                // Attached to the layout, so taps on either child run the command.
                layout.GestureRecognizers.Add(tapGesture);
                return layout;
            });
        }
    }
}
