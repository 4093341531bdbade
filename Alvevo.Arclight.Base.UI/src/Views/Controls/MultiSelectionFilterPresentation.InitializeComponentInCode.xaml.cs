/*
 * Builds the filter view in code: a title and reset header, a summary of selected names, a search
 * entry, a select-all row with a selected/total counter, and a scrolling option list, each bound
 * by property name to a ListMultipleSelectionFilter binding context.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MultiSelectionFilter = Alvevo.Arclight.Base.Core.Models.Alvevo.ListMultipleSelectionFilter;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectionFilterPresentation : StackLayout
    {
        private MultiSelectionFilterPresentation ThisControl;
        /// <summary>
        /// Shows IsAllSelected, but an empty grid stacked over it in the same cell takes the taps
        /// and runs SelectAllCommand.
        /// </summary>
        private SfCheckBox MasterSelect;

        public MultiSelectionFilterPresentation()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ThisControl = this;

            Orientation = StackOrientation.Vertical;
            Style = (Style)FindResource("BaseStackLayout");

            var itemTemplate = new DataTemplate(LoadItemTemplate);
            Resources.Add("itemTemplate", itemTemplate);

            // Header: title and reset action
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };

            var titleLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelMain"),
                Text = (string)new TranslateExtension { Text = "CreatedBy" }.ProvideValue(null),
                VerticalTextAlignment = TextAlignment.Center
            };
            header.Children.Add(titleLabel);

            var resetLabel = new Label
            {
                CharacterSpacing = 1.5,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)FindResource("LabelMain"),
                Text = (string)new TranslateExtension
                {
                    Converter = (IValueConverter)FindResource("UppercaseConverter"),
                    Text = "Reset"
                }.ProvideValue(null),
                TextColor = (Color)FindResource("DangerColor"),
                VerticalTextAlignment = TextAlignment.Center
            };
            resetLabel.SetBinding(TouchEffect.CommandProperty, nameof(MultiSelectionFilter.ResetCommand));
            resetLabel.SetValue(TouchEffect.NativeAnimationProperty, true);
            resetLabel.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindResource("RippleColor"));
            header.Children.Add(resetLabel);

            Children.Add(header);

            Children.Add(new BoxView
            {
                Margin = new Thickness(0, 8),
                Style = (Style)FindResource("Separator")
            });

            // Names of the selected options
            var selectedNamesLabel = new FlexibleLabel();
            selectedNamesLabel.SetBinding(FlexibleLabel.TextProperty, nameof(MultiSelectionFilter.AllSelectedOptionsNamesString));
            Children.Add(selectedNamesLabel);

            // Search bar
            var searchBorder = new SfBorder
            {
                Margin = new Thickness(0, 4),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindResource("SFBorderSearchbar")
            };

            var searchInputLayout = new SfTextInputLayout
            {
                Style = (Style)FindResource("InputLayoutSearch")
            };

            searchInputLayout.LeadingView = new Label
            {
                Style = (Style)FindResource("LabelSearchbarIcon")
            };

            var clearSearchLabel = new Label
            {
                FontSize = 12,
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE85D",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var clearSearchTap = new TapGestureRecognizer();
            clearSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MultiSelectionFilter.ClearSearchCommand));
            clearSearchLabel.GestureRecognizers.Add(clearSearchTap);
            searchInputLayout.TrailingView = clearSearchLabel;

            var searchEntry = new Entry
            {
                AutomationId = "entrySearchBar",
                Placeholder = (string)new TranslateExtension { Text = "Search" }.ProvideValue(null),
                ReturnType = ReturnType.Search
            };
            searchEntry.SetBinding(VisualElement.IsEnabledProperty,
                new Binding(nameof(MultiSelectionFilter.IsSearching), converter: (IValueConverter)FindResource("InverseBoolConverter")));
            searchEntry.SetBinding(Entry.ReturnCommandProperty, nameof(MultiSelectionFilter.SearchCommand));
            searchEntry.SetBinding(Entry.TextProperty, nameof(MultiSelectionFilter.SearchText));
            searchInputLayout.InputView = searchEntry;

            searchBorder.Content = searchInputLayout;
            Children.Add(searchBorder);

            // Select all and counter
            var selectAllRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(selectAllRow, 1);

            var checkBoxGrid = new Grid();

            MasterSelect = new SfCheckBox { AutomationId = "btnSelectAllOptions" };
            MasterSelect.SetBinding(ToggleButton.IsCheckedProperty, nameof(MultiSelectionFilter.IsAllSelected));
            checkBoxGrid.Children.Add(MasterSelect);

            var selectAllOverlay = new Grid();
            var selectAllTap = new TapGestureRecognizer();
            selectAllTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MultiSelectionFilter.SelectAllCommand));
            selectAllOverlay.GestureRecognizers.Add(selectAllTap);
            checkBoxGrid.Children.Add(selectAllOverlay);

            selectAllRow.Children.Add(checkBoxGrid);

            selectAllRow.Children.Add(new Label
            {
                Style = (Style)FindResource("LabelMain"),
                Text = (string)new TranslateExtension { Text = "SelectAll" }.ProvideValue(null),
                VerticalTextAlignment = TextAlignment.Center
            });

            var counter = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };

            var selectedCountLabel = new Label { Style = (Style)FindResource("LabelSecondaryBold") };
            selectedCountLabel.SetBinding(Label.TextProperty, nameof(MultiSelectionFilter.TotalSelectedCount));
            counter.Children.Add(selectedCountLabel);

            counter.Children.Add(new Label
            {
                Style = (Style)FindResource("LabelSecondaryBold"),
                Text = "/"
            });

            var totalCountLabel = new Label { Style = (Style)FindResource("LabelMain") };
            totalCountLabel.SetBinding(Label.TextProperty, nameof(MultiSelectionFilter.TotalOptionsCount));
            counter.Children.Add(totalCountLabel);

            selectAllRow.Children.Add(counter);
            Children.Add(selectAllRow);

            // Options
            var optionsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 16,
                VerticalOptions = LayoutOptions.Center
            };
            optionsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(MultiSelectionFilter.DisplaySelectionOptions));
            BindableLayout.SetItemTemplate(optionsLayout, itemTemplate);

            Children.Add(new ScrollView { Content = optionsLayout });

            Children.Add(new BoxView
            {
                Margin = new Thickness(0, 8),
                Style = (Style)FindResource("Separator")
            });
        }

        /// <summary>
        /// Checks this control's own resources first, then the application's, so local keys take
        /// precedence.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
