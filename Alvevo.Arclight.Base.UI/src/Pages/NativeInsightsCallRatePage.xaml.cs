/*
 * Code-behind for a XAML page typed by its base class to NativeInsightsCallRateViewModel, with the
 * XAML compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NativeInsightsCallRatePage : BaseContentPage<NativeInsightsCallRateViewModel>
  {
    public NativeInsightsCallRatePage()
    {
      // Builds the XAML-defined layout; named elements stay null until this call runs.
      InitializeComponent();
    }
  }
}
