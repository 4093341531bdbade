/*
 * Declares the bindable properties of a Xamarin.Forms content view that shows a multiple-selection
 * filter for orders: commands to toggle options and to search, the search text, a selection
 * summary, counts and the option items. Each property is backed by a static BindableProperty and
 * reads and writes through GetValue and SetValue, so bindings and XAML see every change. Most
 * properties carry a PropertyBindingByPath attribute that pairs a property of OrdersViewModel with
 * a member of ListMultipleSelectionFilter.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersPageSegmentView : BaseSimpleContentView
    {
        /// <summary>
        /// Each key is registered under the nameof its CLR property, so a binding by name reaches
        /// the same stored value as the wrapper below; renaming one side alone breaks that link.
        /// </summary>
        public static readonly BindableProperty ToggleMultipleSelectionFilterOptionsCommandProperty = BindableProperty.Create(nameof(ToggleMultipleSelectionFilterOptionsCommand), typeof(ICommand), typeof(OrdersPageSegmentView), null);
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(OrdersPageSegmentView), null);
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(OrdersPageSegmentView), null);
        public static readonly BindableProperty SelectionTextProperty = BindableProperty.Create(nameof(SelectionText), typeof(string), typeof(OrdersPageSegmentView), null);
        public static readonly BindableProperty TotalSelectedCountProperty = BindableProperty.Create(nameof(TotalSelectedCount), typeof(int), typeof(OrdersPageSegmentView), null);
        /// <summary>
        /// The flag starts as false and the option count below starts at 0.
        /// </summary>
        public static readonly BindableProperty HasSelectedOptionProperty = BindableProperty.Create(nameof(HasSelectedOption), typeof(bool), typeof(OrdersPageSegmentView), false);
        public static readonly BindableProperty TotalOptionsCountProperty = BindableProperty.Create(nameof(TotalOptionsCount), typeof(int), typeof(OrdersPageSegmentView), 0);
        public static readonly BindableProperty SelectionOptionsProperty = BindableProperty.Create(nameof(SelectionOptions), typeof(IEnumerable<FilterOptionItemViewModel>), typeof(OrdersPageSegmentView), null);
        
        public OrdersPageSegmentView()
        {
            // Builds the element tree declared in the XAML half of this partial class, which is
            // compiled at build time because of the XamlCompilation attribute.
            InitializeComponent();
        }

        /// <summary>
        /// The first argument names the view model property that holds the filter, and the second
        /// names the member on that filter; OneWay is passed here and for SelectionText.
        /// </summary>
        [PropertyBindingByPath(nameof(OrdersViewModel.ViewingListMultipleSectionFilterOptions), nameof(ListMultipleSelectionFilter.ToggleMultipleSelectionFilterOptionsCommand), BindingMode.OneWay)]
        public ICommand ToggleMultipleSelectionFilterOptionsCommand
        {
            get => (ICommand)GetValue(ToggleMultipleSelectionFilterOptionsCommandProperty); set => SetValue(ToggleMultipleSelectionFilterOptionsCommandProperty, value);
        }

        /// <summary>
        /// No mode argument is passed here, so the attribute's own default mode applies.
        /// </summary>
        [PropertyBindingByPath(nameof(OrdersViewModel.ViewingListMultipleSectionFilterOptions), nameof(ListMultipleSelectionFilter.SearchCommand))]
        public ICommand? SearchCommand
        {
            get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value);
        }

        [PropertyBindingByPath(nameof(OrdersViewModel.ViewingListMultipleSectionFilterOptions), nameof(ListMultipleSelectionFilter.SearchText))]
        public string? SearchText
        {
            get => (string?)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value);
        }

        [PropertyBindingByPath(nameof(OrdersViewModel.ViewingListMultipleSectionFilterOptions), nameof(ListMultipleSelectionFilter.SelectionText), BindingMode.OneWay)]
        public string? SelectionText
        {
            get => (string?)GetValue(SelectionTextProperty); set => SetValue(SelectionTextProperty, value);
        }

        [PropertyBindingByPath(nameof(OrdersViewModel.ViewingListMultipleSectionFilterOptions), nameof(ListMultipleSelectionFilter.TotalSelectedCount))]
        public int TotalSelectedCount
        {
            get => (int)GetValue(TotalSelectedCountProperty); set => SetValue(TotalSelectedCountProperty, value);
        }

        /// <summary>
        /// Only a getter is exposed, so the value changes only when something calls SetValue with
        /// HasSelectedOptionProperty.
        /// </summary>
        public bool HasSelectedOption
        {
            get => (bool)GetValue(HasSelectedOptionProperty);
        }

        public int TotalOptionsCount
        {
            get => (int)GetValue(TotalOptionsCountProperty);
        }

        /// <summary>
        /// No PropertyBindingByPath attribute is attached, so this collection is filled only by an
        /// explicit binding or assignment.
        /// </summary>
        public IEnumerable<FilterOptionItemViewModel> SelectionOptions
        {
            get => (IEnumerable<FilterOptionItemViewModel>)GetValue(SelectionOptionsProperty); set => SetValue(SelectionOptionsProperty, value);
        }
    }
}
