/*
 * Holds the cart page's item templates and view-model bindings as static fields, so every CartPage
 * instance shares one copy of each. The bindings name CartViewModel properties through nameof, so
 * renaming a property breaks the build instead of silently breaking the binding. None sets a
 * source, so each binding resolves against the binding context of whatever element it is set on.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages.Cart.Templates;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CartPage : BaseContentPage<CartViewModel>
    {
        /// <summary>
        /// DataTemplate(typeof(...)) builds a new instance of the item view type each time the
        /// template is inflated, so sharing the template object does not share the item views.
        /// </summary>
        private static readonly DataTemplate CartItemDataTemplate = new DataTemplate(typeof(CartItemTemplate));

        private static readonly DataTemplate SubmissionCartItemDataTemplate = new DataTemplate(typeof(SubmissionCartItemTemplate));

        private static readonly DataTemplate CartCountOrderItemDataTemplate = new DataTemplate(typeof(CartCountOrderItemTemplate));

        private static readonly DataTemplate SalesReturnCartItemDataTemplate = new DataTemplate(typeof(SalesReturnCartItemTemplate));

        private static readonly Binding TitleBinding = new Binding(nameof(CartViewModel.Title));

        private static readonly Binding IsEditModeBinding = new Binding(nameof(CartViewModel.IsEditMode));

        /// <summary>
        /// TwoWay lets the bound control write menu visibility back to IsMenuVisible, so closing
        /// the menu in the UI updates the view model. The popup binding below works the same way.
        /// </summary>
        private static readonly Binding IsMenuVisibleBinding = new Binding(nameof(CartViewModel.IsMenuVisible), BindingMode.TwoWay);

        private static readonly Binding IsPopupVisibleBinding = new Binding(nameof(CartViewModel.IsPopupVisible), BindingMode.TwoWay);

        private static readonly Binding DismissPopupCommandBinding = new Binding(nameof(CartViewModel.DismissPopupCommand));

        private static readonly Binding ShowMenuCommandBinding = new Binding(nameof(CartViewModel.ShowMenuCommand));

        private static readonly Binding CanSelectCustomerBinding = new Binding(nameof(CartViewModel.CanSelectCustomer));

        private static readonly Binding SwitchUsersCommandBinding = new Binding(nameof(CartViewModel.SwitchUsersCommand));

        private static readonly Binding SelectedUserBinding = new Binding(nameof(CartViewModel.SelectedUser));

        private static readonly Binding ShowUserDetailsCommandBinding = new Binding(nameof(CartViewModel.ShowUserDetailsCommand));

        private static readonly Binding SaveAsDraftCommandBinding = new Binding(nameof(CartViewModel.SaveAsDraftCommand));

        private static readonly Binding IsSaveAsDraftVisibleBinding = new Binding(nameof(CartViewModel.IsSaveAsDraftVisible));

        private static readonly Binding ClearCartCommandBinding = new Binding(nameof(CartViewModel.ClearCartCommand));
    }
}
