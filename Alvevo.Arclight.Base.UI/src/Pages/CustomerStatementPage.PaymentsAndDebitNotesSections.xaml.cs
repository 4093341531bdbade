/*
 * Builds the payments and debit-notes sections of the customer statement page in code, each a
 * StackLayout holding an SfListView whose rows use StatementItemView. Items and visibility are
 * bound by property name and resolve against the binding context each view inherits. The
 * debit-notes section sits inside a RefreshView bound to the reload command and refreshing flag. A
 * helper rebinds a header to the selected user.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Templates;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CustomerStatementPage : BaseContentPage<CustomerStatementViewModel>
    {
        private static DataTemplate CreateStatementItemTemplate()
        {
            // The factory lambda runs once per realized row, so every row gets its own view
            // instance.
            return new DataTemplate(() => new StatementItemView());
        }

        private View CreatePaymentsSection()
        {
            var section = new StackLayout();
            section.SetBinding(IsVisibleProperty, nameof(CustomerStatementViewModel.HasPayments));

            var list = new SfListView
            {
                ItemTemplate = CreateStatementItemTemplate()
            };
            list.SetBinding(SfListView.ItemsSourceProperty, nameof(CustomerStatementViewModel.Payments));
            list.SetBinding(IsVisibleProperty, nameof(CustomerStatementViewModel.HasPayments));

            section.Children.Add(list);
            return section;
        }

        private View CreateDebitNotesSection()
        {
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(BaseViewModel.ReloadCommand));
            // TwoWay lets a pull gesture set the flag, and lets the source clear it to end the
            // spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(BaseViewModel.IsRefreshing), BindingMode.TwoWay);

            var section = new StackLayout();
            section.SetBinding(IsVisibleProperty, nameof(CustomerStatementViewModel.HasDebitNotes));

            var list = new SfListView
            {
                ItemTemplate = CreateStatementItemTemplate()
            };
            list.SetBinding(SfListView.ItemsSourceProperty, nameof(CustomerStatementViewModel.DebitNotes));
            list.SetBinding(IsVisibleProperty, nameof(CustomerStatementViewModel.HasDebitNotes));

            section.Children.Add(list);
            // Only the debit-notes list gets pull-to-refresh; the payments section has no refresh
            // wrapper.
            refreshView.Content = section;
            return refreshView;
        }

        private static void BindSelectedUser(BindableObject header)
        {
            // Afterwards, bindings inside the header resolve against the selected user rather than
            // the page's context.
            header.SetBinding(BindingContextProperty, nameof(CustomerStatementViewModel.SelectedUser));
        }
    }
}
