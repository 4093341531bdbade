/*
 * Builds a one-row, five-column grid in code. It holds a line-item label, the currency symbol, an
 * editable unit price, a thin separator and a discount panel. The controls bind by property name
 * to the BindingContext, and the price, discount value and discount type name use two-way
 * bindings.
 */
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/EditPriceAndCustomDiscountsView.xaml")]
    public partial class EditPriceAndCustomDiscountsView : global::Xamarin.Forms.StackLayout {
        global::Xamarin.Forms.Grid LineItemGridRoot;
        global::Xamarin.Forms.Label LineItemLabel;
        global::Xamarin.Forms.BoxView VerticalSeparator;
        global::Xamarin.Forms.Label DiscountTitleLabel;
        global::Xamarin.Forms.Frame DiscountTypeButton;
        global::Xamarin.Forms.Label DiscountTypeName;
        global::Xamarin.Forms.Image DiscountTypeIcon;
        global::Xamarin.Forms.Image DiscountTypeDropDownIcon;
        global::Xamarin.Forms.Label CurrencySymbolLabel;
        global::Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown AmountNumericUpDown;
        global::Xamarin.Forms.Image DiscountEditableIndicator;
        
        /// <summary>
        /// Columns 0 and 4 are star-sized and split the leftover width equally, while columns 1 to
        /// 3 shrink to fit their content.
        /// </summary>
        private void InitializeComponent() {
            LineItemGridRoot = new global::Xamarin.Forms.Grid();
            LineItemGridRoot.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });
            LineItemGridRoot.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Auto });
            LineItemGridRoot.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Auto });
            LineItemGridRoot.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Auto });
            LineItemGridRoot.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star });

            LineItemLabel = new global::Xamarin.Forms.Label { VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center };
            LineItemGridRoot.Children.Add(LineItemLabel, 0, 0);

            var unitPriceCurrencyLabel = new global::Xamarin.Forms.Label { VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center };
            unitPriceCurrencyLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "CurrencySymbol");
            LineItemGridRoot.Children.Add(unitPriceCurrencyLabel, 1, 0);

            var unitPriceNumericUpDown = new global::Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown();
            unitPriceNumericUpDown.SetBinding(global::Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown.ValueProperty, "UnitPrice", global::Xamarin.Forms.BindingMode.TwoWay);
            LineItemGridRoot.Children.Add(unitPriceNumericUpDown, 2, 0);

            VerticalSeparator = new global::Xamarin.Forms.BoxView { WidthRequest = 1 };
            VerticalSeparator.SetBinding(global::Xamarin.Forms.BoxView.ColorProperty, "VerticalSeparatorColor");
            LineItemGridRoot.Children.Add(VerticalSeparator, 3, 0);

            var discountLayout = new global::Xamarin.Forms.StackLayout();

            DiscountTitleLabel = new global::Xamarin.Forms.Label();
            discountLayout.Children.Add(DiscountTitleLabel);

            var discountRow = new global::Xamarin.Forms.StackLayout { Orientation = global::Xamarin.Forms.StackOrientation.Horizontal };

            var discountTypeLayout = new global::Xamarin.Forms.StackLayout { Orientation = global::Xamarin.Forms.StackOrientation.Horizontal };
            DiscountTypeIcon = new global::Xamarin.Forms.Image { VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center };
            discountTypeLayout.Children.Add(DiscountTypeIcon);
            DiscountTypeName = new global::Xamarin.Forms.Label { VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center };
            DiscountTypeName.SetBinding(global::Xamarin.Forms.Label.TextProperty, "DiscountTypeName", global::Xamarin.Forms.BindingMode.TwoWay);
            discountTypeLayout.Children.Add(DiscountTypeName);
            DiscountTypeDropDownIcon = new global::Xamarin.Forms.Image { VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center };
            discountTypeLayout.Children.Add(DiscountTypeDropDownIcon);

            DiscountTypeButton = new global::Xamarin.Forms.Frame { Padding = 4, HasShadow = false, Content = discountTypeLayout };
            discountRow.Children.Add(DiscountTypeButton);

            var absoluteDiscountButton = new global::Xamarin.Forms.Button { Text = "Amount" };
            absoluteDiscountButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, "SelectAbsoluteDiscount");
            discountRow.Children.Add(absoluteDiscountButton);

            var percentageDiscountButton = new global::Xamarin.Forms.Button { Text = "%" };
            percentageDiscountButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, "SelectPercentageDiscount");
            discountRow.Children.Add(percentageDiscountButton);

            CurrencySymbolLabel = new global::Xamarin.Forms.Label { VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center };
            CurrencySymbolLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "CurrencySymbol");
            discountRow.Children.Add(CurrencySymbolLabel);

            AmountNumericUpDown = new global::Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown { HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand };
            AmountNumericUpDown.SetBinding(global::Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown.ValueProperty, "DiscountValue", global::Xamarin.Forms.BindingMode.TwoWay);
            discountRow.Children.Add(AmountNumericUpDown);

            DiscountEditableIndicator = new global::Xamarin.Forms.Image { VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center };
            DiscountEditableIndicator.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "IsDiscountValueEditable");
            discountRow.Children.Add(DiscountEditableIndicator);

            discountLayout.Children.Add(discountRow);
            LineItemGridRoot.Children.Add(discountLayout, 4, 0);

            Children.Add(LineItemGridRoot);
        }
    }
}
