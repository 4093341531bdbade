/*
 * Wires the price page's activation handling: on each activation it registers cleanup for
 * deactivation and runs HandleTabChange.
 */
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.ApiGateway;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Model.Models;
using ReactiveUI;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricePage : BaseContentPage<PriceViewModel>
    {
        public PricePage()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                // This action runs only when the activation's disposables are disposed, on
                // deactivation, so the no-price-history flag is cleared each time the page
                // deactivates.
                Disposable.Create(() =>
                {
                    this.ViewModel.ShouldShowNoPriceHistoryMessage = false;
                }).DisposeWith(disposable);
                // Runs on every activation, not once per construction.
                this.HandleTabChange();
            });
        }
    }
}
