/*
 * Handles two page taps: one toggles the credit info on the view model, and the other passes the
 * visible viewer's PDF file path to the platform share sheet once that viewer has a document
 * source.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
  using Alvevo.Arclight.Base.Core.ViewModels;
  using Xamarin.Essentials;
  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;

  /// <summary>
  /// <see cref="PdfViewerPage"/>
  /// </summary>
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PdfViewerPage : BaseContentPage<PdfViewerViewModel>
  {
    private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
    {
      // A tap before a view model is bound is ignored.
      if (this.ViewModel == null)
      {
        return;
      }

      this.ViewModel.IsCreditInfoVisible = !this.ViewModel.IsCreditInfoVisible;
    }

    private async void Print_Tapped(object sender, System.EventArgs e)
    {
      // The alternative view is checked first, so it wins when both are visible; with no visible
      // sourced view, nothing is shared.
      if (pdfViewerControlAlternativeView.IsVisible && CanPrintStreamAlternativ())
        await Share.RequestAsync(new ShareFileRequest
        {
          File = new ShareFile(this.ViewModel.AlternativeFilePath)
        });
      else if (pdfViewerControlStandardView.IsVisible && CanPrintStreamStandard())
        await Share.RequestAsync(new ShareFileRequest
        {
          File = new ShareFile(this.ViewModel.StandardFilePath)
        });
    }

    private bool CanPrintStreamAlternativ()
    {
      bool print = false;
      // Any one of stream, URI or file name being set is enough.
      if (this.ViewModel.PdfDocumentAlternativeStream != null)
        print = true;
      else if (this.ViewModel.PdfDocumentUriAlternative != null)
        print = true;
      else if (this.ViewModel.PdfDocumentFileNameAlternative != null)
        print = true;

      return print;
    }

    private bool CanPrintStreamStandard()
    {
      bool print = false;
      // Same rule, over the standard view's sources.
      if (this.ViewModel.PdfDocumentStandardStream != null)
        print = true;
      else if (this.ViewModel.PdfDocumentUri != null)
        print = true;
      else if (this.ViewModel.PdfDocumentFileName != null)
        print = true;

      return print;
    }
  }
}
