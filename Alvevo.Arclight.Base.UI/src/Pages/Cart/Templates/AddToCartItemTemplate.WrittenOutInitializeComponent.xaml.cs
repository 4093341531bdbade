/*
 * Builds a quantity picker in code: a title with a required marker, a numeric entry beside
 * decrease and increase buttons bound to this view's Value, IsReadOnly and commands, a hint label,
 * and a horizontal list of UomConversionItems. The entry's handlers reset blank text on unfocus
 * and reject edits that fail the numeric check.
 */
using Alvevo.Arclight.Base.Core.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.UI.Controls;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Syncfusion.XForms.TextInputLayout;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToCartItemTemplate : ContentView
    {
        public AddToCartItemTemplate()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            SfLinearGradientBrush CreateGrayGradient()
            {
                var brush = new SfLinearGradientBrush();
                var startStop = new SfGradientStop { Offset = 0 };
                ((IDynamicResourceHandler)startStop).SetDynamicResource(SfGradientStop.ColorProperty, "Gray-200");
                brush.GradientStops.Add(startStop);
                var endStop = new SfGradientStop { Offset = 1 };
                ((IDynamicResourceHandler)endStop).SetDynamicResource(SfGradientStop.ColorProperty, "Gray-200");
                brush.GradientStops.Add(endStop);
                return brush;
            }

            DataTrigger CreateReadOnlyTrigger()
            {
                var trigger = new DataTrigger(typeof(SfButton))
                {
                    Binding = new Binding("IsReadOnly", source: this),
                    Value = true
                };
                trigger.Setters.Add(new Setter { Property = SfButton.BackgroundGradientProperty, Value = CreateGrayGradient() });
                trigger.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Application.Current.Resources["DisabledButtonTextColor"] });
                trigger.Setters.Add(new Setter { Property = SfButton.BorderColorProperty, Value = new DynamicResource("Gray-200") });
                return trigger;
            }

            var resources = new ResourceDictionary();

            var buttonAddToCartSmall = new Style(typeof(SfButton));
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfBorder.CornerRadiusProperty, Value = new Thickness(30) });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 38d });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 38d });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfButton.TextProperty, Value = "\uE84E" });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfButton.FontFamilyProperty, Value = Application.Current.Resources["FontArclight"] });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfBorder.HasShadowProperty, Value = false });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Application.Current.Resources["DarkSuccessColor"] });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfButton.BorderColorProperty, Value = Application.Current.Resources["DarkSuccessColor"] });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfButton.BorderWidthProperty, Value = 1d });

            var defaultGradient = new SfLinearGradientBrush();
            defaultGradient.GradientStops.Add(new SfGradientStop { Offset = 0, Color = Color.FromHex("#EBF9F5") });
            defaultGradient.GradientStops.Add(new SfGradientStop { Offset = 1, Color = Color.FromHex("#EBF9F5") });
            buttonAddToCartSmall.Setters.Add(new Setter { Property = SfButton.BackgroundGradientProperty, Value = defaultGradient });

            var disabledState = new VisualState { Name = "Disabled" };
            disabledState.Setters.Add(new Setter { Property = SfButton.BackgroundGradientProperty, Value = CreateGrayGradient() });
            disabledState.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Application.Current.Resources["DisabledButtonTextColor"] });
            disabledState.Setters.Add(new Setter { Property = SfButton.BorderColorProperty, Value = new DynamicResource("Gray-200") });
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(disabledState);
            var stateGroups = new VisualStateGroupList { commonStates };
            buttonAddToCartSmall.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = stateGroups });
            resources.Add("ButtonAddToCartSmall", buttonAddToCartSmall);

            var uomBorderSelected = new Style(typeof(SfBorder));
            uomBorderSelected.Setters.Add(new Setter { Property = SfBorder.CornerRadiusProperty, Value = new Thickness(4) });
            uomBorderSelected.Setters.Add(new Setter { Property = Layout.PaddingProperty, Value = new Thickness(8, 6) });
            uomBorderSelected.Setters.Add(new Setter { Property = SfBorder.BackgroundColorProperty, Value = Color.FromHex("#EBF9F5") });
            uomBorderSelected.Setters.Add(new Setter { Property = SfBorder.BorderWidthProperty, Value = 1d });
            uomBorderSelected.Setters.Add(new Setter { Property = SfBorder.BorderColorProperty, Value = Application.Current.Resources["DarkSuccessColor"] });
            resources.Add("UomBorderSelected", uomBorderSelected);

            Resources.Add(resources);

            var uomConversionItemsTemplateLoader = new UomConversionItemsTemplateLoader { root = this };
            var uomConversionItemsTemplate = new DataTemplate(uomConversionItemsTemplateLoader.LoadDataTemplate);
            uomConversionItemsTemplateLoader.parentValues = new object[] { uomConversionItemsTemplate, this };
            Resources.Add("UomConversionItemsTemplate", uomConversionItemsTemplate);

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var titleGrid = new Grid
            {
                ColumnSpacing = 3,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(titleGrid, 0);

            var nameLabel = new Label { Style = (Style)Application.Current.Resources["LabelSecondary"] };
            nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("Name", stringFormat: "text{0}Title"));
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            titleGrid.Children.Add(nameLabel);

            var requiredLabel = new Label
            {
                Style = (Style)Application.Current.Resources["LabelSecondary"],
                Text = "*"
            };
            Grid.SetColumn(requiredLabel, 1);
            requiredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRequired");
            titleGrid.Children.Add(requiredLabel);

            rootGrid.Children.Add(titleGrid);

            var quantityGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(quantityGrid, 1);

            var quantityEntry = new Entry
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                Keyboard = Keyboard.Numeric
            };
            quantityEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsReadOnly", converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"], source: this));
            quantityEntry.TextChanged += Entry_TextChanged;
            quantityEntry.Unfocused += Entry_Unfocused;
            quantityEntry.SetBinding(Entry.TextProperty, new Binding("Value", source: this));
            quantityEntry.SetDynamicResource(Entry.FontSizeProperty, "DefaultFontSize");

            var quantityInputLayout = new SfTextInputLayout
            {
                VerticalOptions = LayoutOptions.Center,
                OutlineCornerRadius = 4,
                InputView = quantityEntry
            };
            quantityInputLayout.SetBinding(Element.AutomationIdProperty, new Binding("Name", stringFormat: "entry{0}Quantity"));
            Grid.SetColumn(quantityInputLayout, 0);
            quantityGrid.Children.Add(quantityInputLayout);

            var buttonsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetColumn(buttonsGrid, 1);

            var decreaseButton = new SfButton
            {
                Style = buttonAddToCartSmall,
                Text = "\uE834"
            };
            decreaseButton.SetBinding(Element.AutomationIdProperty, new Binding("Name", stringFormat: "btnDecrease{0}Quantity"));
            Grid.SetColumn(decreaseButton, 0);
            decreaseButton.SetBinding(SfButton.CommandProperty, new Binding("ValueDecrementCommand", source: this));
            decreaseButton.Triggers.Add(CreateReadOnlyTrigger());
            buttonsGrid.Children.Add(decreaseButton);

            var increaseButton = new SfButton
            {
                Style = buttonAddToCartSmall,
                Text = "\uE84B"
            };
            increaseButton.SetBinding(Element.AutomationIdProperty, new Binding("Name", stringFormat: "btnIncrease{0}Quantity"));
            Grid.SetColumn(increaseButton, 1);
            increaseButton.SetBinding(SfButton.CommandProperty, new Binding("ValueIncrementCommand", source: this));
            increaseButton.Triggers.Add(CreateReadOnlyTrigger());
            buttonsGrid.Children.Add(increaseButton);

            quantityGrid.Children.Add(buttonsGrid);
            rootGrid.Children.Add(quantityGrid);

            var hintLabel = new Label { Style = (Style)Application.Current.Resources["LabelCatalogHint"] };
            Grid.SetRow(hintLabel, 2);
            hintLabel.SetBinding(VisualElement.IsVisibleProperty, "IsHintMessageVisible");
            hintLabel.SetBinding(Label.TextProperty, "HintMessage");
            rootGrid.Children.Add(hintLabel);

            var uomConversionItemsLayout = new StackLayout
            {
                Margin = new Thickness(0, 8, 0, 0),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(uomConversionItemsLayout, 3);
            uomConversionItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "UomConversionItems");
            BindableLayout.SetItemTemplate(uomConversionItemsLayout, uomConversionItemsTemplate);
            rootGrid.Children.Add(uomConversionItemsLayout);

            Content = rootGrid;
        }

        /// <summary>
        /// A blank entry is written back as "0" when focus leaves, so Value is not left empty.
        /// </summary>
        void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(((Entry)sender).Text))
            {
                Entry entry = (Entry)sender;
                entry.Text = "0";
            }
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(string.IsNullOrEmpty(e.NewTextValue))
                return;

            var newText = e.NewTextValue;
            var firstZeroIndex = newText.IndexOf('0');
            var dotIndex = newText.IndexOf('.');
            var validate = ValidationHelper.IsNumeric(newText);

            // For "1.0a", the zero is at index 2 and the dot at index 1. Because the text fails
            // IsNumeric, it resets to "0". Other failing text reverts to the previous value.
            if(firstZeroIndex > dotIndex && dotIndex != -1 && !validate)
            {
                ((Entry)sender).Text = "0";
            }
            else
            {
                if (!validate)
                    ((Entry)sender).Text = e.OldTextValue;
            }
        }
    }
}
