/*
 * Builds in code the view for one composite-component item on the item details page. The view is a
 * tappable vertical stack holding a name, either the selected products or a list of requirements,
 * a trailing icon and a separator. Tapping runs a command taken from the nearest ancestor whose
 * binding context is an ItemDetailsViewModel, with the item itself as the parameter. Requirements
 * are drawn by a nested template that gets this template's new layouts added to the front of its
 * parent chain, along with the same root. GetResource walks that chain of parents before it falls
 * back to the application's resources.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using System.Linq;
    using Xamarin.Forms;
    using Alvevo.Arclight.Base.Core.ViewModels;

    public partial class ItemDetailsPage {

        private sealed partial class CompositeComponentTemplate {

            internal object LoadDataTemplate() {
                var container = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                var selectGesture = new TapGestureRecognizer();
                // The command lives on the page's view model, not on the item, so the binding
                // climbs the visual tree to the first ancestor whose binding context is an
                // ItemDetailsViewModel.
                selectGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "SelectAndNavigateToCompositeComponentPageCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ItemDetailsViewModel))));
                // The path "." passes the item's whole binding context as the command parameter.
                selectGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                container.GestureRecognizers.Add(selectGesture);

                var row = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                var details = new StackLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };

                var selectionNameLabel = new Label {
                    AutomationId = "listViewCompositeComponents",
                    Style = (Style)GetResource("LabelMain")
                };
                selectionNameLabel.SetBinding(Label.TextProperty, "CompositeComponent.ComponentSelectionName");
                details.Children.Add(selectionNameLabel);

                var selectedProductsLabel = new Label {
                    FontSize = 12
                };
                // This label is shown only when every requirement is met. The requirements stack
                // below binds the same flag through the inverse converter, so only one of the two
                // is visible at a time.
                selectedProductsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsComponentMeetAllRequirements");
                selectedProductsLabel.Style = (Style)GetResource("LabelSecondary");
                selectedProductsLabel.SetBinding(Label.TextProperty, "SelectedComponentProductsString");
                details.Children.Add(selectedProductsLabel);

                var requirements = new StackLayout();
                requirements.SetBinding(BindableLayout.ItemsSourceProperty, "CompositeComponentRequirements");
                requirements.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "IsComponentMeetAllRequirements",
                    converter: (IValueConverter)GetResource("InverseBoolConverter")));
                requirements.Orientation = StackOrientation.Vertical;
                requirements.Spacing = 0;
                requirements.VerticalOptions = LayoutOptions.Center;

                var requirementTemplate = new CompositeComponentRequirementTemplate();
                var requirementDataTemplate = new DataTemplate(requirementTemplate.LoadDataTemplate);
                // The order is innermost first: the requirement template, requirements, details,
                // row, container, then this template's own parents. Lookups that walk this array
                // therefore let nearer elements override resources defined further out.
                requirementTemplate.parentValues = new object[] { requirementDataTemplate, requirements, details, row, container }
                    .Concat(parentValues).ToArray();
                requirementTemplate.root = root;
                BindableLayout.SetItemTemplate(requirements, requirementDataTemplate);
                details.Children.Add(requirements);

                row.Children.Add(details);

                var viewMoreLabel = new Label {
                    AutomationId = "buttonViewMore",
                    Style = (Style)GetResource("IconFontArclight"),
                    Text = "\uE85C",
                    VerticalTextAlignment = TextAlignment.Center
                };
                row.Children.Add(viewMoreLabel);

                container.Children.Add(row);

                var separator = new BoxView {
                    Margin = new Thickness(0, 8),
                    Style = (Style)GetResource("Separator")
                };
                container.Children.Add(separator);

                return container;
            }

            private object GetResource(string key) {
                foreach (var parent in parentValues) {
                    // Entries that are not visual elements, such as the DataTemplate, are skipped,
                    // as are elements without resources. The first match wins.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // This is reached only when no element in the parent chain defines the key.
                return Application.Current.Resources[key];
            }
        }
    }
}
