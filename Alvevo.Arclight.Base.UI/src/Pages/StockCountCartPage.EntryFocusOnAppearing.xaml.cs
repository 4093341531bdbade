/*
 * Each time the page appears, focus moves to the bin code entry while no bin code is entered,
 * otherwise to the barcode entry, via the view model's focus commands.
 */
using Acr.UserDialogs;
using Humanizer;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.Helpers.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Components.Extensions;
using Alvevo.Arclight.Base.UI.Helpers.Extensions;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class StockCountCartPage : BaseContentPage<StockCountCartViewModel>
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Whitespace-only text counts as empty, so a bin code of just spaces still sends focus
            // to the bin code entry.
            if (string.IsNullOrWhiteSpace(this.ViewModel.BinCodeEntryText))
            {
                this.ViewModel.FocusBinCodeEntryCommand.Execute(null);
            }
            else
            {
                this.ViewModel.FocusBarcodeEntryCommand.Execute(null);
            }
        }
    }
}
