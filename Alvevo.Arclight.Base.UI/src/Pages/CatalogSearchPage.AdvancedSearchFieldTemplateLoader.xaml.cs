/*
 * Builds, in code, the row template for each advanced search field on the catalog search page.
 * Each row is a two-column grid with a checkbox bound to the item's IsSelected and a label bound
 * to its Name. Tapping anywhere on the row sends the item to a toggle command, taken from the data
 * context of an element named "This", which is found by walking the stored parentValues. Resource
 * lookups walk the same parents before falling back to application resources.
 */
using Arclight.UI.Xamarin.Core.ViewModels;
using Arclight.UI.Xamarin.Core.XamarinToolkit;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Icons;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Resources.Style;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.UI.Services.Dialogs;
using Alvevo.Arclight.Base.UI.Views.PopupInputs;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using View = Xamarin.Forms.View;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CatalogSearchPage : BaseContentPage<CatalogSearchViewModel>
    {
        public CatalogSearchPage()
        {
            // The context is set before InitializeComponent so that elements created from the XAML
            // inherit it as soon as they exist.
            BindingContext = new CatalogSearchViewModel();
            InitializeComponent();
        }

        private sealed partial class AdvancedSearchFieldTemplate
        {
            /// <summary>
            /// Builds a new grid on every call, so each item gets its own controls and bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("DataContext.ToggleAdvancedSearchFieldCommand", source: FindReference("This")));
                // "." passes the bound field item itself as the command parameter, which tells the
                // command which field to toggle.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                // InputTransparent sends a tap on the box to the row's gesture instead of toggling
                // the box directly, and the two-way IsSelected binding then shows the result.
                var checkBox = new SfCheckBox
                {
                    CheckedColor = (Color)FindResource("DarkSuccessColor"),
                    TickColor = Color.White,
                    InputTransparent = true,
                    UncheckedColor = (Color)FindResource("DarkSuccessColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(checkBox, 0);
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected", BindingMode.TwoWay));
                grid.Children.Add(checkBox);

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("LabelMenuText")
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                grid.Children.Add(nameLabel);

                return grid;
            }

            /// <summary>
            /// Checks the entries of parentValues in order and skips any that are not an Element.
            /// Returns the first non-null FindByName match, or null if no parent knows the name.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Element element)
                    {
                        var found = element.FindByName<object>(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Checks each VisualElement parent's own Resources in parentValues order, so the first
            /// parent holding the key wins over later ones and over application resources. The
            /// Color casts above need the key to be found, since null cannot be unboxed to Color.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }
        }
    }
}
