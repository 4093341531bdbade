/*
 * Builds the trip details page: each time it activates, it wires the close event to Close and
 * keeps BindingContext in step with ViewModel, disposing both subscriptions on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.DataModels;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.CustomControls;
using Alvevo.Arclight.Base.UI.CustomControls.PhotoBrowser;
using Essential.Views.Controls;
using FFImageLoading.Forms;
using MvvmCross;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripDetailsPage : BaseContentPage<TripDetailsViewModel>
    {
        /// <summary>
        /// Set from ViewModel at each activation; later ViewModel changes reach BindingContext but
        /// not this field.
        /// </summary>
        TripDetailsViewModel vm;
        public TripDetailsPage()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                disposables.Add(Observable.FromEventPattern(this, nameof(CloseButtonClicked)).Subscribe((_) => {
                    Close();
                }));
                // Makes XAML bindings follow whatever view model is assigned, including one set
                // after activation.
                disposables.Add(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.BindingContext));
                vm = ViewModel;
            });
        }
    }
}
