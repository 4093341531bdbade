using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	/// <summary>
	/// Terms conditions page.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TermsConditionsPage : BaseContentPage<TermsConditionsViewModel>
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="TermsConditionsPage"/> class.
		/// </summary>
        public TermsConditionsPage()
        {
            // Builds the compiled XAML tree; named elements such as TermsConditionsSection and the
            // This reference used by the top bar exist only after this call.
            InitializeComponent();
        }
    }
}
