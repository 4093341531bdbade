/*
 * Builds the filter definitions for a document view screen from the cloud ordering settings.
 * GetFilters picks the first document view group whose code contains the requested status code,
 * then the first view listed in that group. It turns each of that view's annotations into a filter
 * through CreateFilters, drops the placeholder ones, appends a sort filter when the view has
 * sorts, and orders the result by SequenceNumber. SetBaseFilters copies that result into a
 * caller's list. Separately, a preference keyed by supplier subdomain records whether an option
 * was selected.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Plugin.Media.Abstractions;
using System.ComponentModel.Design;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class FilterService : IFilterService
    {
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IPaymentMethodFactory _paymentMethod;
        private readonly IPaymentService _paymentService;
        private readonly IAppConfigurationService _appConfiguration;
        /// <summary>
        /// May be null because the constructor parameter is optional, yet both preference methods
        /// at the end use it directly, so they need an instance to be supplied.
        /// </summary>
        private readonly IFastPreferencesService _preferences;
        
        public FilterService(ISessionService session, ISettingsService settings, IPaymentMethodFactory paymentMethod, IPaymentService paymentService, IAppConfigurationService appConfiguration, IFastPreferencesService preferences = null)
        {
            _session = session;
            _settings = settings;
            _paymentMethod = paymentMethod;
            _paymentService = paymentService;
            _appConfiguration = appConfiguration;
            _preferences = preferences;
        }

        /// <summary>
        /// Replaces the contents of the caller's list with the filters GetFilters builds; the list
        /// is left empty when GetFilters returns null.
        /// </summary>
        public void SetBaseFilters(IList<BaseFilter> filters, string documentViewGroupCodeStatus, DateTime? filterFrom, DateTime? filterTo)
        {
            filters.Clear();
            foreach (var filter in GetFilters(documentViewGroupCodeStatus, filterFrom, filterTo) ?? new List<BaseFilter>())
                filters.Add(filter);
        }

        public IList<BaseFilter> GetFilters(string documentViewGroupCodeStatus, DateTime? filterFrom, DateTime? filterTo)
        {
            var wpCloudDocumentViewConfiguration = _settings.CloudSettings.Ordering.DocumentViewConfiguration;

            // Matches by substring, not equality: a status "open" selects a group coded
            // "open_orders". A null group code is treated as empty, and an empty status string
            // matches every group, so the first group wins.
            var groups = wpCloudDocumentViewConfiguration.DocumentViewGroups.FirstOrDefault(i => (i.Code ?? "").Contains(documentViewGroupCodeStatus));

            if (groups != null)
            {
                // Takes the first view whose code is in the group. If none matches, documentView
                // is null and no filters are returned.
                var documentView = wpCloudDocumentViewConfiguration.GetDocumentViews(_appConfiguration).FirstOrDefault(i => groups.DocumentViewCodes.Contains(i.Code));
                if (documentView == null)
                {
                    return null;
                }

                var filters = documentView.Filters;
                var docStatuses = documentView.Statuses;
                var sorts = documentView.Sorts;

                // Fetched once for delayed payment mode and the current user, then passed to every
                // CreateFilters call; only the "Payment Method" custom field filter reads it.
                var paymentMethods = _paymentService.GetPaymentMethods(PaymentMode.Delayed, _session.CurrentUser);
                
                // Gives each annotation a default DataMapping so CreateFilters can read Type and
                // Key without null checks; this changes the annotation objects held by the
                // settings.
                foreach (var filter in filters)
                {
                    filter.DataMapping = filter.DataMapping ?? new WpCloudDocumentViewDataMapping();
                }

                // CreateFilters returns exactly one filter per annotation; unsupported annotations
                // come back typed "not_implemented" and are discarded here.
                var documentViewFilters = filters.Select(x => CreateFilters(x, docStatuses, paymentMethods, filterFrom, filterTo)).Where(x => x.Type != "not_implemented").ToList();

                if (sorts != null && sorts.Any())
                {
                    var sortOptions = sorts.Select(x => new FilterOptionItemViewModel(x.Name, x.DataMapping.Key, x.SortDirection, false)).ToList();

                    // The sort filter takes SequenceNumber 1, so it sorts ahead of the built
                    // filters, which use 3 to 7.
                    documentViewFilters.Add(new ListSelectionFilter
                    {
                        Name = AppResource.SortBy,
                        IsAvailable = true,
                        SelectionOptions = sortOptions,
                        SequenceNumber = 1
                    });
                }

                // OrderBy is stable, so ties keep the annotation order: the approval status and
                // date range filters both use 7 and stay in the order their annotations appear.
                return new List<BaseFilter>(documentViewFilters.OrderBy(x => x.SequenceNumber));
            }

            // Null when no group matches; SetBaseFilters turns that into an empty list.
            return null;
        }

        /// <summary>
        /// Checks the display type first, so the approval, pack and transfer status kinds are built
        /// whatever the data mapping type is. Only after that do the custom_field and property
        /// branches apply, and any case they do not cover falls through to the placeholder at the
        /// end.
        /// </summary>
        public BaseFilter CreateFilters(WpCloudDocumentViewAnnotation filter, IList<WpCloudDocumentViewStatus> statuses, IList<IPaymentMethod> paymentMethods, DateTime? defaultStartDate , DateTime? defaultEndDate )
        {
            var displayType = filter.DisplayType;
            var dataMappingType = filter.DataMapping.Type;
            var dataMappingKey = filter.DataMapping.Key;

            var isCustomField = dataMappingType == "custom_field";
            var isProperty = dataMappingType == "property";

            var isMultiSelect = displayType == "multi_select";
            var isDateRange = displayType == "date_range";
            var isToggleMultiSelect = displayType == "toggle_multi_select";

            // Read on every call; when transfers are disabled, a transfer status annotation skips
            // its branch and normally ends as the dropped placeholder.
            var transferFlagOn = _settings.CloudSettings.Ordering.EnableDocumentTransfers;
            var isTransferStatusMultiSelect = displayType == "transfer_status_multi_select";
            var isPackStatusMultiSelect = displayType == "pack_status_multi_select";

            // Six fixed approval codes, all starting unselected while IsAllSelected is true.
            if (displayType == "price_approval_status_multi_select")
            {
                var collection = new ObservableCollection<FilterOptionItemViewModel>
                {
                    new FilterOptionItemViewModel{Code="not-required", IsSelected=false, IsVisible=true, Name="Not Required", SearchFilter=SearchFilterOption.Name },
                    new FilterOptionItemViewModel{Code="pending-approval", IsSelected=false, IsVisible=true, Name="Pending Approval", SearchFilter=SearchFilterOption.Name },
                    new FilterOptionItemViewModel{Code="partially-approved", IsSelected=false, IsVisible=true, Name="Partially Approved", SearchFilter=SearchFilterOption.Name },
                    new FilterOptionItemViewModel{Code="partially-rejected", IsSelected=false, IsVisible=true, Name="Partially Rejected", SearchFilter=SearchFilterOption.Name },
                    new FilterOptionItemViewModel{Code="approved", IsSelected=false, IsVisible=true, Name="Approved", SearchFilter=SearchFilterOption.Name },
                    new FilterOptionItemViewModel{Code="rejected", IsSelected=false, IsVisible=true, Name="Rejected", SearchFilter=SearchFilterOption.Name }
                };

                return new ToggleMultiSelectionFilter
                {
                    Name = "Approval Status",
                    IsTampered = false,
                    SelectionOptions = collection,
                    IsAvailable = true,
                    SequenceNumber=7,
                    IsAllSelected=true,
                };
            }
            if (isPackStatusMultiSelect)
            {
                var collection = new ObservableCollection<FilterOptionItemViewModel>
                {
                    new FilterOptionItemViewModel{Code="unpacked", IsSelected=false, IsVisible=true, Name=AppResource.Unpacked, SearchFilter=SearchFilterOption.Name },
                    new FilterOptionItemViewModel{Code="fully_packed", IsSelected=false, IsVisible=true, Name=AppResource.FullyPacked, SearchFilter=SearchFilterOption.Name },
                };
                return new ToggleMultiSelectionFilter
                {
                    Name = "Pack Status",
                    IsTampered = false,
                    SelectionOptions = collection,
                    IsAvailable = true,
                    SequenceNumber = 6,
                    IsAllSelected = true,
                };
            }
            // Needs both the display type and the transfer setting; otherwise control continues to
            // the data mapping checks below.
            if (isTransferStatusMultiSelect && transferFlagOn)
            {
                var collection = new ObservableCollection<FilterOptionItemViewModel>();
                collection.Add(new FilterOptionItemViewModel { Code = "untransferred", IsSelected = false, IsVisible = true, Name = AppResource.Untransferred, SearchFilter = SearchFilterOption.Name });
                collection.Add(new FilterOptionItemViewModel { Code = "partially_transferred", IsSelected = false, IsVisible = true, Name = AppResource.PartiallyTransferred, SearchFilter = SearchFilterOption.Name });
                collection.Add(new FilterOptionItemViewModel { Code = "fully_transferred", IsSelected = false, IsVisible = true, Name = AppResource.FullyTransferred, SearchFilter = SearchFilterOption.Name });
                return new ToggleMultiSelectionFilter
                {
                    Name = "Transfer Status",
                    IsTampered = false,
                    SelectionOptions = collection,
                    IsAvailable = true,
                    SequenceNumber = 5,
                    IsAllSelected = true,
                };
            }
            if (isCustomField)
            {
                // Only a custom field whose key is exactly "Payment Method" is supported; any
                // other custom field key falls through to the placeholder.
                if (filter.DataMapping.Key == "Payment Method")
                {
                    // Each payment method becomes an option named by its Name with its Slug as
                    // code. The extra "(Blank)" option with an empty code lets orders without a
                    // payment method be selected.
                    var collection = paymentMethods.Select(x => new FilterOptionItemViewModel(x.Name, x.Slug, true)).ToObservableCollection();
                    collection.Add(new FilterOptionItemViewModel("(" + AppResource.Blank + ")", string.Empty, true));

                    var paymentMethodSelection = new MultiSelectionFilter()
                    {
                        Name = "Payment Method",
                        SelectionOptions = collection,
                        IsAvailable = true,
                        SequenceNumber=3
                    };

                    return paymentMethodSelection;
                }
            }
            else if (isProperty)
            {
                if (isMultiSelect)
                {
                    // Only a property multi_select named "Status" is built; its options come from
                    // the view's statuses, labelled through GetStatusDisplayName.
                    if (filter.Name == "Status")
                    {
                        var options = statuses.Select(x => new FilterOptionItemViewModel(GetStatusDisplayName(x.Slug), x.Slug, true)).ToObservableCollection();
                        var statusFilter = new MultiSelectionFilter()
                        {
                            Name = "Status",
                            SelectionOptions = options,
                            IsAvailable = true,
                            SequenceNumber=4
                        };

                        return statusFilter;
                    }
                }
                else if (isDateRange)
                {
                    // The range starts from the dates the caller passed to GetFilters, which may
                    // be null.
                    return new DateRangeFilter
                    {
                        Name = "Date Range",
                        IsAvailable = true,
                        SequenceNumber = 7,
                        StartDate = defaultStartDate,
                        EndDate = defaultEndDate
                    };
                }
                else if (isToggleMultiSelect && filter.Name == "Visibility")
                {
                    // Visibility offers a single option with code "payment_owe", labelled with the
                    // SalesRep resource.
                    var collection = new ObservableCollection<FilterOptionItemViewModel>();
                    collection.Add(new FilterOptionItemViewModel { Code = "payment_owe", IsSelected = false, IsVisible = true, Name = AppResource.SalesRep, SearchFilter = SearchFilterOption.Name });
                    
                    return new MultiSelectionFilter
                    {
                        Name = "Visibility",
                        IsTampered = false,       
                        IsAllSelected = true,
                        SelectionOptions = collection,
                        IsAvailable = true,
                        SequenceNumber = 4,
                        IsTemperedReversed = true
                    };
                }
            }

            // Placeholder for unsupported annotations; the "not_implemented" Type is what
            // GetFilters filters on, so this Name never reaches its result.
            return new ListSelectionFilter { Type = "not_implemented", Name = "not_implemented\n" + filter.Name, IsAvailable = true, SequenceNumber = 1 };
        }

        public string GetStatusDisplayName(string slug)
        {
            // Looks the slug up in the portal's custom order statuses and returns that status's
            // Name. When nothing matches, the slug itself is returned, so "on-hold" stays
            // "on-hold".
            var status = _settings.SettingsPortal.CustomOrderStatuses.FirstOrDefault(s => s.Slug == slug);
            if (status != null)
            {
                return status.Name;
            }
            return slug;
        }

        public void SetLastDisplaySelectedOption(string annotationKey, bool optionIsSelected)
        {
            // Prefixing the supplier subdomain keeps values separate per supplier: subdomain
            // "demo" and key "paid" give "demo.paid".
            var supplierPreferenceKey = $"{_session.Supplier.Subdomain}.{annotationKey}";
            _preferences.Set(supplierPreferenceKey, optionIsSelected);
        }

        public  bool IsOptionSelectedLastTime(string annotationKey)
        {
            var supplierPreferenceKey = $"{_session.Supplier.Subdomain}.{annotationKey}";
            // Defaults to true when nothing has been stored for this supplier and key.
            return _preferences.Get(supplierPreferenceKey, true);
        }
    }
}
