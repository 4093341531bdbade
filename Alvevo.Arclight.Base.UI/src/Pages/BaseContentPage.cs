/*
 * Defines a generic MvvmCross content page that wraps its content in the application's
 * BasePageControlTemplate and exposes bindable slots and flags for a top bar, a bottom area, a
 * side menu, a popup and a popup window. Each slot is a View property and most flags are two-way
 * bool properties, so pages and view models can set them through bindings. Presentation choice,
 * theming and lifecycle handling come from BaseParentContentPage. Back navigation is handed to the
 * view model when it is a BaseViewModel.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public class BaseContentPage<TViewModel> : BaseParentContentPage<TViewModel>, IMvxOverridePresentationAttribute where TViewModel : class, MvvmCross.ViewModels.IMvxViewModel
    {
        public BaseContentPage()
        {
            // Sets the popup flag at construction, matching the property's default of false.
            IsPopupVisible = false;
            // Looks up the shared template by key in application-level resources; the `as` cast
            // turns a resource of any other type into a null template.
            ControlTemplate = Application.Current.Resources["BasePageControlTemplate"] as ControlTemplate;
        }

        /// <summary>
        /// Content slot for the top bar; it defaults to null, meaning no view is supplied.
        /// </summary>
        public static readonly BindableProperty TopBarContentProperty = BindableProperty.Create("TopBarContent", typeof(View), typeof(BaseContentPage<TViewModel>), null);
        public View TopBarContent
        {
            get { return (View)GetValue(TopBarContentProperty); }
            set { SetValue(TopBarContentProperty, value); }
        }

        /// <summary>
        /// Two-way, so a change made on the page flows back to a bound source; the validator
        /// rejects null because the value must unbox to bool, and the change callback is the empty
        /// handler at the end of the class.
        /// </summary>
        public static readonly BindableProperty IsTopBarVisibleProperty = BindableProperty.Create("IsTopBarVisible", typeof(bool), typeof(BaseContentPage<TViewModel>), false, BindingMode.TwoWay, validateValue: (_, value) => value != null, propertyChanged: OnPropertyChanged);
        public bool IsTopBarVisible
        {
            get { return (bool)GetValue(IsTopBarVisibleProperty); }
            set { SetValue(IsTopBarVisibleProperty, value); }
        }

        public static readonly BindableProperty BottomContentProperty = BindableProperty.Create("BottomContent", typeof(View), typeof(BaseContentPage<TViewModel>), null);
        public View BottomContent
        {
            get { return (View)GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }

        /// <summary>
        /// Holds the command bound for dismissing the popup; it is two-way like the visibility
        /// flags.
        /// </summary>
        public static readonly BindableProperty DismissPopupCommandProperty = BindableProperty.Create("DismissPopupCommand", typeof(ICommand), typeof(BaseContentPage<TViewModel>), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((BaseContentPage<TViewModel>)bindable).DismissPopupCommand = (ICommand)newValue);
        public ICommand DismissPopupCommand
        {
            get { return (ICommand)GetValue(DismissPopupCommandProperty); }
            set { SetValue(DismissPopupCommandProperty, value); }
        }

        public static readonly BindableProperty IsPopupVisibleProperty = BindableProperty.Create("IsPopupVisible", typeof(bool), typeof(BaseContentPage<TViewModel>), false, BindingMode.TwoWay, validateValue: (_, value) => value != null, propertyChanged: OnPropertyChanged);
        public bool IsPopupVisible
        {
            get { return (bool)GetValue(IsPopupVisibleProperty); }
            set { SetValue(IsPopupVisibleProperty, value); }
        }

        public static readonly BindableProperty MenuContentProperty = BindableProperty.Create("MenuContent", typeof(View), typeof(BaseContentPage<TViewModel>), null);
        public View MenuContent
        {
            get { return (View)GetValue(MenuContentProperty); }
            set { SetValue(MenuContentProperty, value); }
        }

        public static readonly BindableProperty IsMenuVisibleProperty = BindableProperty.Create("IsMenuVisible", typeof(bool), typeof(BaseContentPage<TViewModel>), false, BindingMode.TwoWay, validateValue: (_, value) => value != null, propertyChanged: OnPropertyChanged);
        public bool IsMenuVisible
        {
            get { return (bool)GetValue(IsMenuVisibleProperty); }
            set { SetValue(IsMenuVisibleProperty, value); }
        }

        /// <summary>
        /// Unlike most of the flags, this one registers no change callback and is only checked
        /// against null.
        /// </summary>
        public static readonly BindableProperty IsMenuButtonVisibleProperty = BindableProperty.Create("IsMenuButtonVisible", typeof(bool), typeof(BaseContentPage<TViewModel>), false, BindingMode.TwoWay, validateValue: (_, value) => value != null);
        public bool IsMenuButtonVisible
        {
            get { return (bool)GetValue(IsMenuButtonVisibleProperty); }
            set { SetValue(IsMenuButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Command for opening the menu; it shares the empty change callback with the visibility
        /// flags.
        /// </summary>
        public static readonly BindableProperty ShowMenuCommandProperty = BindableProperty.Create("ShowMenuCommand", typeof(ICommand), typeof(BaseContentPage<TViewModel>), null, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);
        public ICommand ShowMenuCommand
        {
            get { return (ICommand)GetValue(ShowMenuCommandProperty); }
            set { SetValue(ShowMenuCommandProperty, value); }
        }

        public static readonly BindableProperty PopupWindowContentProperty = BindableProperty.Create("PopupWindowContent", typeof(View), typeof(BaseContentPage<TViewModel>), null);
        public View PopupWindowContent
        {
            get { return (View)GetValue(PopupWindowContentProperty); }
            set { SetValue(PopupWindowContentProperty, value); }
        }

        public static readonly BindableProperty IsPopupWindowVisibleProperty = BindableProperty.Create("IsPopupWindowVisible", typeof(bool), typeof(BaseContentPage<TViewModel>), false, BindingMode.TwoWay, validateValue: (_, value) => value != null, propertyChanged: OnPropertyChanged);
        public bool IsPopupWindowVisible
        {
            get { return (bool)GetValue(IsPopupWindowVisibleProperty); }
            set { SetValue(IsPopupWindowVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to true and keeps the default one-way binding mode, unlike the two-way flags
        /// around it.
        /// </summary>
        public static readonly BindableProperty IsPopupWindowBackgroudDismissEnableProperty = BindableProperty.Create("IsPopupWindowBackgroudDismissEnable", typeof(bool), typeof(BaseContentPage<TViewModel>), true);
        public bool IsPopupWindowBackgroudDismissEnable
        {
            get { return (bool)GetValue(IsPopupWindowBackgroudDismissEnableProperty); }
            set { SetValue(IsPopupWindowBackgroudDismissEnableProperty, value); }
        }

        /// <summary>
        /// Two-way and null-checked, with no change callback.
        /// </summary>
        public static readonly BindableProperty HideBackButtonProperty = BindableProperty.Create("HideBackButton", typeof(bool), typeof(BaseContentPage<TViewModel>), false, BindingMode.TwoWay, validateValue: (_, value) => value != null);
        public bool HideBackButton
        {
            get { return (bool)GetValue(HideBackButtonProperty); }
            set { SetValue(HideBackButtonProperty, value); }
        }

        /// <summary>
        /// Hands system back presses to the view model when it derives from BaseViewModel, and
        /// returns its bool result as-is; true tells Xamarin.Forms the press was handled, so the
        /// page is not popped. Other view models fall back to the default behavior.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (ViewModel is BaseViewModel baseViewModel)
            {
                return baseViewModel.OnBack();
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Shared change callback for the visibility flags and ShowMenuCommand; its body is empty,
        /// so those changes cause no side effect in this class.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
    }
}
