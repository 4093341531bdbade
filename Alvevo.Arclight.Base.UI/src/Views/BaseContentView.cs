/*
 * Gives a content view a typed ViewModel bindable property and copies each new view model into the
 * Content's BindingContext, so bindings inside the content resolve against the view model rather
 * than the view.
 */
using System.Reactive;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public abstract class BaseContentView<TViewModel> : ContentView
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(
                nameof(ViewModel),
                typeof(TViewModel),
                typeof(BaseContentView<TViewModel>),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // The callback is static, so the view comes from the bindable argument, and
                    // reading ViewModel here already returns the new value.
                    var control = (BaseContentView<TViewModel>)bindable;
                    // Assumes Content is already set; a view model assigned before Content throws
                    // here.
                    control.Content.BindingContext = control.ViewModel;
                });



        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
