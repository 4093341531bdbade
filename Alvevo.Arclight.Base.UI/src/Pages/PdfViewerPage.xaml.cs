/*
 * Shows a PDF in one of two viewer controls with their built-in toolbars hidden, prints from the
 * visible viewer, and hides the view model's menu on tap.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages {
    public partial class PdfViewerPage : BaseContentPage<PdfViewerViewModel> {
        public PdfViewerPage() {
            InitializeComponent();
            pdfViewerControlStandardView.IsToolbarVisible = false;
            pdfViewerControlAlternativeView.IsToolbarVisible = false;
        }

        private void Print_Tapped(Object sender, EventArgs e) {
            // The standard viewer prints whenever it is visible; otherwise the alternative viewer
            // prints, even if it is hidden too. A title "Report" prints as "Report.pdf".
            if (pdfViewerControlStandardView.IsVisible) {
                pdfViewerControlStandardView.Print(string.Format("{0}.pdf", ViewModel.Title));
                return;
            }
            pdfViewerControlAlternativeView.Print(string.Format("{0}.pdf", ViewModel.Title));
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
            ViewModel.IsMenuVisible = false;
        }
    }
}
