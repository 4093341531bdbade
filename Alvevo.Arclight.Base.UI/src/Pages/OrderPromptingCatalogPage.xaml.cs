/*
 * Page behind an order-prompting catalog, wired to its view model through the MvvmCross base page.
 * A floating panel and its dimmed backdrop are shown or hidden by taps. Each tap flips the shared
 * _isPanelOn flag, runs the fade and slide animations, and on opening selects the tapped item. The
 * search entry gets focus whenever the view model turns search on, and its whole text is selected
 * on focus.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages {
    
    
    [global::MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage=true)]
    public partial class OrderPromptingCatalogPage : BaseContentPage<global::Alvevo.Arclight.Base.Core.ViewModels.OrderPromptingCatalogViewModel> {
        
        private bool _isPanelOn;
        
        /// <summary>
        /// Duration in milliseconds for the panel and backdrop animations; the panel's fade-in uses
        /// a fixed 100 instead.
        /// </summary>
        private readonly uint _transitionSpeed = 300;
        
        
        
        
        
        

        public OrderPromptingCatalogPage() {
            this.InitializeComponent();
            // _isPanelOn is still false here, so this runs the hide path.
            this.FloatPanelVisibilityAsync(this._isPanelOn);
            // Starting 100 units down lets the show path slide the panel up to 0.
            this.FloatPanel.TranslationY = 100;
        }

        protected override void OnViewModelSet() {
            base.OnViewModelSet();
            this.OnChanged(
                this.ViewModel, 
                () => this.ViewModel.IsSearchVisible, 
                () => {
                    if (this.ViewModel.IsSearchVisible) {
                        this.searchEntry.Focus();
                    }
                }, true);
        }

        private void SearchEntry_Focused(object sender, Xamarin.Forms.FocusEventArgs e) {
            this.Dispatcher.BeginInvokeOnMainThread(() => {
                this.searchEntry.CursorPosition = 0;
                // Selects the whole text; a null Text gives a zero-length selection.
                this.searchEntry.SelectionLength = this.searchEntry.Text?.Length ?? 0;
            });
        }

        private void TriggerPanel(object sender, System.EventArgs e) {
            this._isPanelOn = !this._isPanelOn;
            this.FloatPanelVisibilityAsync(this._isPanelOn);

            if (this._isPanelOn) {
                // An item is selected only when opening, and only if the tap parameter is a
                // catalog item view model.
                if ((e as Xamarin.Forms.TappedEventArgs).Parameter != null) {
                    var cartItem = (e as Xamarin.Forms.TappedEventArgs).Parameter as Core.ItemViewModels.OrderPromptingCatalogItemViewModel;
                    if (cartItem != null) {
                        this.ViewModel.SelectItemCommand.Execute(cartItem);
                    }
                }
            }
        }

        private async void FloatPanelVisibilityAsync(bool isOn) {
            if (isOn) {
                // Made visible before animating, since fades on hidden views would not be seen.
                FloatPanel.IsVisible = isOn;
                FloatPanelBg.IsVisible = isOn;

                FloatPanelBg.Opacity = 0;
                FloatPanel.Opacity = 0;

                await Task.WhenAll(
                    FloatPanelBg.FadeTo(0.4, this._transitionSpeed, Easing.CubicInOut),

                    FloatPanel.FadeTo(1, 100, Easing.CubicInOut), FloatPanel.TranslateTo(0, 0, this._transitionSpeed, Easing.CubicInOut));
            } else {
                await Task.WhenAll(
                    FloatPanel.TranslateTo(0, 100, _transitionSpeed, Easing.CubicOut),
                    FloatPanel.FadeTo(0, _transitionSpeed, Easing.SinOut),
                    FloatPanelBg.FadeTo(0, _transitionSpeed, Easing.SinOut));

                // Hidden only after all three animations finish, so the slide-out stays visible.
                FloatPanel.IsVisible = isOn;
                FloatPanelBg.IsVisible = isOn;
            }
        }
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e) {
            this.ViewModel.IsMenuVisible = false;
        }
    }
}
