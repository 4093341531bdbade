/*
 * Code-behind for a Xamarin.Forms view that shows wholesale product details, bound to a
 * WholesaleProductDetailsItemViewModel. It exposes cancel and add-to-cart commands as bindable
 * properties so a parent can supply them. Its checkbox handlers pass selection changes to the view
 * model and share one guard flag so that they do not re-enter each other. A show-more toggle swaps
 * its label and icon and runs the matching view model command.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WholesaleProductDetailsView : BaseContentView<WholesaleProductDetailsItemViewModel>
    {
        /// <summary>
        /// Set while either checkbox handler is calling the view model, so any StateChanged that
        /// fires during that call returns early instead of recursing between the item and group
        /// handlers.
        /// </summary>
        bool _isSelectingAllLineItems;
        /// <summary>
        /// Starts false, so the first tap switches the toggle to the show-less state.
        /// </summary>
        bool _isShowingMore;

        /// <summary>
        /// Backing store that lets CancelCommand be set through a binding.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create("CancelCommand", typeof(ICommand), typeof(WholesaleProductDetailsView));

        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public WholesaleProductDetailsView()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty AddToCartCommandProperty =
            BindableProperty.Create("AddToCartCommand", typeof(ICommand), typeof(WholesaleProductDetailsView));

        public ICommand AddToCartCommand
        {
            get { return (ICommand)GetValue(AddToCartCommandProperty); }
            set { SetValue(AddToCartCommandProperty, value); }
        }

        /// <summary>
        /// When a single line item's checkbox changes, the view model recomputes the state of the
        /// master checkbox.
        /// </summary>
        void CheckboxLineItemStateChanged(object? sender, StateChangedEventArgs e)
        {
            if (_isSelectingAllLineItems)
            {
                return;
            }

            _isSelectingAllLineItems = true;
            ViewModel.UpdateLineItemAttributeMasterState();
            _isSelectingAllLineItems = false;
        }

        void CheckboxGroupLineItemsStateChanged(object? sender, StateChangedEventArgs e)
        {
            if (_isSelectingAllLineItems)
            {
                return;
            }

            _isSelectingAllLineItems = true;
            // An indeterminate state (null IsChecked) counts as false, so it clears every line
            // item.
            ViewModel.ChangeAllLineItemsSelection(e.IsChecked.GetValueOrDefault());
            _isSelectingAllLineItems = false;
        }

        void ShowMore_tapped(object sender, EventArgs e)
        {
            // Flip first, so the branch below shows the state just entered.
            _isShowingMore = !_isShowingMore;
            if(_isShowingMore)
            {
                ShowMoreOrLessText.Text = Core.Resources.AppResource.ShowLess;
                ShowMoreOrLessIcon.Text = "\uE892";
                ViewModel.ShowMoreCommand.Execute(This);
            }
            else
            {
                ShowMoreOrLessText.Text = Core.Resources.AppResource.ShowMore;
                ShowMoreOrLessIcon.Text = "\uE893";
                ViewModel.ShowLessCommand.Execute(This);
            }
        }
    }
}
