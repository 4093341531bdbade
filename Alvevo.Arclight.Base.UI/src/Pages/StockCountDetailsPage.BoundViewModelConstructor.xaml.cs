/*
 * Keeps the stock count details page in step with its view model by writing values into named
 * controls from code, not through XAML bindings. When the binding context changes, the page
 * unsubscribes from the old view model's PropertyChanged, subscribes to the new one, sets its
 * empty-list message and refreshes. Every property change then recomputes all controls at once.
 */
using System.ComponentModel;
using Alvevo.Arclight.Base.UI.Helpers;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class StockCountDetailsPage : BaseContentPage<StockCountDetailsViewModel>
	{
		/// <summary>
		/// Holds the view model now subscribed to, so its handler can be removed when the context
		/// changes and an old view model stops updating this page.
		/// </summary>
		private StockCountDetailsViewModel _boundViewModel;

		public StockCountDetailsPage()
		{
			InitializeComponent();
		}
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (_boundViewModel != null)
				_boundViewModel.PropertyChanged -= OnViewModelPropertyChanged;
			// A context of any other type leaves this null, so no handler is attached and the
			// refresh hides or clears the controls.
			_boundViewModel = this.BindingContext as StockCountDetailsViewModel;
			if (_boundViewModel != null)
			{
				// Set before subscribing, so any change notification from this assignment does not
				// trigger a refresh; the call at the end covers it.
				_boundViewModel.ItemsZeroCountMessage = AppResources.StockCountDetailsLoadProductsMessage;
				_boundViewModel.PropertyChanged += OnViewModelPropertyChanged;
			}
			UpdateBoundValues();
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateBoundValues();
		}

		private void UpdateBoundValues()
		{
			// With no view model the button is hidden and its command becomes null.
			ApproveToolbarItem.IsVisible = this.BindingContext is StockCountDetailsViewModel ViewModel1 && ViewModel1.IsApproveButtonAvailable;
			ApproveToolbarItem.Command = (this.BindingContext as StockCountDetailsViewModel)?.ApproveCommand;
			AppActivityLoader.IsVisible = this.BindingContext is StockCountDetailsViewModel ViewModel2 && ViewModel2.IsBusy;

			TotalValueLabel.Text =
				(this.BindingContext as StockCountDetailsViewModel)?.TotalNumberOfItems.ToString();
			TotalDamageLabel.Text =
				(this.BindingContext as StockCountDetailsViewModel)?.TotalNumberOfDamagedItems.ToString();

			// A null event or branch makes the lifted comparison false, so an Id of 0 or a missing
			// event both hide the header.
			NoteHeaderLabel.IsVisible =
				this.BindingContext is StockCountDetailsViewModel ViewModel3
				&& ViewModel3.HasStockCountEvent
				&& ViewModel3.StockCountEvent?.Id > 0;

			// Reads IsVisible set just above, so these two statements must stay in this order.
			NoteHeaderLabel.Text = NoteHeaderLabel.IsVisible
				? AppResources.GenericNotesStringFormat.FormatMVx((this.BindingContext as StockCountDetailsViewModel)?.StockCountEvent?.Id)
				: null;

			StatusDraftIndicatorFrame.IsVisible =
				this.BindingContext is StockCountDetailsViewModel ViewModel4
				&& ViewModel4.HasStockCountEvent
				&& ViewModel4.StockCountEvent?.Status == WpStockCountEvent.StockCountStatusDraft;

			StatusPendingIndicatorFrame.IsVisible =
				this.BindingContext is StockCountDetailsViewModel ViewModel5
				&& ViewModel5.HasStockCountEvent
				&& ViewModel5.StockCountEvent?.Status == WpStockCountEvent.StockCountStatusPending;

			StatusApprovedIndicatorFrame.IsVisible =
				this.BindingContext is StockCountDetailsViewModel ViewModel6
				&& ViewModel6.HasStockCountEvent
				&& ViewModel6.StockCountEvent?.Status == WpStockCountEvent.StockCountStatusApproved;

			BranchIndicatorFrame.IsVisible =
				this.BindingContext is StockCountDetailsViewModel ViewModel7
				&& ViewModel7.HasStockCountEvent
				&& ViewModel7.StockCountEvent?.Branch?.Id > 0;

			// Repeats the branch-indicator test so the subtitle has text exactly when that frame
			// is visible.
			var bm7 = this.BindingContext is StockCountDetailsViewModel ViewModel8
				&& ViewModel8.HasStockCountEvent
				&& ViewModel8.StockCountEvent?.Branch?.Id > 0;
			BranchSubTitleLabel.Text = bm7
				? (this.BindingContext as StockCountDetailsViewModel)?.StockCountEvent?.Branch?.Name
				: null;

			// Uses the view model's own Branch, not the event's, so the title can show without an
			// event.
			var bm6 = this.BindingContext is StockCountDetailsViewModel ViewModel9
				&& ViewModel9.Branch is WpBranch branch
				&& branch.Id > 0;
			BranchTitleLabel.Text = bm6
				? (this.BindingContext as StockCountDetailsViewModel)?.Branch?.Name
				: null;

			// Without a view model the four labels are cleared rather than left with old values.
			var bm5 = this.BindingContext is StockCountDetailsViewModel;
			if (bm5)
			{
				CreatedByNameLabel.Text = (this.BindingContext as StockCountDetailsViewModel)?.CreatedByName;
				CreatedByEmailLabel.Text = (this.BindingContext as StockCountDetailsViewModel)?.CreatedByEmail;
				CreatedAtLabel.Text = (this.BindingContext as StockCountDetailsViewModel)?.CreatedAtString;
				UpdatedAtLabel.Text = (this.BindingContext as StockCountDetailsViewModel)?.UpdatedAtString;
			}
			else
			{
				CreatedByEmailLabel.Text = null;
				CreatedByNameLabel.Text = null;
				CreatedAtLabel.Text = null;
				UpdatedAtLabel.Text = null;
			}
		}
	}

}
