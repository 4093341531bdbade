/*
 * Connects a home screen segment's controls to its view model through ReactiveUI one-way bindings,
 * so values and commands flow from the view model into the view but control changes never flow
 * back. Every binding made in SetUp is added to the Bindings collection, and disposing that
 * collection detaches them all at once. Most task tiles follow the same pattern: one boolean flag
 * shows or hides the tile, and one command runs when it is tapped.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ViewModels;
using ReactiveUI;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
        /// <summary>
        /// Each binding returns a subscription that DisposeWith stores in Bindings; without it, the
        /// view would keep following the view model until that subscription was disposed some other
        /// way.
        /// </summary>
        protected override void SetUp()
        {
            // goToInsightsCommand is an element with its own Command property, so a tap on it runs
            // GoToCallRateInsightsCommand.
            this.OneWayBind(ViewModel, vm => vm.GoToCallRateInsightsCommand, v => v.goToInsightsCommand.Command).DisposeWith(Bindings);

            // Shortcuts
            this.OneWayBind(ViewModel, vm => vm.ShortcutsText, v => v.shortcutsTitleLabel.Text).DisposeWith(Bindings);
            // HasSelectedUser also controls settingsTitleLabel, tasksHeaderLabel and
            // changeUserButton below, so with no selected user all four are hidden together.
            this.OneWayBind(ViewModel, vm => vm.HasSelectedUser, v => v.changeShortcutsButton.IsVisible).DisposeWith(Bindings);

            // Edit Shortcut
            this.OneWayBind(ViewModel, vm => vm.EditShortcutCommand, v => v.changeShortcutsButton.Command).DisposeWith(Bindings);

            // Settings
            this.OneWayBind(ViewModel, vm => vm.HasSelectedUser, v => v.settingsTitleLabel.IsVisible).DisposeWith(Bindings);
            // Only the settings label is hidden when no user is selected; this button's visibility
            // is not bound here.
            this.OneWayBind(ViewModel, vm => vm.GotoSettingsCommand, v => v.settingsConfigButton.Command).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.SettingsText, v => v.settingsTitleLabel.Text).DisposeWith(Bindings);

            // Tasks
            this.OneWayBind(ViewModel, vm => vm.HasSelectedUser, v => v.tasksHeaderLabel.IsVisible).DisposeWith(Bindings);
            // Only the label's text is bound here, so whether the empty-tasks message shows is
            // decided elsewhere.
            this.OneWayBind(ViewModel, vm => vm.EmptyTasksDisplayMessage, v => v.emptyTasksMessageLabel.Text).DisposeWith(Bindings);
            // Switching users changes HasSelectedUser, which in turn updates the visibility
            // bindings above.
            this.OneWayBind(ViewModel, vm => vm.SwitchUsersCommand, v => v.changeUserButton.Command).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.HasSelectedUser, v => v.changeUserButton.IsVisible).DisposeWith(Bindings);

            // Tasks - Stock In
            this.OneWayBind(ViewModel, vm => vm.ShouldShowVanStockInTask, v => v.stockInSegment.IsVisible).DisposeWith(Bindings);
            // Tiles expose TapCommand rather than Command, so each task's Perform command is bound
            // to that property.
            this.OneWayBind(ViewModel, vm => vm.PerformVanStockInCommand, v => v.stockInSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Stock Out
            this.OneWayBind(ViewModel, vm => vm.ShouldShowVanStockOutTask, v => v.stockOutSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformVanStockOutCommand, v => v.stockOutSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Payment
            this.OneWayBind(ViewModel, vm => vm.ShouldShowPaymentTask, v => v.paymentSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformPaymentCommand, v => v.paymentSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Van Transfer Request
            this.OneWayBind(ViewModel, vm => vm.ShouldShowVanTransferRequestTask, v => v.vanTransferSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformVanTransferRequestCommand, v => v.vanTransferSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Stock Request
            this.OneWayBind(ViewModel, vm => vm.ShouldShowTransferRequestTask, v => v.stockRequestSegment.IsVisible).DisposeWith(Bindings);
            // This tile's visibility comes from ShouldShowTransferRequestTask, while its tap runs
            // PerformStockRequestCommand.
            this.OneWayBind(ViewModel, vm => vm.PerformStockRequestCommand, v => v.stockRequestSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Van Sales Return
            this.OneWayBind(ViewModel, vm => vm.ShouldShowVanSalesReturnTask, v => v.vanSalesReturnSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformVanSalesReturnCommand, v => v.vanSalesReturnSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Minimum Stock Holding
            this.OneWayBind(ViewModel, vm => vm.ShouldShowMinimumStockHoldingTask, v => v.minimumStockHoldingSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformMinimumStockHoldingCommand, v => v.minimumStockHoldingSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Approval
            this.OneWayBind(ViewModel, vm => vm.ShouldShowApprovalTask, v => v.approvalSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformApprovalCommand, v => v.approvalSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Check In
            this.OneWayBind(ViewModel, vm => vm.ShouldShowCheckInTask, v => v.checkInSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformCheckInCommand, v => v.checkInSegment.TapCommand).DisposeWith(Bindings);
            // The tile text follows the path CheckInTaskItem.Name, so replacing CheckInTaskItem on
            // the view model changes the label; the other task tiles get no text binding here.
            this.OneWayBind(ViewModel, vm => vm.CheckInTaskItem.Name, v => v.checkInSegment.Text).DisposeWith(Bindings);

            // Tasks - Check Out
            this.OneWayBind(ViewModel, vm => vm.ShouldShowCheckOutTask, v => v.checkOutSegment.IsVisible).DisposeWith(Bindings);
            this.OneWayBind(ViewModel, vm => vm.PerformCheckOutCommand, v => v.checkOutSegment.TapCommand).DisposeWith(Bindings);
            // Uses the same path pattern as check-in, reading Name from CheckOutTaskItem.
            this.OneWayBind(ViewModel, vm => vm.CheckOutTaskItem.Name, v => v.checkOutSegment.Text).DisposeWith(Bindings);

            // Tasks - Non Customer Locations Take Count
            this.OneWayBind(ViewModel, vm => vm.ShouldShowNonCustomerLocationsTakeCountTask, v => v.takeCountSegment.IsVisible).DisposeWith(Bindings);
            // Visibility and tap are bound like the other tasks; the report-forward tile that
            // follows gets only a visibility binding.
            this.OneWayBind(ViewModel, vm => vm.PerformNonCustomerLocationsTakeCountCommand, v => v.takeCountSegment.TapCommand).DisposeWith(Bindings);

            // Tasks - Report Forward
            this.OneWayBind(ViewModel, vm => vm.ShouldShowReportForwardTask, v => v.reportForwardSegment.IsVisible).DisposeWith(Bindings);
        }
    }
}
