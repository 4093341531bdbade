/*
 * Code-behind for a popup view that works with a variable-product stock-count item view model and
 * exposes bool, string and command bindable properties for binding. It drives a two-tab layout:
 * tapping either dot label, or changing the tab directly, selects that tab and restyles both dots
 * so the active one is blue and larger. The constructor calls the first tab's handler once, so the
 * view opens on tab 0 with its dots matching. It also toggles a combo dropdown on iOS only, and
 * selects all text in the count and damaged entries when they gain focus.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class StockCountVariableItemPopup : BaseContentView<VariableStockCountProductDetailsItemViewModel>
    {
        /// <summary>
        /// Font sizes for the dot indicators: the small size marks the inactive tab and the big
        /// size marks the active one.
        /// </summary>
        private const int _smallDotSize = 20;
        private const int _bigDotSize = 30;

        #region Bindable Props

        /// <summary>
        /// No default value is given, so this reads false until something binds or sets it; the
        /// other bool property below behaves the same way.
        /// </summary>
        public static readonly BindableProperty CanSelectAttributeOptionProperty =
            BindableProperty.Create(nameof(CanSelectAttributeOption), typeof(bool), typeof(StockCountVariableItemPopup));
        public bool CanSelectAttributeOption
        {
            get { return (bool)GetValue(CanSelectAttributeOptionProperty); }
            set { SetValue(CanSelectAttributeOptionProperty, value); }
        }

        public static readonly BindableProperty IsPriceInputVisibleProperty =
            BindableProperty.Create(nameof(IsPriceInputVisible), typeof(bool), typeof(StockCountVariableItemPopup));
        public bool IsPriceInputVisible
        {
            get { return (bool)GetValue(IsPriceInputVisibleProperty); }
            set { SetValue(IsPriceInputVisibleProperty, value); }
        }

        public static readonly BindableProperty CurrentPriceHintProperty =
            BindableProperty.Create(nameof(CurrentPriceHint), typeof(string), typeof(StockCountVariableItemPopup));
        public string CurrentPriceHint
        {
            get { return (string)GetValue(CurrentPriceHintProperty); }
            set { SetValue(CurrentPriceHintProperty, value); }
        }

        public static readonly BindableProperty ShowAttachmentsPanelCommandProperty =
            BindableProperty.Create(nameof(ShowAttachmentsPanelCommand), typeof(ICommand), typeof(StockCountVariableItemPopup));
        public ICommand ShowAttachmentsPanelCommand
        {
            get { return (ICommand)GetValue(ShowAttachmentsPanelCommandProperty); }
            set { SetValue(ShowAttachmentsPanelCommandProperty, value); }
        }

        public static readonly BindableProperty GoToBatchScannerPageCommandProperty =
            BindableProperty.Create(nameof(GoToBatchScannerPageCommand), typeof(ICommand), typeof(StockCountVariableItemPopup));
        public ICommand GoToBatchScannerPageCommand
        {
            get { return (ICommand)GetValue(GoToBatchScannerPageCommandProperty); }
            set { SetValue(GoToBatchScannerPageCommandProperty, value); }
        }

        public static readonly BindableProperty NavigateToImageViewCommandProperty =
            BindableProperty.Create(nameof(NavigateToImageViewCommand), typeof(ICommand), typeof(StockCountVariableItemPopup));
        public ICommand NavigateToImageViewCommand
        {
            get { return (ICommand)GetValue(NavigateToImageViewCommandProperty); }
            set { SetValue(NavigateToImageViewCommandProperty, value); }
        }

        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(StockCountVariableItemPopup));
        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public static readonly BindableProperty SaveCartItemCommandProperty =
            BindableProperty.Create(nameof(SaveCartItemCommand), typeof(ICommand), typeof(StockCountVariableItemPopup));
        public ICommand SaveCartItemCommand
        {
            get { return (ICommand)GetValue(SaveCartItemCommandProperty); }
            set { SetValue(SaveCartItemCommandProperty, value); }
        }

        #endregion

        public StockCountVariableItemPopup()
        {
            InitializeComponent();

            // This must run after InitializeComponent, because the handler uses the named controls
            // it creates. The null arguments are safe because the handler reads neither sender nor
            // args.
            LblStockCountIndicator_Tapped(null, null);
        }

        private void LblStockCountIndicator_Tapped(object sender, EventArgs e)
        {
            // Setting the index may raise Tab_SelectionChanged, which routes back here. Each call
            // makes the same assignments, so repeated calls leave the same state.
            TopTab.SelectedIndex = 0;

            lblStockCountIndicator.TextColor = ColorStyle.BlueBadgeColor;
            lblStockCountIndicator.FontSize = _bigDotSize;

            lblAdditionalInfoIndicator.TextColor = ColorStyle.VeryLightGreyColor;
            lblAdditionalInfoIndicator.FontSize = _smallDotSize;
        }

        private void LblAdditionalInfoIndicator_Tapped(object sender, EventArgs e)
        {
            // This mirrors the first-tab handler with the colours and sizes swapped, so exactly
            // one dot is highlighted at a time.
            TopTab.SelectedIndex = 1;

            lblStockCountIndicator.TextColor = ColorStyle.VeryLightGreyColor;
            lblStockCountIndicator.FontSize = _smallDotSize;

            lblAdditionalInfoIndicator.TextColor = ColorStyle.BlueBadgeColor;
            lblAdditionalInfoIndicator.FontSize = _bigDotSize;
        }

        private void Tab_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            // Any index other than 0 is treated as the second tab. For example, index 1 (or a
            // higher one) highlights the additional-info dot.
            if (e.Index == 0)
                LblStockCountIndicator_Tapped(null, null);
            else
                LblAdditionalInfoIndicator_Tapped(null, null);
        }

        private void UOMSelection_Tapped(object sender, EventArgs e)
        {
            // On other platforms the tap does nothing here. On iOS each tap flips the dropdown, so
            // a tap while it is open closes it.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var status = combo.IsDropDownOpen;
                combo.IsDropDownOpen = !status;
            }
        }

        private void CountEntry_Focused(object sender, FocusEventArgs e)
        {
            // Delay select it to make it under this UI thread
            Device.BeginInvokeOnMainThread(() =>
            {
                CountEntry.CursorPosition = 0;
                // A null Text gives a selection length of 0. For example, text "12" gives cursor 0
                // and length 2, which selects the whole value so typing replaces it.
                CountEntry.SelectionLength = CountEntry.Text?.Length ?? 0;
            });
        }

        private void DamagedEntry_Focused(object sender, FocusEventArgs e)
        {
            // Delay select it to make it under this UI thread
            Device.BeginInvokeOnMainThread(() =>
            {
                DamagedEntry.CursorPosition = 0;
                // As with the count entry, this selects the whole damaged quantity, so the next
                // keystroke overwrites it instead of appending.
                DamagedEntry.SelectionLength = DamagedEntry.Text?.Length ?? 0;
            });
        }
    }
}
