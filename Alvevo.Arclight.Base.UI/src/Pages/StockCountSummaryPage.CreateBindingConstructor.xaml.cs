/*
 * Wires the stock count summary page's XAML controls to its view model using MvvmCross fluent
 * bindings. InitializeComponent builds the named controls, then each binding links one control
 * property to a view model property, some through a converter. The view model's popup state drives
 * the top bar, its branch drives the indicator text, and it supplies the filter control's command,
 * visibility and items.
 */
using Alvevo.Arclight.Base.Core.Constants.Converters;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Applications;
using Alvevo.Arclight.Base.UI.Constants.Converters;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Fonts;
using Alvevo.Arclight.Base.UI.Models.Templates;
using Alvevo.Arclight.Base.UI.ViewModels.DataTemplates;
using Alvevo.Arclight.Base.UI.ViewModels.DataTemplates.StockCount;
using Alvevo.Arclight.Base.UI.Views.Controls;
using Alvevo.Arclight.Base.UI.Views.CustomBindingProperties;
using Alvevo.Arclight.Base.UI.Views.CustomBindingProperties.StockCounts;
using FFImageLoading;
using FFImageLoading.Work;
using MvvmCross.Forms.Bindings;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.Buttons;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountSummaryPage : BaseContentPage<StockCountSummaryViewModel>
    {
        public StockCountSummaryPage()
        {
            // Must run before the bindings below, because the named controls such as boFilters are
            // only created here.
            InitializeComponent();

            this.CreateBinding(() => Title, () => This.ViewModel.Title);

            AttachmentPanelBgTopBar.CreateBinding(
                () => AttachmentPanelBgTopBar.IsVisible, 
                () => This.ViewModel.IsPopupVisible);
            // ShowMenuCommand is passed through TapGestureRecognizerListConverter to fill the top
            // bar's GestureRecognizers, not bound to a command property.
            AttachmentPanelBgTopBar.CreateBinding(
                () => AttachmentPanelBgTopBar.GestureRecognizers, 
                () => This.ViewModel.ShowMenuCommand)
                .WithConversion(new TapGestureRecognizerListConverter());
            // The indicator shows the converted value, not the raw branch name.
            this.CreateBinding(() => IndicatorText.Text, () => This.ViewModel.Branch.Name)
                .WithConversion(new BranchNameToAbbreviationConverter());
            this.CreateBinding(() => SummaryItemsListView.IsVisible, () => This.ViewModel.HasStockCountEvent);

            this.CreateBinding(() => boFilters.FilterCommand, () => This.ViewModel.ShowPopupCommand);

            boFilters.CreateBinding(
                () => boFilters.IsVisible,
                () => This.ViewModel.HasFilteredItems);
            // OneWay means changes to FilteredItems update the control, but the control's Items
            // are never written back.
            boFilters.CreateBinding(
                () => boFilters.Items,
                () => This.ViewModel.FilteredItems)
                .OneWay();
        }
    }
}
