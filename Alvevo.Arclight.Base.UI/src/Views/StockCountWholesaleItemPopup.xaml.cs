/*
 * A popup view for a wholesale stock count product. It shows two tab pages with dot indicators, a
 * show more/less toggle and an attachment action for each counted line. The tap handlers and the
 * tab's selection handler share one styling routine per page, so the dots always match the
 * selected page. Commands and flags are exposed as bindable properties so that a parent can bind
 * them. OnChanged turns a PropertyChanged event into an observable that is filtered by property
 * name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views {
    public partial class StockCountWholesaleItemPopup : BaseContentView<WholesaleStockCountProductDetailsItemViewModel> {
        /// <summary>
        /// Starts false, so the first tap switches to the expanded "show less" state.
        /// </summary>
        bool _isShowingMore;
        const int _smallDotSize = 20;
        const int _bigDotSize = 30;

        public StockCountWholesaleItemPopup() {
            InitializeComponent();
            // Selects the first page and styles both dots. This must run after
            // InitializeComponent, because that call creates TopTab and the indicator labels.
            LblStockCountIndicator_Tapped(null, null);
        }

        /// <summary> 
        /// Function to subscribe only on value changed 
        /// Parameter toRunImmediately is to determine if action should run once immediately 
        /// </summary> 
        public IDisposable OnChanged<T>(INotifyPropertyChanged obj, Expression<Func<T>> property, Action action, bool toRunImmediately) {
            if (toRunImmediately) {
                action();
            }

            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(ev => { if (obj != null) obj.PropertyChanged += ev; }, ev => { if (obj != null) obj.PropertyChanged -= ev; })
                .Where(x => x.EventArgs.PropertyName == GetName(property))
                .Subscribe(_ => {
                    action();
                });
        }

        string GetName<T>(Expression<Func<T>> property) {
            // Returns null when the lambda body is not a member access, such as a method call. In
            // that case only events raised with a null property name pass the filter.
            return (property.Body as MemberExpression)?.Member.Name;
        }

        public bool CanSelectAttributeOption {
            // Values are stored through GetValue/SetValue so that they can be set by XAML
            // bindings.
            get { return (bool)GetValue(CanSelectAttributeOptionProperty); }
            set { SetValue(CanSelectAttributeOptionProperty, value); }
        }

        public bool IsEditMode {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }

        public ICommand ShowAttachmentsPanelCommand {
            get { return (ICommand)GetValue(ShowAttachmentsPanelCommandProperty); }
            set { SetValue(ShowAttachmentsPanelCommandProperty, value); }
        }

        public ICommand CancelCommand {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public ICommand SaveCartItemCommand {
            get { return (ICommand)GetValue(SaveCartItemCommandProperty); }
            set { SetValue(SaveCartItemCommandProperty, value); }
        }

        public ICommand EditWholesaleStockCountItemCommand {
            get { return (ICommand)GetValue(EditWholesaleStockCountItemCommandProperty); }
            set { SetValue(EditWholesaleStockCountItemCommandProperty, value); }
        }

        public ICommand EditWholesaleStockCountDammagedItemCommand {
            get { return (ICommand)GetValue(EditWholesaleStockCountDammagedItemCommandProperty); }
            set { SetValue(EditWholesaleStockCountDammagedItemCommandProperty, value); }
        }

        private void LblStockCountIndicator_Tapped(object sender, EventArgs e) {
            // Each handler restyles both labels, so the result does not depend on the previous
            // state: the selected dot is blue at size 30 and the other is light grey at size 20.
            TopTab.SelectedIndex = 0;
            lblStockCountIndicator.TextColor = (Color)ColorStyle.BlueBadgeColor;
            lblStockCountIndicator.FontSize = _bigDotSize;

            lblAdditionalInfoIndicator.TextColor = (Color)ColorStyle.VeryLightGreyColor;
            lblAdditionalInfoIndicator.FontSize = _smallDotSize;
        }

        private void LblAdditionalInfoIndicator_Tapped(object sender, EventArgs e) {
            TopTab.SelectedIndex = 1;
            lblStockCountIndicator.TextColor = (Color)ColorStyle.VeryLightGreyColor;
            lblStockCountIndicator.FontSize = _smallDotSize;

            lblAdditionalInfoIndicator.TextColor = (Color)ColorStyle.BlueBadgeColor;
            lblAdditionalInfoIndicator.FontSize = _bigDotSize;
        }

        private void Tab_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e) {
            // Keeps the dots in step when the page changes without a tap. Any index other than 0
            // is treated as the second page.
            if (e.Index == 0) {
                LblStockCountIndicator_Tapped(null, null);
            } else {
                LblAdditionalInfoIndicator_Tapped(null, null);
            }
        }

        private void ShowMore_tapped(object sender, EventArgs e) {
            // Flips the flag first, so the branch below reflects the new state. The label text,
            // the icon glyph and the executed view model command all change together.
            _isShowingMore = !_isShowingMore;

            if (_isShowingMore) {
                ShowMoreOrLessText.Text = AppResource.ShowLess;
                ShowMoreOrLessIcon.Text = "\ue892";
                ViewModel.ShowMoreCommand.Execute(This);
            } else {
                ShowMoreOrLessText.Text = AppResource.ShowMore;
                ShowMoreOrLessIcon.Text = "\ue893";
                ViewModel.ShowLessCommand.Execute(This);
            }
        }

        private void AddAttachment_Tapped(object sender, EventArgs e) {
            // The tapped Grid's binding context is the line item. IndexOf returns -1 if it is not
            // in StockCountingLineItems, and -1 is then stored as the selected index.
            var parent = (sender as Grid).BindingContext as WholesaleStockCountLineItemViewModel;
            var index = ViewModel.StockCountingLineItems.IndexOf(parent);
            // The index is set before the command runs, so the attachments panel can read which
            // line was chosen.
            ViewModel.SelectedLineItemIndex = index;
            ShowAttachmentsPanelCommand.Execute(this);
        }
    }
}
