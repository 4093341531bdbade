/*
 * Declares bindable properties through which a host page supplies this view with an edit-cart-item
 * view model and three commands.
 */
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;

using System.Windows.Input;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
  public partial class EditCartItemView : ContentView
  {
        /// <summary>
        /// Two-way binding lets a view model set from inside this view flow back to the bound
        /// source; it starts as null.
        /// </summary>
        public static readonly BindableProperty EditCartItemViewModelProperty = BindableProperty.Create(nameof(EditCartItemViewModel), typeof(EditCartItemViewModel), typeof(EditCartItemView), null, BindingMode.TwoWay);
        /// <summary>
        /// One-time binding reads the command once, when the binding is applied, so replacing the
        /// source command later does not reach this view. The default expression evaluates to null.
        /// </summary>
        public static readonly BindableProperty ConfirmCommandProperty = BindableProperty.Create(nameof(ConfirmCommand), typeof(ICommand), typeof(EditCartItemView), default(EditCartItemView), BindingMode.OneTime);
        public static readonly BindableProperty ToggleEditCartItemMainViewBottomPopupCommandProperty = BindableProperty.Create(nameof(ToggleEditCartItemMainViewBottomPopupCommand), typeof(ICommand), typeof(EditCartItemView), default(EditCartItemView), BindingMode.OneTime);

        public static readonly BindableProperty SelectItemCommandProperty = BindableProperty.Create(nameof(SelectItemCommand), typeof(ICommand), typeof(EditCartItemView), default(EditCartItemView), BindingMode.OneTime);

        /// <summary>
        /// The wrappers go through GetValue and SetValue, so direct assignment and bindings share
        /// one stored value.
        /// </summary>
        public ICommand ConfirmCommand { get => (ICommand)GetValue(ConfirmCommandProperty); set => SetValue(ConfirmCommandProperty, value); }
        public ICommand ToggleEditCartItemMainViewBottomPopupCommand { get => (ICommand)GetValue(ToggleEditCartItemMainViewBottomPopupCommandProperty); set => SetValue(ToggleEditCartItemMainViewBottomPopupCommandProperty, value); }
        public ICommand SelectItemCommand { get => (ICommand)GetValue(SelectItemCommandProperty); set => SetValue(SelectItemCommandProperty, value); }
 }
}
