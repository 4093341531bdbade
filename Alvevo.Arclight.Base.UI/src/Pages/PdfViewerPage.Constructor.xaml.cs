/*
 * Builds the PDF viewer page, a compiled-XAML page that its base page class ties to a
 * PdfViewerViewModel.
 */
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.AppServices;
using Syncfusion.XForms.TextInputLayout;
using Alvevo.Arclight.Base.UI.Elements;
using System.Reactive.Linq;
using ReactiveUI;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PdfViewerPage : BaseContentPage<PdfViewerViewModel>
	{

		public PdfViewerPage()
		{
			// Creates the XAML-declared elements before any code uses them.
			InitializeComponent();
		}
	}
}
