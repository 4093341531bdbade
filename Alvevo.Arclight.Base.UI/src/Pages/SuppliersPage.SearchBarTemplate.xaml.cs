/*
 * Builds the suppliers page's search bar in code: a bordered Syncfusion input layout with a search
 * icon in front, a clear-search label behind and an Entry as the input. The Entry's text, enabled
 * state and return key, and the clear label's visibility and tap, are bound by property name to
 * SuppliersViewModel, so they resolve against the view's BindingContext. Styles and the converter
 * come from FindSearchBarResource, which checks page resources before application resources.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SuppliersPage : BaseContentPage<SuppliersViewModel>
    {
        private View CreateSearchBarTemplateContent()
        {
            var searchIconLabel = new Label
            {
                Style = (Style)FindSearchBarResource("LabelSearchbarIcon")
            };

            var clearSearchLabel = new Label
            {
                AutomationId = "btnClearSearch",
                FontSize = 12
            };
            clearSearchLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(SuppliersViewModel.IsClearSearchButtonVisible));
            clearSearchLabel.Style = (Style)FindSearchBarResource("IconFontArclight");
            clearSearchLabel.Text = "\uE85D";

            var clearSearchTap = new TapGestureRecognizer();
            // A OneTime binding reads the command once when the binding context is applied, so a
            // command object replaced later in the view model does not reach the tap.
            clearSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(SuppliersViewModel.ClearSearchCommand), BindingMode.OneTime));
            clearSearchLabel.GestureRecognizers.Add(clearSearchTap);

            var searchEntry = new Entry
            {
                Margin = new Thickness(0),
                AutomationId = "entrySearchBar"
            };
            // InverseBoolConverter disables the Entry while IsSearching is true, so the text
            // cannot be edited during a running search.
            searchEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(SuppliersViewModel.IsSearching), converter: (IValueConverter)FindSearchBarResource("InverseBoolConverter")));
            searchEntry.IsTextPredictionEnabled = false;
            searchEntry.Placeholder = (string)new TranslateExtension { Text = "Search" }.ProvideValue(null);
            // The return key, labelled Search by the next lines, runs SearchCommand.
            searchEntry.SetBinding(Entry.ReturnCommandProperty, new Binding(nameof(SuppliersViewModel.SearchCommand), BindingMode.OneTime));
            searchEntry.ReturnType = ReturnType.Search;
            searchEntry.FontSize = 12;
            searchEntry.SetBinding(Entry.TextProperty, nameof(SuppliersViewModel.SearchText));

            var searchInputLayout = new SfTextInputLayout
            {
                Style = (Style)FindSearchBarResource("InputLayoutSearch"),
                LeadingView = searchIconLabel,
                TrailingView = clearSearchLabel,
                InputView = searchEntry
            };

            var searchBorder = new SfBorder
            {
                Margin = new Thickness(8),
                Style = (Style)FindSearchBarResource("SFBorderSearchbar"),
                Content = searchInputLayout
            };

            return searchBorder;
        }

        private object FindSearchBarResource(string key)
        {
            // A key found in neither the page nor the application dictionary makes the application
            // indexer throw instead of returning null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
