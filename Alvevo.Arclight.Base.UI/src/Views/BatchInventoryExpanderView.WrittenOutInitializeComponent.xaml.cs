/*
 * Builds the batch inventory panel in code: local styles and templates go into Resources first,
 * then a title row, an expand/collapse label, a list bound to the control's Inventories, and
 * separator lines. Tapping the label expands or collapses every downloaded inventory item.
 */
using System;
using System.Linq;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Setup;
using Alvevo.Arclight.Base.UI.Views.Layouts;
using MvvmCross;
using Needle.Base;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class BatchInventoryExpanderView : Grid
    {
        public BatchInventoryExpanderView()
        {
            // Tracking starts before InitializeComponent and a step is logged after it, so the
            // logged step covers building the layout.
            TimingLogger.StartTracking(new[] { LogTag.BatchInventory.ToString()});
            InitializeComponent();
            TimingLogger.LogStep(LogTag.BatchInventory.ToString());
        }

        private void InitializeComponent()
        {
            ThisControl = this;

            Padding = new Thickness(16);
            BackgroundColor = Color.White;
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(33) },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = new GridLength(17) }
            };
            RowSpacing = 0;

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            frameStyle.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent });
            frameStyle.Setters.Add(new Setter { Property = Layout.PaddingProperty, Value = new Thickness(16, 12) });
            frameStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetStaticResource<object>("BackgroundSuccessColor") });
            var outOfStockFrameTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsInStock"),
                Value = "False"
            };
            outOfStockFrameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetStaticResource<object>("LightRed") });
            frameStyle.Triggers.Add(outOfStockFrameTrigger);
            Resources.Add("frameStyle", frameStyle);

            var stockLabelStyle = new Style(typeof(Label)) { BasedOn = GetStaticResource<Style>("LabelMain") };
            stockLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            stockLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            stockLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            stockLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource<object>("GreenColor") });
            stockLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            var stockTextBinding = new MultiBinding
            {
                Converter = GetStaticResource<IMultiValueConverter>("BatchInventoryStockLabelConverter")
            };
            stockTextBinding.Bindings.Add(new Binding("IsInStock"));
            stockTextBinding.Bindings.Add(new Binding("ShowExactStockQuantity", source: ThisControl));
            stockTextBinding.Bindings.Add(new Binding("StockQuantity"));
            stockLabelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = stockTextBinding });
            var outOfStockLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsInStock"),
                Value = "False"
            };
            outOfStockLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource<object>("DangerColor") });
            stockLabelStyle.Triggers.Add(outOfStockLabelTrigger);
            Resources.Add("stockLabelStyle", stockLabelStyle);

            var itemTitleStyle = new Style(typeof(Label)) { BasedOn = GetStaticResource<Style>("LabelMain") };
            itemTitleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            itemTitleStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            itemTitleStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            itemTitleStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("itemTitleStyle", itemTitleStyle);

            Resources.Add("subItemTemplate", new DataTemplate(LoadSubItemTemplate));
            Resources.Add("expanderTemplate", new DataTemplate(LoadExpanderTemplate));

            var titleLabel = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = GetStaticResource<Style>("LabelMain"),
                Text = Translate("BatchInventory"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Children.Add(titleLabel);

            var expandAllLabel = new Label
            {
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.End,
                Style = GetStaticResource<Style>("LabelMain"),
                Text = Translate("ExpandAll"),
                TextColor = GetStaticResource<Color>("GreenColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            var expandAllTap = new TapGestureRecognizer();
            expandAllTap.Tapped += ExpandCollpaseAll_Tapped;
            expandAllLabel.GestureRecognizers.Add(expandAllTap);
            var allExpandedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsAllExpanded", source: ThisControl),
                Value = "True"
            };
            allExpandedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("CollapseAll") });
            expandAllLabel.Triggers.Add(allExpandedTrigger);
            Children.Add(expandAllLabel);

            var topLine = new Line
            {
                Margin = new Thickness(0, 16, 0, 0),
                BackgroundColor = GetStaticResource<Color>("VeryLightGray"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(topLine, 1);
            Children.Add(topLine);

            expanders = new SfListView
            {
                AutoFitMode = AutoFitMode.DynamicHeight,
                ItemSpacing = new Thickness(0, 8),
                ItemTemplate = GetStaticResource<DataTemplate>("expanderTemplate"),
                SelectionBackgroundColor = Color.Transparent
            };
            Grid.SetRow(expanders, 2);
            expanders.SetBinding(SfListView.ItemsSourceProperty, new Binding("Inventories", source: ThisControl));
            Children.Add(expanders);

            var bottomLine = new Line
            {
                Margin = new Thickness(0, 16, 0, 0),
                BackgroundColor = GetStaticResource<Color>("VeryLightGray"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(bottomLine, 3);
            Children.Add(bottomLine);
        }

        private T GetStaticResource<T>(string key)
        {
            // Local keys win over application keys, so styles registered in InitializeComponent
            // must be added before anything looks them up.
            if (Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }

        private string Translate(string key)
        {
            var translate = new TranslateExtension
            {
                Converter = GetStaticResource<IValueConverter>("UppercaseConverter"),
                Text = key
            };
            return (string)((IMarkupExtension)translate).ProvideValue(null);
        }

        private void ExpandCollpaseAll_Tapped(object sender, EventArgs e)
        {
            if (ThisControl.BindingContext is BatchInventoryVm vm)
            {
                // This is true only when every item is both downloaded and expanded. With one
                // undownloaded item it stays false, so a tap always expands the downloaded items.
                // On an empty list it is true, and the loop does nothing.
                var isExpandAll = vm.Inventories
                    .All(k => k.IsDonwloaded && k.IsExpanded);

                foreach (var item in vm.Inventories)
                {
                    // Undownloaded items keep their state whichever way the tap goes.
                    if (!item.IsDonwloaded)
                        continue;

                    item.IsExpanded = !isExpandAll;
                }
            }
        }
    }
}
