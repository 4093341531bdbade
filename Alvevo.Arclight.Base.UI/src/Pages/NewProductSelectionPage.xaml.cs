/*
 * Focuses the search entry whenever the view model's IsSearchVisible is true, and selects all of
 * the entry's text once it gains focus, so typing replaces the old query.
 */
using System.Linq.Expressions;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {
        public NewProductSelectionPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Registered here because ViewModel is only available once it has been set.
            this.OnChanged(ViewModel, () => ViewModel.IsSearchVisible, () =>
            {
                if (ViewModel.IsSearchVisible)
                {
                    searchEntry.Focus();
                }
            }, true);
        }

        private void SearchEntry_Focused(object sender, FocusEventArgs e)
        {
            // Queued on the main thread so the selection is applied after the Focused event
            // returns.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                searchEntry.CursorPosition = 0;
                // A null Text gives length 0, which selects nothing.
                searchEntry.SelectionLength = searchEntry.Text?.Length ?? 0;
            });
        }
    }
}
