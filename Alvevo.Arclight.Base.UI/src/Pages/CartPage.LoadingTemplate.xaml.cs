/*
 * Builds a data template whose content is a grid with 16 units of padding, holding a centered
 * activity indicator that is already running.
 */
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartPage : BaseContentPage<CartViewModel>
    {

        private DataTemplate CreateLoadingTemplate()
        {
            // The factory runs each time the template is instantiated, so each use gets its own
            // grid and indicator instead of sharing one view.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(16)
                };
                // IsRunning is set directly rather than bound, so the spinner animates whenever
                // the template is shown.
                grid.Children.Add(new ActivityIndicator
                {
                    HorizontalOptions = LayoutOptions.Center,
                    IsEnabled = true,
                    IsRunning = true,
                    VerticalOptions = LayoutOptions.Center
                });
                return grid;
            });
        }
    }
}
