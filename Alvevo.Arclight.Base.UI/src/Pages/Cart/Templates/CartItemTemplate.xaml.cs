using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    public partial class CartItemTemplate : ContentView
    {
        private CartViewModel.DeleteSwipeClosed _deleteSwipeClosedHandler;

        public CartItemTemplate()
        {
            InitializeComponent();
        }

        private void SwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // The cast throws if the binding context is not a CartItemViewModel, and a null Parent
            // fails on the next line.
            var vm = (CartItemViewModel)BindingContext;
            var cartViewModel = vm.Parent;
            // Subscribes a handler on the parent cart so that raising OnDeleteSwipeClosed closes
            // this line's swipe with animation; the handler removes itself when it runs.
            cartViewModel.OnDeleteSwipeClosed -= _deleteSwipeClosedHandler;
            _deleteSwipeClosedHandler = new CartViewModel.DeleteSwipeClosed(() => { cartItemSwipeView.Close(true); cartViewModel.OnDeleteSwipeClosed -= _deleteSwipeClosedHandler; });
            cartViewModel.OnDeleteSwipeClosed += _deleteSwipeClosedHandler;
        }

        private void SwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            // A swipe left open keeps its handler, so the delete it reveals can close it.
            if (e.IsOpen)
            {
                return;
            }

            var vm = (CartItemViewModel)BindingContext;
            var cartViewModel = vm.Parent;
            cartViewModel.OnDeleteSwipeClosed -= _deleteSwipeClosedHandler;
            _deleteSwipeClosedHandler = null;
        }
    }
}
