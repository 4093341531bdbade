/*
 * Wraps an IOfflineable record for display in a list of locally stored submissions. The
 * constructor copies the record's failure flag, display name, details, timestamp and error message
 * into notifying properties; after that, the view model reads only the record's type and, for
 * orders, its status slug. IsRestoreToCartVisible combines that status, the delayed-upload flag
 * passed at construction and the failure flag to decide whether a restore-to-cart action applies.
 * The Offlineable and IsSubmissionFailed setters announce it because it depends on them.
 */
using System;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class OfflineableItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// offlineable must be non-null, since its members are read straight away. Offlineable is
        /// assigned before IsSubmissionFailed, so the visibility notification raised by the latter
        /// already sees the record.
        /// </summary>
        public OfflineableItemViewModel(IOfflineable offlineable, bool enableDelayedUploadDocuments)
        {
            _enableDelayedUploadDocuments = enableDelayedUploadDocuments;

            Offlineable = offlineable;
            IsSubmissionFailed = offlineable.IsSubmissionFailed;
            OfflineableDisplayName = offlineable.OfflineableDisplayName;
            OfflineableDisplayDetails = offlineable.OfflineableDisplayDetails;
            OfflineableTimestamp = offlineable.OfflineableTimestamp;
            SubmissionErrorMessage = offlineable.SubmissionErrorMessage;
        }

        /// <summary>
        /// Fixed at construction, so no setter ever needs to announce a change to
        /// IsRestoreToCartVisible on its account.
        /// </summary>
        private readonly bool _enableDelayedUploadDocuments;

        private IOfflineable _offlineable;
        public IOfflineable Offlineable
        {
            get => _offlineable;
            set
            {
                if (object.Equals(_offlineable, value))
                {
                    return;
                }

                _offlineable = value;
                // Both derived members read the newly assigned record, so they are announced
                // before Offlineable itself.
                RaisePropertyChanged(() => DocumentStatus);
                RaisePropertyChanged(() => IsRestoreToCartVisible);
                RaisePropertyChanged(() => Offlineable);
            }
        }

        private bool _isSubmissionFailed;
        public bool IsSubmissionFailed
        {
            get => _isSubmissionFailed;
            set
            {
                if (_isSubmissionFailed == value)
                {
                    return;
                }

                _isSubmissionFailed = value;
                RaisePropertyChanged(() => IsRestoreToCartVisible);
                RaisePropertyChanged(() => IsSubmissionFailed);
            }
        }

        private string _offlineableDisplayName;
        public string OfflineableDisplayName
        {
            get => _offlineableDisplayName;
            set
            {
                if (string.Equals(_offlineableDisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _offlineableDisplayName = value;
                RaisePropertyChanged(() => OfflineableDisplayName);
            }
        }

        private string _offlineableDisplayDetails;
        public string OfflineableDisplayDetails
        {
            get => _offlineableDisplayDetails;
            set
            {
                if (string.Equals(_offlineableDisplayDetails, value, StringComparison.Ordinal))
                {
                    return;
                }

                _offlineableDisplayDetails = value;
                RaisePropertyChanged(() => OfflineableDisplayDetails);
            }
        }

        private string _submissionErrorMessage;
        public string SubmissionErrorMessage
        {
            get => _submissionErrorMessage;
            set
            {
                if (string.Equals(_submissionErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _submissionErrorMessage = value;
                RaisePropertyChanged(() => SubmissionErrorMessage);
            }
        }

        private DateTime _offlineableTimestamp;
        public DateTime OfflineableTimestamp
        {
            get => _offlineableTimestamp;
            set
            {
                if (DateTime.Equals(_offlineableTimestamp, value))
                {
                    return;
                }

                _offlineableTimestamp = value;
                RaisePropertyChanged(() => OfflineableTimestamp);
            }
        }

        private string DocumentStatus
        {
            get
            {
                // Only WpOrder records supply a status here. Any other record type, or a null
                // Offlineable, fails the type test and yields null.
                if (!(Offlineable is WpOrder))
                {
                    return null;
                }

                return (Offlineable as WpOrder).StatusSlug;
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first false term, so ShouldRestoreToMainCart is
        /// reached only after the status check passes, delayed upload is enabled and the submission
        /// has failed. For example, a failed WpOrder whose status is in the sales-order slugs, with
        /// the flag enabled, makes the action visible.
        /// </summary>
        public bool IsRestoreToCartVisible => !DocumentStatus.IsNullOrEmpty() &&
                                              _enableDelayedUploadDocuments &&
                                              IsSubmissionFailed && ShouldRestoreToMainCart(DocumentStatus);

        private bool ShouldRestoreToMainCart(string documentStatus)
        {
            // The first test asks whether documentStatus occurs inside the literal "quotation", so
            // "quotation" itself matches and so does any substring of it. The other two tests look
            // the status up in the sales-order and invoice slug collections.
            return "quotation".Contains(documentStatus)
                   || WpOrderStatuses.SalesOrderStatusSlugs.Contains(documentStatus)
                   || WpOrderStatuses.InvoiceStatusSlugs.Contains(documentStatus);
        }
    }
}
