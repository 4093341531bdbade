using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Page shown after a successful registration or submission.
    /// </summary>
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CongratulationPage : BaseContentPage<Core.ViewModels.CongratulationViewModel>
    {
        /// <summary>
        /// Which message and buttons show is set by the view model's flags and commands, not by
        /// this constructor.
        /// </summary>
        public CongratulationPage() : base()
        {
            // Must run first; it builds the XAML tree that the view model bindings attach to.
            InitializeComponent();
        }
    }
}
