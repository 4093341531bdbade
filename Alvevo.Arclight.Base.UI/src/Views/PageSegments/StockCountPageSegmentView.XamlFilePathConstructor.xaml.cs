/*
 * Binds this view's labels, buttons and frame by property name to a StockCountBranchItemViewModel,
 * so every control resolves against whatever binding context the view receives rather than a fixed
 * source object. The bindings are set once in the constructor, and later context changes update
 * the controls.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments;

[XamlFilePath("Views/PageSegments/StockCountPageSegmentView.xaml")]
public partial class StockCountPageSegmentView : ContentView
{
    public StockCountPageSegmentView()
    {
        // This must run first because it creates the named controls from the XAML; without it, the
        // SetBinding calls below would find those fields null.
        InitializeComponent();

        labelBranch.SetBinding(Label.TextProperty, nameof(StockCountBranchItemViewModel.BranchName));

        labelSupervisor.SetBinding(Label.TextProperty, nameof(StockCountBranchItemViewModel.SupervisorName));

        buttonStart.SetBinding(Button.CommandProperty, nameof(StockCountBranchItemViewModel.StartStockCountCommand));

        // Enabled state gets its own binding to CanStartStockCount, next to the command binding;
        // the cancel button repeats this pairing.
        buttonStart.SetBinding(VisualElement.IsEnabledProperty, nameof(StockCountBranchItemViewModel.CanStartStockCount));

        buttonCancel.SetBinding(Button.CommandProperty, nameof(StockCountBranchItemViewModel.CancelStockCountCommand));

        buttonCancel.SetBinding(VisualElement.IsEnabledProperty, nameof(StockCountBranchItemViewModel.CanCancelStockCount));

        labelTime.SetBinding(Label.TextProperty, nameof(StockCountBranchItemViewModel.TimeLabel));

        // The stock count frame is visible only while HasStockCountEvent is true.
        frameStockCount.SetBinding(VisualElement.IsVisibleProperty, nameof(StockCountBranchItemViewModel.HasStockCountEvent));

        labelStockCountId.SetBinding(Label.TextProperty, nameof(StockCountBranchItemViewModel.StockCountEventId));

        labelDate.SetBinding(Label.TextProperty, nameof(StockCountBranchItemViewModel.DisplayedDate));

        labelActualTime.SetBinding(Label.TextProperty, nameof(StockCountBranchItemViewModel.DisplayedTime));
    }

}
