namespace Alvevo.Arclight.Base.UI.Pages
{
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.UI.Converters;

    /// <summary>
    /// TripSummaryDetailPage Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSummaryDetailPage : BaseContentPage<TripSummaryDetailViewModel>
    {
       
    }
}
