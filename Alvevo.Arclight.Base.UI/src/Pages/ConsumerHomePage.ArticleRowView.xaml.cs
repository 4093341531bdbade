/*
 * Builds a small footer view: a hidden, centered horizontal StackLayout holding one rounded,
 * disabled button styled with the app's MainButton resource and labeled with the translated
 * LoadMore text.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.SharedLibrary.Extensions;
using MvvmCross.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Alvevo.Arclight.Base.UI.Resources;
using Humanizer;
using Newtonsoft.Json;
using System.Web;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ConsumerHomePage : BaseContentPage<ConsumerHomeViewModel>
    {
        private View LoadDataTemplate()
        {
            var stackLayout = new StackLayout();
            // The label comes from TranslateExtension.ProvideValue called without a service
            // provider, and the style cast will throw if the MainButton resource is missing.
            var button = new SfButton
            {
                Margin = new Thickness(0, 8),
                CornerRadius = new Thickness(30),
                IsEnabled = false,
                HeightRequest = 30,
                Padding = new Thickness(8, 0),
                Style = (Style)App.Current.Resources["MainButton"],
                Text = (string)new TranslateExtension { Text = "LoadMore" }.ProvideValue(null)
            };

            // The row starts hidden and its button disabled, so both must be switched elsewhere
            // before it shows or responds to taps.
            stackLayout.IsVisible = false;
            stackLayout.Orientation = StackOrientation.Horizontal;
            stackLayout.VerticalOptions = LayoutOptions.Center;
            stackLayout.HorizontalOptions = LayoutOptions.Center;
            stackLayout.Children.Add(button);
            return stackLayout;
        }
    }
}
