/*
 * Holds one account statement line for display. Each setter compares the incoming value with the
 * stored field and returns early when they match, so a notification is raised only on a real
 * change. DocumentDays is the only input with a derived property, and its setter raises
 * DaysDisplay too. The class does not relate the other fields to each other: CurrencySymbol,
 * DocumentAmount and DocumentIsOverdue are stored and raised independently.
 */
using System;
using Alvevo.Arclight.Base.Core.Resources;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    /// <summary>
    /// Single account statement line; DaysDisplay derives from DocumentDays and is raised along
    /// with it.
    /// </summary>
    public class StatementItemViewModel : BaseItemViewModel
    {
        /// <summary>
        /// Backing fields are read and written only through the matching properties, which keeps
        /// the skip-if-equal check in the path of every change.
        /// </summary>
        string documentType;
        decimal documentAmount;
        string documentNumber;
        int documentDays;
        bool documentIsOverdue;
        DateTime documentDate;
        string currencySymbol;
        bool isEffective;

        public string DocumentType
        {
            get => documentType;
            set
            {
                // Null and null compare equal here, so setting a null type again raises nothing,
                // while null versus an empty string counts as a change.
                if (string.Equals(documentType, value, StringComparison.Ordinal))
                    return;

                documentType = value;
                RaisePropertyChanged(() => DocumentType);
            }
        }

        public decimal DocumentAmount
        {
            get => documentAmount;
            set
            {
                // decimal.Equals compares value, so 1.0 and 1.00 count as equal and raise no
                // notification.
                if (decimal.Equals(documentAmount, value))
                    return;

                documentAmount = value;
                RaisePropertyChanged(() => DocumentAmount);
            }
        }

        public string DocumentNumber
        {
            get => documentNumber;
            set
            {
                if (string.Equals(documentNumber, value, StringComparison.Ordinal))
                    return;

                documentNumber = value;
                RaisePropertyChanged(() => DocumentNumber);
            }
        }

        /// <summary>
        /// DaysDisplay has no field of its own; it is recomputed from this value on each read.
        /// </summary>
        public int DocumentDays
        {
            get => documentDays;
            set
            {
                if (documentDays == value)
                    return;

                documentDays = value;
                // Both notifications follow the field assignment, so a listener reading
                // DaysDisplay already sees the new count. For example, going from 1 to 3 changes
                // the display from "1 day" to "3 days".
                RaisePropertyChanged(() => DaysDisplay);
                RaisePropertyChanged(() => DocumentDays);
            }
        }

        public bool DocumentIsOverdue
        {
            get => documentIsOverdue;
            set
            {
                if (documentIsOverdue == value)
                    return;

                documentIsOverdue = value;
                RaisePropertyChanged(() => DocumentIsOverdue);
            }
        }

        public DateTime DocumentDate
        {
            get => documentDate;
            set
            {
                // DateTime.Equals compares ticks only, so a change of Kind alone is not treated as
                // a change.
                if (DateTime.Equals(documentDate, value))
                    return;

                documentDate = value;
                RaisePropertyChanged(() => DocumentDate);
            }
        }

        /// <summary>
        /// Kept apart from DocumentAmount; nothing in this class combines the symbol with the
        /// amount.
        /// </summary>
        public string CurrencySymbol
        {
            get => currencySymbol;
            set
            {
                if (string.Equals(currencySymbol, value, StringComparison.Ordinal))
                    return;

                currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        /// <summary>
        /// Humanizer pluralizes the resource word with the count, for example 1 gives "1 day" and 3
        /// gives "3 days" when the resource is "day".
        /// </summary>
        public string DaysDisplay => AppResource.Day.ToQuantity(DocumentDays);

        /// <summary>
        /// Stored and raised like the other flags; no other property here reads it.
        /// </summary>
        public bool IsEffective
        {
            get => isEffective;
            set
            {
                if (isEffective == value)
                    return;

                isEffective = value;
                RaisePropertyChanged(() => IsEffective);
            }
        }
    }
}
