/*
 * Builds in code the catalog's item template, where each item shows an optional image above its
 * category name, and a tap runs the item's select command.
 */
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPromptingCatalogPage : BaseContentPage<OrderPromptingCatalogViewModel>
    {
        private static DataTemplate CreateCatalogItemTemplate()
        {
            // The factory runs once for each displayed item, so every item gets its own controls,
            // with binding paths resolved against that item's view model.
            return new DataTemplate(() =>
            {
                var image = new Image();
                // Visibility is bound apart from the image source, so an item can hide its image
                // and show only the label.
                image.SetBinding(IsVisibleProperty, nameof(OrderPromptingCatalogItemViewModel.IsImageVisible));
                image.SetBinding(Image.SourceProperty, nameof(OrderPromptingCatalogItemViewModel.ImageUrl));

                var categoryLabel = new Label();
                categoryLabel.SetBinding(Label.TextProperty, nameof(OrderPromptingCatalogItemViewModel.CategoryDisplayName));

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(OrderPromptingCatalogItemViewModel.SelectItemCommand));

                var container = new StackLayout
                {
                    Children = { image, categoryLabel }
                };
                // The tap sits on the container, so taps on the image or the label both reach the
                // command.
                container.GestureRecognizers.Add(tapGesture);

                return container;
            });
        }
    }
}
