/*
 * Opens a PDF in a viewer screen, either from a URL or from a stream the caller already holds. The
 * URL overload downloads the file. When no PDF comes back, it retries with URLs from up to two
 * optional callbacks, then hands whatever stream it has to the stream overload. The stream
 * overload alerts and returns false when there is no stream. Otherwise it navigates to
 * PdfViewerViewModel on the main thread and returns that navigation's bool result. Downloading
 * follows 301/302 redirects and yields null unless the response is typed as application/pdf.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;
namespace Alvevo.Arclight.Base.Core.ViewModels.Executors; 

using Resources;
using System.IO;

public class PdfExecutor : IPdfExecutor 
{
    readonly IUserDialogs _dialog;
    readonly IMvxNavigationService _navigation;
    readonly IMainThread _mainThread;

    public PdfExecutor (IUserDialogs dialog, IMvxNavigationService navigation, IMainThread mainThread) 
    {
        _dialog = dialog;
        _navigation = navigation;
        _mainThread = mainThread;
    }

    /// <summary>
    /// Each fallback callback is awaited only if every earlier attempt produced no stream. A result
    /// that is still null is left for the stream overload to report, so this method shows no alert
    /// itself.
    /// </summary>
    public async Task<bool> ViewAsync (string title, string url, Func<Task<string>> firstTryfetchLatestUrl = null, Func<Task<string>> secondTryfetchLatestUrl = null, bool canDelete = false)
    {
        var stream = await DownloadPdfStreamAsync(url);
        if (stream == null && firstTryfetchLatestUrl != null)
        {
            url = await firstTryfetchLatestUrl();
            stream = await DownloadPdfStreamAsync(url);
        }
        if (stream == null && secondTryfetchLatestUrl != null)
        {
            url = await secondTryfetchLatestUrl();
            stream = await DownloadPdfStreamAsync(url);
        }
        return await ViewAsync(title, stream, null, null, canDelete);
    }

    public async Task<bool> ViewAsync (string title, Stream stream,  Stream alternativeStream = null, string fileName = null, bool canDelete = false)
    {
        // The loading indicator is hidden here as well as alerting, and false is returned without
        // any navigation.
        if (stream == null)
        {
            await _dialog.AlertAsync(AppResource.InvalidOrderPdfUrlMessage, AppResource.Oops);
            _dialog.HideLoading();
            return false;
        }

        // The navigation is marshalled onto the main thread, and the viewer's bool result becomes
        // this method's return value.
        return await _mainThread.InvokeOnMainThreadAsync(async () => 
            await _navigation.Navigate<PdfViewerViewModel, PdfViewerParameter, bool> (new PdfViewerParameter 
            { PdfStandardStream = stream, PdfAlternativeStream = alternativeStream, Title = title, Filename = fileName, CanDelete = canDelete })
        );
    }

    async Task<Stream> DownloadPdfStreamAsync(string url)
    {
        HttpClient httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/pdf"));
        var result = await httpClient.GetAsync(url);
        // A 302 Found or 301 Moved response is followed by recursing with the Location header's
        // absolute URI. Any other status falls through to the content-type check.
        if (result.StatusCode == HttpStatusCode.Found || result.StatusCode == HttpStatusCode.Moved)
        {
            return await DownloadPdfStreamAsync(result.Headers.Location.AbsoluteUri);
        }

        // A missing content type or any other media type, such as an HTML error page, yields null,
        // which makes the caller try its next fallback URL.
        if (result.Content.Headers.ContentType?.MediaType != "application/pdf")
        {
            // This is so we don't have to rely on the url string to know if it's valid pdf
            return null;
        }
        var pdfStream = await result.Content.ReadAsStreamAsync();

        return pdfStream;
    }
}
