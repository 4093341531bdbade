/*
 * Builds, in code, the row layout that the cart page uses for an order discount item. The row is a
 * four-column grid holding a total label, a bordered input area and add/delete icons. The input
 * area holds two discount-type buttons, a separator and a numeric entry. Every binding path is
 * resolved against the row's own binding context. The two helpers build the repeated buttons and
 * icon labels, and FindResource supplies every style, font and colour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("Alvevo.Arclight.Base.UI.Pages.CartPage.xaml", "Pages/CartPage.xaml", typeof(global::Alvevo.Arclight.Base.UI.Pages.CartPage))]

namespace Alvevo.Arclight.Base.UI.Pages {
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.UI.Elements;
    using Alvevo.Arclight.Base.UI.Views.Controls;
    using Alvevo.Arclight.Base.UI.Views.Templates;
    using MvvmCross.Forms.Bindings;
    using MvvmCross.Forms.Presenters.Attributes;
    using Syncfusion.XForms.Buttons;
    using Syncfusion.XForms.ComboBox;
    using Syncfusion.XForms.TextInputLayout;
    using Xamarin.Forms;
    using System.Reactive;
    using ReactiveUI;
    using Syncfusion.ListView.XForms;
    using Syncfusion.XForms.ProgressBar;
    using Syncfusion.XForms.Border;
    using Xamarin.Forms.Xaml;

    
    public partial class CartPage : BaseContentPage<CartViewModel> {

        // Row template for an OrderDiscountItemViewModel.
        private object LoadOrderDiscountItemTemplate() {
            // The two 30-unit columns are fixed for the icons, and the rest is split 3:4. For
            // example, at width 370, subtracting 60 for the icons and 30 for three 10-unit gaps
            // leaves 280, so the label gets 120 and the input border gets 160.
            var grid = new Grid {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("3*,4*,30,30"),
                ColumnSpacing = 10d,
                RowSpacing = 0d
            };
            // Sets column 0 as an attached property, so it only takes effect when the returned
            // grid is placed inside a parent Grid.
            grid.SetValue(Grid.ColumnProperty, 0);

            var totalLabel = new Label {
                AutomationId = "textOriginalTotalPriceBeforeDiscount",
                Style = FindResource<Style>("LabelProductPrice"),
                VerticalTextAlignment = TextAlignment.Start
            };
            totalLabel.SetValue(Grid.ColumnProperty, 0);
            totalLabel.SetValue(Bi.ndProperty, "Text Currency(TaxInclusiveTotal, CurrencySymbol)");
            // The total label stays hidden unless ToShowTotal on the row's context is true.
            totalLabel.SetBinding(VisualElement.IsVisibleProperty, "ToShowTotal");
            grid.Children.Add(totalLabel);

            var border = new SfBorder {
                Style = FindResource<Style>("SFBorderInputField")
            };
            border.SetValue(Grid.ColumnProperty, 1);

            // The inner columns give two equal button columns, a 1-unit column for the separator
            // and three of the five star parts to the entry. At 200 star width, that is 40, 40 and
            // 120.
            var inputGrid = new Grid {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("1*,1*,1,3*"),
                ColumnSpacing = 0d
            };

            // The column index argument is what places each button: absolute discount in column 0,
            // percentage in column 1.
            inputGrid.Children.Add(CreateDiscountTypeButton(0, "btnTotalDiscountAbsolute", "SelectAbsoluteDiscount", "\uE854", "AbsoluteDiscountButtonStatus"));
            inputGrid.Children.Add(CreateDiscountTypeButton(1, "btnTotalDiscountPercent", "SelectPercentageDiscount", "\uE8AF", "PercentageDiscountButtonStatus"));

            var separator = new BoxView {
                Style = FindResource<Style>("VerticalSeparator")
            };
            separator.SetValue(Grid.ColumnProperty, 2);
            inputGrid.Children.Add(separator);

            var inputLayout = new SfTextInputLayout {
                Style = FindResource<Style>("InputLayoutTransparent")
            };
            inputLayout.SetValue(Grid.ColumnProperty, 3);

            // MaxLength 12 limits how many characters the user can type into the discount entry.
            var discountEntry = new NumericEntry {
                AutomationId = "entryTotalDiscount",
                FontFamily = FindResource<string>("Montserrat-SemiBold"),
                TextColor = FindResource<Color>("LabelMainColor"),
                VerticalTextAlignment = TextAlignment.Center,
                MaxLength = 12
            };
            // The size is computed after construction because GetNamedSize needs the element
            // itself to resolve the named size.
            discountEntry.FontSize = Device.GetNamedSize(NamedSize.Small, discountEntry);
            discountEntry.SetBinding(NumericEntry.ValueProperty, "DiscountValue");
            discountEntry.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
            inputLayout.InputView = discountEntry;
            inputGrid.Children.Add(inputLayout);

            // The whole inner grid becomes the border's single content, and that border fills
            // column 1 of the row.
            border.Content = inputGrid;
            grid.Children.Add(border);

            // The add and delete icons take the fixed columns 2 and 3, and each is shown only
            // while CanAdd or CanDelete is true.
            grid.Children.Add(CreateIconLabel(2, "btnAddDiscount", "CanAdd", "\uE84D", "SuccessColor", "AddCommand"));
            grid.Children.Add(CreateIconLabel(3, "btnDeleteDiscount", "CanDelete", "\uE863", "DangerColor", "DeleteCommand"));

            return grid;
        }

        /// <summary>
        /// Creates a transparent icon button bound to the given command. Two DataTriggers watch
        /// statusPath: when it equals "Enabled" the button turns green with white text, and when it
        /// equals "Disabled" it turns very light gray with light gray text. Any other value leaves
        /// the style's colours.
        /// </summary>
        private SfButton CreateDiscountTypeButton(int column, string automationId, string commandPath, string icon, string statusPath) {
            var button = new SfButton {
                AutomationId = automationId,
                BackgroundColor = Color.Transparent,
                FontFamily = FindResource<string>("FontArclight"),
                Style = FindResource<Style>("ButtonTransparent"),
                Text = icon
            };
            button.SetValue(Grid.ColumnProperty, column);
            button.SetBinding(SfButton.CommandProperty, commandPath);
            button.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0d));
            button.SetValue(SfBorder.HasShadowProperty, false);

            var enabledTrigger = new DataTrigger(typeof(SfButton)) {
                Binding = new Binding(statusPath),
                Value = "Enabled"
            };
            enabledTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = FindResource<object>("GreenColor") });
            enabledTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Color.White });
            button.Triggers.Add(enabledTrigger);

            var disabledTrigger = new DataTrigger(typeof(SfButton)) {
                Binding = new Binding(statusPath),
                Value = "Disabled"
            };
            disabledTrigger.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = FindResource<object>("VeryLightGray") });
            disabledTrigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = FindResource<object>("LightGray") });
            button.Triggers.Add(disabledTrigger);

            return button;
        }

        /// <summary>
        /// Creates a tappable icon label. The tap command binding is OneTime, so the command is
        /// read only when the binding context is applied, and later changes to that property are
        /// not picked up.
        /// </summary>
        private Label CreateIconLabel(int column, string automationId, string visiblePath, string icon, string colorKey, string commandPath) {
            var label = new Label {
                AutomationId = automationId,
                Style = FindResource<Style>("IconFontArclight"),
                Text = icon,
                TextColor = FindResource<Color>(colorKey)
            };
            label.SetValue(Grid.ColumnProperty, column);
            label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, BindingMode.OneTime));
            label.GestureRecognizers.Add(tap);

            return label;
        }

        /// <summary>
        /// Looks up the key in the page's resources first, then in the application's. A key that is
        /// missing, or that holds a value of another type, falls through to the next source. When
        /// neither source matches, it returns default(T), which is null for Style and string.
        /// </summary>
        private T FindResource<T>(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var pageValue) && pageValue is T pageTyped)
                return pageTyped;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is T appTyped)
                return appTyped;
            return default(T);
        }
    }
}
