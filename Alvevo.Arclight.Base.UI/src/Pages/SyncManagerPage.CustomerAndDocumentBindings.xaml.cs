/*
 * Creates Xamarin.Forms bindings for the customer-ageing and document download options of the sync
 * manager page. Each method returns a new Binding whose path starts at DownloadItemSettings on
 * whatever object is the target's binding context. The paths are resolved by reflection when the
 * binding is applied, so each one must match the view model's property names exactly. Because each
 * call builds a fresh object, callers never share one Binding instance.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core.ViewModels;

    using Xamarin.Forms;

    public partial class SyncManagerPage : BaseContentPage<SyncManagerViewModel>
    {
        /// <summary>
        /// No mode or converter is given, so the binding uses the default mode of the target
        /// property it is applied to.
        /// </summary>
        private static Binding CustomersInformationProgressBinding()
        {
            return new Binding("DownloadItemSettings.CustomersInformation.Progress");
        }

        private static Binding CustomersAgeingIsSelectedBinding()
        {
            return new Binding("DownloadItemSettings.CustomersAgeing.IsSelected");
        }

        private static Binding CustomersAgeingDescriptionBinding()
        {
            return new Binding("DownloadItemSettings.CustomersAgeing.Description");
        }

        private static Binding CustomersAgeingStatusTextBinding()
        {
            return new Binding("DownloadItemSettings.CustomersAgeing.StatusText");
        }

        private static Binding CustomersAgeingProgressBinding()
        {
            return new Binding("DownloadItemSettings.CustomersAgeing.Progress");
        }

        /// <summary>
        /// Documents is the only group here with an IsExpanded path. DocumentsAllDocuments and
        /// DocumentsOutstandingDocuments are reached as siblings on DownloadItemSettings, not as
        /// children of Documents.
        /// </summary>
        private static Binding DocumentsIsExpandedBinding()
        {
            return new Binding("DownloadItemSettings.Documents.IsExpanded");
        }

        private static Binding DocumentsIsSelectedBinding()
        {
            return new Binding("DownloadItemSettings.Documents.IsSelected");
        }

        private static Binding DocumentsStatusTextBinding()
        {
            return new Binding("DownloadItemSettings.Documents.StatusText");
        }

        private static Binding DocumentsProgressBinding()
        {
            return new Binding("DownloadItemSettings.Documents.Progress");
        }

        private static Binding DocumentsAllDocumentsIsSelectedBinding()
        {
            return new Binding("DownloadItemSettings.DocumentsAllDocuments.IsSelected");
        }

        private static Binding DocumentsAllDocumentsDescriptionBinding()
        {
            return new Binding("DownloadItemSettings.DocumentsAllDocuments.Description");
        }

        private static Binding DocumentsAllDocumentsStatusTextBinding()
        {
            return new Binding("DownloadItemSettings.DocumentsAllDocuments.StatusText");
        }

        private static Binding DocumentsAllDocumentsProgressBinding()
        {
            return new Binding("DownloadItemSettings.DocumentsAllDocuments.Progress");
        }

        private static Binding DocumentsOutstandingDocumentsIsSelectedBinding()
        {
            return new Binding("DownloadItemSettings.DocumentsOutstandingDocuments.IsSelected");
        }

        /// <summary>
        /// The path string is only checked when the binding resolves. If a view model property is
        /// renamed without editing this literal, the target keeps its default value and no
        /// exception is thrown.
        /// </summary>
        private static Binding DocumentsOutstandingDocumentsDescriptionBinding()
        {
            return new Binding("DownloadItemSettings.DocumentsOutstandingDocuments.Description");
        }
    }
}
