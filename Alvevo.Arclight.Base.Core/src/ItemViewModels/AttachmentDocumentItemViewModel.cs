/*
 * Lets a list item open its attached document. A bound command reads IsPdfFile and sends
 * DocumentUrl either to the PDF executor or to an image viewing page. Both routes run inside the
 * base class's EnsureSingleNavigationAsync, so a second tap while an opening is still pending is
 * dropped rather than starting another viewer.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class AttachmentDocumentItemViewModel : BaseItemViewModel
    {
        private readonly IMvxNavigationService _navigation;
        private readonly IPdfExecutor _pdfExecutor;
        private bool _isPdfFile;
        private string _documentUrl;

        public AttachmentDocumentItemViewModel(IPdfExecutor pdfExecutor)
        {
            // The navigation service is resolved from the MvvmCross container, while the PDF
            // executor is passed in, so the container must already hold a navigation service when
            // an item is built.
            _navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            _pdfExecutor = pdfExecutor;
        }

        public bool IsPdfFile
        {
            get
            {
                return _isPdfFile;
            }
            set
            {
                if (_isPdfFile == value)
                {
                    return;
                }
                _isPdfFile = value;
                RaisePropertyChanged(() => IsPdfFile);
            }
        }

        public string DocumentUrl
        {
            get
            {
                return _documentUrl;
            }
            set
            {
                if (_documentUrl == value)
                {
                    return;
                }
                _documentUrl = value;
                RaisePropertyChanged(() => DocumentUrl);
            }
        }

        public ICommand ViewSelectedAttachmentCommand
        {
            get
            {
                // A new command is built on every read. It acts on the item passed as the command
                // parameter, so IsPdfFile and DocumentUrl come from that item, while the
                // navigation guard flag used is the one on this instance.
                return new Command<AttachmentDocumentItemViewModel>(async (item) => await ViewSelectedAttachmentAsync(item));
            }
        }

        private async Task ViewSelectedAttachmentAsync(AttachmentDocumentItemViewModel item)
        {
            if (item.IsPdfFile)
            {
                await ViewPdfAsync(item.DocumentUrl);
            }
            else
            {
                await ViewImageAsync(item.DocumentUrl);
            }
        }

        private async Task ViewImageAsync(string documentUrl)
        {
            await EnsureSingleNavigationAsync(async () => {
                // The page's bool result is awaited and then not used, so this call, and with it
                // the IsNavigating guard, stays pending until the page closes with its result.
                await _navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(new ViewImageAttachmentParameter
                {
                    ImageUrlAttachment = documentUrl,
                    EnableDeletion = false
                });
            });
        }

        private async Task ViewPdfAsync(string documentUrl)
        {
            await EnsureSingleNavigationAsync(async () =>
            {
                await _pdfExecutor.ViewAsync(AppResource.Document, documentUrl);
            });
        }
    }
}
