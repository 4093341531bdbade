/*
 * These tests check InventoryHistoryStrategy.FilterPredicate against two fixed orders that differ
 * in status, document number, company and month. The baseline lets both orders through: the caller
 * lists both statuses, both Status options are ticked, and the date range is not tampered. Each
 * case changes one of these inputs or adds search text, then asserts which order ids pass. The
 * strategy runs over the real OrderIntegrityService and SettingsService for a fresh session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.HistoryStrategy;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>
    /// History tab (job 15): which fetched documents the list keeps for the caller's statuses, the user's Status and
    /// Date Range filters and the search text. The strategy is built over Core's OrderIntegrityService and
    /// SettingsService; the services these rules do not touch are left null.
    /// </summary>
    public class InventoryHistoryFilterTests
    {
        static WpOrder Order(int id, string status, string number, string company, DateTime createdAt) => new WpOrder
        {
            Id = id, StatusSlug = status, DocumentNumbersString = number, CreatedAt = createdAt,
            User = new WpUser { BillingAddress = new WpAddress { Company = company } },
        };

        [Theory]
        [InlineData("caller statuses", "", new[] { 101 })]
        [InlineData("status unticked", "", new[] { 101 })]
        [InlineData("all unticked", "", new int[0])]
        [InlineData("date range", "", new[] { 102 })]
        [InlineData("none", "grn-0002 ", new[] { 102 })]
        [InlineData("none", "acme", new[] { 101 })]
        public void HistoryKeepsTheDocumentsMatchingStatusesDateRangeAndSearch(string change, string search, int[] expected)
        {
            // DateRangeFilter takes IUserDialogs from the container, so that service must be
            // registered before the filter is built.
            CoreContainer.EnsureRegistered();
            var session = CoreContainer.NewSession("history-" + Guid.NewGuid().ToString("N"));
            session.SetCurrentUser(new WpUser { Id = 5 });
            var settings = CoreContainer.NewSettings(session);
            var integrity = new OrderIntegrityService(null, null, null, null, null, settings, session, null, null, null);
            var strategy = new InventoryHistoryStrategy(null, null, null, integrity, settings, session, null, null, null, null);
            var orders = new[]
            {
                Order(101, "transfer-note", "TN-0001", "Acme Stores", new DateTime(2026, 3, 10, 8, 0, 0, DateTimeKind.Utc)),
                Order(102, "goods-received", "GRN-0002", "Beta Trading", new DateTime(2026, 4, 20, 8, 0, 0, DateTimeKind.Utc)),
            };
            var options = orders.Select(o => new FilterOptionItemViewModel { Code = o.StatusSlug, IsSelected = true }).ToList();
            var status = new MultiSelectionFilter { Name = "Status", SelectionOptions = options };
            // The April range applies only once IsTampered is set. In the "acme" case the March
            // order 101 still passes, so an untampered range filters nothing.
            var dates = new DateRangeFilter { Name = "Date Range", StartDate = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc), EndDate = new DateTime(2026, 4, 30, 0, 0, 0, DateTimeKind.Utc) };
            var callerStatuses = orders.Select(o => o.StatusSlug).ToList();
            switch (change)
            {
                // This drops "goods-received", so order 102 fails even though its Status option
                // stays ticked.
                case "caller statuses": callerStatuses.RemoveAt(1); break;
                case "status unticked": status.ToggleSelectionCommand.Execute(options[1]); break;
                // All options start ticked, so the select-all toggle unticks every one of them and
                // no order passes.
                case "all unticked": status.SelectAllToggleCommand.Execute(null); break;
                case "date range": dates.IsTampered = true; break;
            }

            var filters = new ObservableCollection<BaseFilter> { status, dates };
            // The search cases show that matching ignores case and surrounding spaces: "grn-0002 "
            // keeps 102, and "acme" keeps 101 through its company name.
            var kept = orders.Where(o => strategy.FilterPredicate(o, callerStatuses, filters, search)).Select(o => o.Id);
            Assert.Equal(expected, kept);
        }
    }
}
