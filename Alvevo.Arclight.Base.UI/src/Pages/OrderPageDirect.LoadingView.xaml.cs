/*
 * Builds the direct order page and its loading view, a running activity indicator centred inside a
 * padded grid; the constructor makes sure a view model exists before the XAML components load.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        public OrderPageDirect()
        {
            // The ??= keeps a view model that was already assigned and creates one only when it is
            // null.
            this.ViewModel ??= new OrderViewModelDirect();
            this.InitializeComponent();
        }

        /// <summary>
        /// Each call builds a new grid and indicator, so no view is shared between uses.
        /// </summary>
        private static View LoadDataTemplate()
        {
            var activityindicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                IsEnabled = true,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center
                
            };


            var grd = new Grid
            {
                Padding = 16.0
            };
            grd.Children.Add(activityindicator);

            return grd;
        }
    }
}
