/*
 * Tracks download selection, date windows and progress for a fixed set of download options. They
 * are grouped as three headers (Catalog, Customers, Documents), each with its child items, plus a
 * standalone Journey Plan item. Callers address items by the name constants of
 * DownloadItemSettingItemViewModel. SetDownloadSettingState selects children,
 * SetDownloadSettingDateRange and GetDefaultDateRange handle the three date-filtered items, and
 * SetProgressStatus records reported progress. After each child update, the matching header is
 * recomputed as the average progress of its selected children, and any child error overrides the
 * header status. Names that match no case are ignored.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class DownloadProgressTrackingItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Catalog, Customers and Documents act as headers whose progress is derived from their
        /// children. SetDownloadSettingState and SetDownloadSettingDateRange cannot reach them.
        /// </summary>
        public DownloadItemSettingItemViewModel Catalog { get; }

        public DownloadItemSettingItemViewModel CatalogProducts { get; }

        public DownloadItemSettingItemViewModel CatalogPriceHistory { get; }

        public DownloadItemSettingItemViewModel CatalogPriceBook { get; }

        public DownloadItemSettingItemViewModel Customers { get; }

        public DownloadItemSettingItemViewModel CustomersInformation { get; }

        public DownloadItemSettingItemViewModel CustomersAgeing { get; }

        public DownloadItemSettingItemViewModel Documents { get; }

        public DownloadItemSettingItemViewModel DocumentsAllDocuments { get; }

        public DownloadItemSettingItemViewModel DocumentsOutstandingDocuments { get; }

        /// <summary>
        /// JourneyPlan has no header and no children, so its progress is stored exactly as
        /// reported.
        /// </summary>
        public DownloadItemSettingItemViewModel JourneyPlan { get; }
        
        /// <summary>
        /// Only Price History, All Documents and Journey Plan have a default window. Any other
        /// name, including null, matches no case and yields (null, null).
        /// </summary>
        public Tuple<DateTime?, DateTime?> GetDefaultDateRange(string downloadItemName)
        {
            switch (downloadItemName)
            {
                case DownloadItemSettingItemViewModel.CatalogPriceHistory:
                    return new Tuple<DateTime?, DateTime?>(CatalogPriceHistory.DefaultStartDate,
                        CatalogPriceHistory.DefaultEndDate);
                case DownloadItemSettingItemViewModel.DocumentsAllDocuments:
                    return new Tuple<DateTime?, DateTime?>(DocumentsAllDocuments.DefaultStartDate,
                        DocumentsAllDocuments.DefaultEndDate);
                case DownloadItemSettingItemViewModel.JourneyPlan:
                    return new Tuple<DateTime?, DateTime?>(JourneyPlan.DefaultStartDate,
                        JourneyPlan.DefaultEndDate);
            }

            return new Tuple<DateTime?, DateTime?>(null, null);
        }

        /// <summary>
        /// Recomputes the Catalog header as the sum of all three children's progress divided by the
        /// number of selected children. Example: Products selected at 1, Price History selected at
        /// 0.5 and Price Book unselected at 0 give 1.5 / 2 = 0.75, so the header reads Downloading.
        /// It switches to Completed only when the result reaches 1.
        /// </summary>
        void UpdateCatalogHeaderProgress()
        {
            var progressDivider = 0f;
            if (CatalogProducts.IsSelected)
            {
                progressDivider += 1f;
            }

            if (CatalogPriceHistory.IsSelected)
            {
                progressDivider += 1f;
            }

            if (CatalogPriceBook.IsSelected)
            {
                progressDivider += 1f;
            }

            // Math.Max keeps the divisor at least 1, so with no selected child the header shows
            // the raw sum instead of dividing by zero. Unselected children still enter the sum;
            // deselection resets their progress to 0, so they add nothing unless progress is
            // reported for them while unselected.
            Catalog.Progress = (CatalogProducts.Progress + CatalogPriceHistory.Progress + CatalogPriceBook.Progress) / Math.Max(1, progressDivider);
            Catalog.StatusText = Catalog.Progress >= 1
                ? AppResource.Completed
                : AppResource.Downloading;
            Catalog.Status = Catalog.Progress >= 1
                ? DownloadTaskStatus.Completed
                : DownloadTaskStatus.Downloading;
            
            // An error on any child, selected or not, overrides the state just computed. This
            // check has to stay after those assignments.
            if (CatalogProducts.Status == DownloadTaskStatus.Error || CatalogPriceHistory.Status == DownloadTaskStatus.Error || CatalogPriceBook.Status == DownloadTaskStatus.Error)
            {
                Catalog.StatusText = AppResource.Error;
                Catalog.Status = DownloadTaskStatus.Error;
            }
        }

        /// <summary>
        /// Uses the same averaging as the Catalog header over Customers Information and Ageing.
        /// Example: one selected child at 0.4 gives 0.4 / 1 = 0.4, so the header reads Downloading.
        /// </summary>
        void UpdateCustomersHeaderProgress()
        {
            var progressDivider = 0f;
            if (CustomersInformation.IsSelected)
            {
                progressDivider += 1f;
            }

            if (CustomersAgeing.IsSelected)
            {
                progressDivider += 1f;
            }

            Customers.Progress = (CustomersInformation.Progress + CustomersAgeing.Progress) / Math.Max(1, progressDivider);
            Customers.StatusText = Customers.Progress >= 1
                ? AppResource.Completed
                : AppResource.Downloading;
            Customers.Status = Customers.Progress >= 1
                ? DownloadTaskStatus.Completed
                : DownloadTaskStatus.Downloading;

            if (CustomersInformation.Status == DownloadTaskStatus.Error || CustomersAgeing.Status == DownloadTaskStatus.Error)
            {
                Customers.StatusText = AppResource.Error;
                Customers.Status = DownloadTaskStatus.Error;
            }
        }

        /// <summary>
        /// Uses the same averaging over All Documents and Outstanding Documents, and an error on
        /// either child puts the Documents header into the error state.
        /// </summary>
        void UpdateDocumentsHeaderProgress()
        {
            var progressDivider = 0f;
            if (DocumentsAllDocuments.IsSelected)
            {
                progressDivider += 1f;
            }

            if (DocumentsOutstandingDocuments.IsSelected)
            {
                progressDivider += 1f;
            }

            Documents.Progress = (DocumentsAllDocuments.Progress + DocumentsOutstandingDocuments.Progress) / Math.Max(1, progressDivider);
            Documents.StatusText = Documents.Progress >= 1
                ? AppResource.Completed
                : AppResource.Downloading;
            Documents.Status = Documents.Progress >= 1
                ? DownloadTaskStatus.Completed
                : DownloadTaskStatus.Downloading;

            if (DocumentsAllDocuments.Status == DownloadTaskStatus.Error || DocumentsOutstandingDocuments.Status == DownloadTaskStatus.Error)
            {
                Documents.StatusText = AppResource.Error;
                Documents.Status = DownloadTaskStatus.Error;
            }
        }

        /// <summary>
        /// Sets IsSelected on each named child, which in turn restores or clears that item's dates
        /// and resets its progress. Header names and unknown names match no case and are skipped. A
        /// repeated name assigns the same value again, which the setter ignores. A null list throws
        /// when enumerated.
        /// </summary>
        public void SetDownloadSettingState(IList<string> downloadItemNames, bool isSelected)
        {
            foreach (var downloadItemName in downloadItemNames)
            {
                switch (downloadItemName)
                {
                    case DownloadItemSettingItemViewModel.CatalogProducts:
                        CatalogProducts.IsSelected = isSelected;
                        break;
                    case DownloadItemSettingItemViewModel.CatalogPriceHistory:
                        CatalogPriceHistory.IsSelected = isSelected;
                        break;
                    case DownloadItemSettingItemViewModel.CatalogPriceBook:
                        CatalogPriceBook.IsSelected = isSelected;
                        break;
                    case DownloadItemSettingItemViewModel.CustomersInformation:
                        CustomersInformation.IsSelected = isSelected;
                        break;
                    case DownloadItemSettingItemViewModel.CustomersAgeing:
                        CustomersAgeing.IsSelected = isSelected;
                        break;
                    case DownloadItemSettingItemViewModel.DocumentsAllDocuments:
                        DocumentsAllDocuments.IsSelected = isSelected;
                        break;
                    case DownloadItemSettingItemViewModel.DocumentsOutstandingDocuments:
                        DocumentsOutstandingDocuments.IsSelected = isSelected;
                        break;
                    case DownloadItemSettingItemViewModel.JourneyPlan:
                        JourneyPlan.IsSelected = isSelected;
                        break;
                }
            }
        }

        /// <summary>
        /// Only the three date-filtered items accept a window, and because their HasDateFilter is
        /// true the values are stored. The two ends are kept as given, without comparing them;
        /// other names are ignored.
        /// </summary>
        public void SetDownloadSettingDateRange(string downloadItemName, DateTime? startDate, DateTime? endDate)
        {
            switch (downloadItemName)
            {
                case DownloadItemSettingItemViewModel.CatalogPriceHistory:
                    CatalogPriceHistory.StartDate = startDate;
                    CatalogPriceHistory.EndDate = endDate;
                    break;
                case DownloadItemSettingItemViewModel.DocumentsAllDocuments:
                    DocumentsAllDocuments.StartDate = startDate;
                    DocumentsAllDocuments.EndDate = endDate;
                    break;
                case DownloadItemSettingItemViewModel.JourneyPlan:
                    JourneyPlan.StartDate = startDate;
                    JourneyPlan.EndDate = endDate;
                    break;
            }
        }

        /// <summary>
        /// Writes progress, status and text to the named item. For a child item the header is then
        /// recomputed, which overwrites anything set on the header directly. A header name updates
        /// only that header, and Journey Plan has no header to refresh.
        /// </summary>
        public void SetProgressStatus(string downloadItemName, float progress, string statusText, DownloadTaskStatus status)
        {
            switch (downloadItemName)
            {
                case DownloadItemSettingItemViewModel.Catalog:
                    Catalog.Progress = progress;
                    Catalog.Status = status;
                    Catalog.StatusText = statusText;
                    break;
                case DownloadItemSettingItemViewModel.CatalogProducts:
                    CatalogProducts.Progress = progress;
                    CatalogProducts.Status = status;
                    CatalogProducts.StatusText = statusText;
                    // The child's fields are assigned before this call because the header
                    // computation reads them.
                    UpdateCatalogHeaderProgress();
                    break;
                case DownloadItemSettingItemViewModel.CatalogPriceHistory:
                    CatalogPriceHistory.Progress = progress;
                    CatalogPriceHistory.Status = status;
                    CatalogPriceHistory.StatusText = statusText;
                    UpdateCatalogHeaderProgress();
                    break;
                case DownloadItemSettingItemViewModel.CatalogPriceBook:
                    CatalogPriceBook.Progress = progress;
                    CatalogPriceBook.Status = status;
                    CatalogPriceBook.StatusText = statusText;
                    UpdateCatalogHeaderProgress();
                    break;
                
                case DownloadItemSettingItemViewModel.Customers:
                    Customers.Progress = progress;
                    Customers.Status = status;
                    Customers.StatusText = statusText;
                    break;
                case DownloadItemSettingItemViewModel.CustomersInformation:
                    CustomersInformation.Progress = progress;
                    CustomersInformation.Status = status;
                    CustomersInformation.StatusText = statusText;
                    UpdateCustomersHeaderProgress();
                    break;
                case DownloadItemSettingItemViewModel.CustomersAgeing:
                    CustomersAgeing.Progress = progress;
                    CustomersAgeing.Status = status;
                    CustomersAgeing.StatusText = statusText;
                    UpdateCustomersHeaderProgress();
                    break;
                
                case DownloadItemSettingItemViewModel.Documents:
                    Documents.Progress = progress;
                    Documents.Status = status;
                    Documents.StatusText = statusText;
                    break;
                case DownloadItemSettingItemViewModel.DocumentsAllDocuments:
                    DocumentsAllDocuments.Progress = progress;
                    DocumentsAllDocuments.Status = status;
                    DocumentsAllDocuments.StatusText = statusText;
                    UpdateDocumentsHeaderProgress();
                    break;
                case DownloadItemSettingItemViewModel.DocumentsOutstandingDocuments:
                    DocumentsOutstandingDocuments.Progress = progress;
                    DocumentsOutstandingDocuments.Status = status;
                    DocumentsOutstandingDocuments.StatusText = statusText;
                    UpdateDocumentsHeaderProgress();
                    break;

                case DownloadItemSettingItemViewModel.JourneyPlan:
                    JourneyPlan.Progress = progress;
                    JourneyPlan.Status = status;
                    JourneyPlan.StatusText = statusText;
                    break;
            }
        }

        public DownloadProgressTrackingItemViewModel()
        {
            // Catalog and Customers start selected but Documents does not. These headers have no
            // date filter, so the defaults copied on selection are dropped and their dates stay
            // null.
            this.Catalog = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.Catalog,
                IsSelected = true,
            };
            
            // Child items start unselected, with zero progress, until SetDownloadSettingState
            // selects them.
            this.CatalogProducts = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.CatalogProducts,
            };

            // Object initializer assignments run in order, so HasDateFilter is set before the
            // dates. Selecting this item later copies its window, from three months back to the
            // last second of today, into StartDate and EndDate.
            this.CatalogPriceHistory = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.CatalogPriceHistory,
                HasDateFilter = true,
                DefaultStartDate = DateTime.Today.AddMonths(-3),
                DefaultEndDate = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59),
            };

            this.CatalogPriceBook = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.CatalogPriceBook,
            };
            

            this.Customers = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.Customers,
                IsSelected = true,
            };

            this.CustomersInformation = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.CustomersInformation,
            };

            this.CustomersAgeing = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.CustomersAgeing,
            };

            this.Documents = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.Documents,
            };

            // All Documents defaults to a window from one month back through the end of today.
            this.DocumentsAllDocuments = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.DocumentsAllDocuments,
                HasDateFilter = true,
                DefaultStartDate = DateTime.Today.AddMonths(-1),
                DefaultEndDate = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59),
            };

            this.DocumentsOutstandingDocuments = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.DocumentsOutstandingDocuments,
            };

            // Journey Plan defaults to a window from ten days ago through the last second of the
            // day ten days ahead. Like every default here, it is computed once from the system
            // date at construction.
            this.JourneyPlan = new DownloadItemSettingItemViewModel()
            {
                Name = DownloadItemSettingItemViewModel.JourneyPlan,
                HasDateFilter = true,
                DefaultStartDate = DateTime.Today.AddDays(-10),
                DefaultEndDate = DateTime.Today.AddDays(10).AddHours(23).AddMinutes(59).AddSeconds(59),
            };
        }
    }
}
