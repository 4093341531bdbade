/*
 * Builds Xamarin.Forms bindings for the catalog and customer download items of the sync manager
 * page, one static method per property, each returning a new Binding on every call. None sets a
 * Source, so each path resolves against the BindingContext of the element it is applied to, going
 * from DownloadItemSettings into one item and then to a property such as IsSelected or Progress.
 * Paths are plain strings checked only at runtime, so renaming a view model property still
 * compiles but leaves the bound control without its value.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SyncManagerPage : BaseContentPage<SyncManagerViewModel>
    {
        /// <summary>
        /// No mode or converter is given, so the binding uses the default binding mode of whatever
        /// target property it is attached to.
        /// </summary>
        private static Binding CatalogProductsProgressBinding()
            => new Binding("DownloadItemSettings.CatalogProducts.Progress");

        private static Binding CatalogPriceHistoryIsSelectedBinding()
            => new Binding("DownloadItemSettings.CatalogPriceHistory.IsSelected");

        private static Binding CatalogPriceHistoryDescriptionBinding()
            => new Binding("DownloadItemSettings.CatalogPriceHistory.Description");

        private static Binding CatalogPriceHistoryStatusTextBinding()
            => new Binding("DownloadItemSettings.CatalogPriceHistory.StatusText");

        private static Binding CatalogPriceHistoryProgressBinding()
            => new Binding("DownloadItemSettings.CatalogPriceHistory.Progress");

        private static Binding CatalogPriceBookIsSelectedBinding()
            => new Binding("DownloadItemSettings.CatalogPriceBook.IsSelected");

        private static Binding CatalogPriceBookDescriptionBinding()
            => new Binding("DownloadItemSettings.CatalogPriceBook.Description");

        private static Binding CatalogPriceBookStatusTextBinding()
            => new Binding("DownloadItemSettings.CatalogPriceBook.StatusText");

        private static Binding CatalogPriceBookProgressBinding()
            => new Binding("DownloadItemSettings.CatalogPriceBook.Progress");

        /// <summary>
        /// IsExpanded is bound here only for Customers; the catalog items expose selection,
        /// description, status and progress alone.
        /// </summary>
        private static Binding CustomersIsExpandedBinding()
            => new Binding("DownloadItemSettings.Customers.IsExpanded");

        private static Binding CustomersIsSelectedBinding()
            => new Binding("DownloadItemSettings.Customers.IsSelected");

        /// <summary>
        /// Customers has no Description binding here, unlike both catalog price items and
        /// CustomersInformation.
        /// </summary>
        private static Binding CustomersStatusTextBinding()
            => new Binding("DownloadItemSettings.Customers.StatusText");

        private static Binding CustomersProgressBinding()
            => new Binding("DownloadItemSettings.Customers.Progress");

        /// <summary>
        /// Unlike every other path here, this one sits directly on the binding context rather than
        /// under DownloadItemSettings.
        /// </summary>
        private static Binding IsDirectAppBinding()
            => new Binding("IsDirectApp");

        private static Binding CustomersInformationIsSelectedBinding()
            => new Binding("DownloadItemSettings.CustomersInformation.IsSelected");

        private static Binding CustomersInformationDescriptionBinding()
            => new Binding("DownloadItemSettings.CustomersInformation.Description");

        private static Binding CustomersInformationStatusTextBinding()
            => new Binding("DownloadItemSettings.CustomersInformation.StatusText");
    }
}
