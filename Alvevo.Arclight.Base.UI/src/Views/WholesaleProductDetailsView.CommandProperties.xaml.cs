/*
 * Declares two bindable ICommand properties for the wholesale product details view so that cancel
 * and add-to-cart actions can be bound from outside; each defaults to null and binds one way.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views
{
    /// <summary>
    /// Wholesale Product Details View
    /// </summary>
    public partial class 
#nullable disable
        WholesaleProductDetailsView : BaseContentView<WholesaleProductDetailsItemViewModel>
#nullable restore
    {
        /// <summary>
        /// Registers CancelCommand with no validation, change or coercion callbacks, so a bound
        /// command only flows from source to view.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(WholesaleProductDetailsView), (object)null, BindingMode.OneWay, (BindableProperty.ValidateValueDelegate)null, (BindableProperty.BindingPropertyChangedDelegate)null, (BindableProperty.BindingPropertyChangingDelegate)null, (BindableProperty.CoerceValueDelegate)null, (BindableProperty.CreateDefaultValueDelegate)null);
        /// <summary>
        /// On each change, the callback casts the bindable to this view and copies the new value
        /// into AddToCartCommand; a null value passes through the cast as null.
        /// </summary>
        public static readonly BindableProperty AddToCartCommandProperty = BindableProperty.Create(nameof(AddToCartCommand), typeof(ICommand), typeof(WholesaleProductDetailsView), (object)null, BindingMode.OneWay, (BindableProperty.ValidateValueDelegate)null, (BindableProperty.BindingPropertyChangedDelegate)((bindable, oldValue, newValue) => ((WholesaleProductDetailsView)bindable).AddToCartCommand = (ICommand)newValue));
    }
}
