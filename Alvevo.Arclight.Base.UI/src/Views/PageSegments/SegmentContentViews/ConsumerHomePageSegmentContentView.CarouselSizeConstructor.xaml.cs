/*
 * Builds the consumer home page segment view and, on Mac Catalyst only, gives
 * WordpressCarouselItemView a fixed 500 by 700 size request.
 */
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.Arclight.Base.UI.Views.Generics.Components.ViewsCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments.SegmentContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumerHomePageSegmentContentView : ContentView
    {
        public ConsumerHomePageSegmentContentView()
        {
            // This must run first, because it creates WordpressCarouselItemView from the XAML;
            // before it, that field is unset.
            InitializeComponent();
            if(CommonInvocationService.IsMacCatalystPlatform())
            {
                WordpressCarouselItemView.WidthRequest = 500;
                WordpressCarouselItemView.HeightRequest = 700;
            }
        }
    }
}
