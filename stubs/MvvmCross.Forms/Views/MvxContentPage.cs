// Stand-in for MvvmCross.Forms (not served here): MvxContentPage / MvxContentPage<TViewModel> -
// the view model is the page's BindingContext, and the page's appearing / disappearing reach the
// view model as ViewAppearing + ViewAppeared / ViewDisappearing + ViewDisappeared; OnViewModelSet
// runs whenever a view model becomes the page's context, and bindings to ViewModel / DataContext follow it.
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    /// <summary>A page showing a view model (what the presenter binds).</summary>
    public interface IMvxPage
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public class MvxContentPage : ContentPage, IMvxPage
    {
        public IMvxViewModel ViewModel
        {
            get => BindingContext as IMvxViewModel;
            set => BindingContext = value;
        }

        /// <summary>The page's context (its view model).</summary>
        public object DataContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        /// <summary>A view model has just become the page's BindingContext.</summary>
        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnPropertyChanged(nameof(ViewModel));
            OnPropertyChanged(nameof(DataContext));
            if (BindingContext is IMvxViewModel)
                OnViewModelSet();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }
}
