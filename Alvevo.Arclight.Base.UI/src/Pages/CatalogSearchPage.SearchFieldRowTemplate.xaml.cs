/*
 * Builds one advanced-search field row as a two-column grid, with the field's Name on the left and
 * an entry editing its SearchValue on the right. The row is visible only while IsSelected is true,
 * and the bindings resolve against each row's binding context.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CatalogSearchPage : BaseContentPage<CatalogSearchViewModel>
    {
        object LoadDataTemplate()
        {
            // Star widths 1 and 2 give the label a third of the row and the input two thirds; on a
            // 300-wide row, minus 32 of padding, that is about 89 and 179.
            Grid container = new Grid
            {
                Padding = new Thickness(16, 8, 16, 4),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            container.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: nameof(ProductAdvanceSearchFieldItemViewModel.IsSelected), mode: BindingMode.TwoWay));

            Label keyLabel = new Label
            {
                Style = (Style)(Resources.TryGetValue("LabelMenuText", out object labelStyle) ? labelStyle : Application.Current.Resources["LabelMenuText"])
            };
            keyLabel.SetBinding(Label.TextProperty, new Binding(path: nameof(ProductAdvanceSearchFieldItemViewModel.Name)));
            container.Children.Add(keyLabel);

            SfTextInputLayout valueLayout = new SfTextInputLayout();
            Entry valueEntry = new Entry();
            valueEntry.SetBinding(Entry.TextProperty, new Binding(path: nameof(ProductAdvanceSearchFieldItemViewModel.SearchValue)));
            valueLayout.InputView = valueEntry;
            // Column 1, row 0 places the input beside the label, which defaults to column 0.
            container.Children.Add(valueLayout, 1, 0);

            return container;
        }
    }
}
