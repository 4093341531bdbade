/*
 * Builds in code the visual tree for one category row of the product selection list: a tappable
 * grid holding a name label and a bordered cached image, followed by a separator line. Every
 * binding is OneTime against the row's item view model, so values are read once when the binding
 * context arrives, and later property changes do not update the row.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Mvvm;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.Helpers;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.Models;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {
        private sealed partial class CategoryItemTemplate
        {
            /// <summary>
            /// Each call creates a fresh set of views, so rows never share controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                // OneTime means a command object swapped in after binding is not picked up.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding(nameof(NewProductSelectionItemViewModel.SelectItemCommand), BindingMode.OneTime));

                var categoryLabel = new Label
                {
                    Margin = new Thickness(0),
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    VerticalOptions = LayoutOptions.Center
                };
                // Column 0 is the star column, so the label gets whatever width remains after the
                // fixed 60-unit image column.
                Grid.SetColumn(categoryLabel, 0);
                categoryLabel.SetBinding(Label.TextProperty,
                    new Binding(nameof(NewProductSelectionItemViewModel.CategoryDisplayName), BindingMode.OneTime));

                var image = new FFImageLoading.Forms.CachedImage();
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
                    new Binding(nameof(NewProductSelectionItemViewModel.ImageUrl), BindingMode.OneTime));
                image.Style = (Style)Application.Current.Resources["FFImageSize"];

                var imageBorder = new Syncfusion.XForms.Border.SfBorder();
                Grid.SetColumn(imageBorder, 1);
                // Hiding the border does not shrink its column, which stays 60 units wide and
                // leaves a blank area.
                imageBorder.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(nameof(NewProductSelectionItemViewModel.IsImageVisible), BindingMode.OneTime));
                imageBorder.Style = (Style)Application.Current.Resources["SFBorderImage"];
                imageBorder.Content = image;

                // A height of 60 minus the 10 top and 4 bottom padding leaves 46 units for
                // content.
                var itemGrid = new Grid()
                {
                    Padding = new Thickness(16, 10, 16, 4),
                    ColumnDefinitions =
                       {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(60) },
                       },
                    HeightRequest = 60,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The recognizer sits on the grid rather than the outer stack, so tapping the
                // separator does not select the item.
                itemGrid.GestureRecognizers.Add(tapGestureRecognizer);
                itemGrid.Children.Add(categoryLabel);
                itemGrid.Children.Add(imageBorder);

                return new StackLayout()
                {
                    Children = {
                        itemGrid,
                        new BoxView {Margin = new Thickness(16,0),Style = (Style)Application.Current.Resources["Separator"]}
                    }
                };
            }
        }
    }
}
