/*
 * Keeps a per-supplier local store of syncer run events and answers queries about them. A refresh
 * fetches runs from the fetch service inside a cooldown keyed by supplier and "syncer_runs", marks
 * each timestamp as UTC, then writes the list with ReplaceAll. Reads can filter by sync type and
 * come back newest first. The latest-successful-start lookup depends on that order.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories {
    public class SyncerRunRepository : ISyncerRunRepository {
        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;
        private readonly ICooldownService _cooldown;

        public SyncerRunRepository(
            IDatabaseService database,
            IFetchService fetch,
            ICooldownService cooldown) {
            _database = database;
            _fetch = fetch;
            _cooldown = cooldown;
        }

        public async Task FetchAndReplaceAllCacheSyncerRunsAsync(Supplier supplier, DateTime startTime, DateTime? endTime = null, bool isForced = false) {

            // isForced and the value 30 go to the cooldown service, which decides whether the
            // fetch runs.
            await _cooldown.Run(supplier, "syncer_runs", async () => {

                var syncerRuns = await GetSyncerRunsFromCloudAsync(supplier, startTime, endTime);

                foreach (var syncerRun in syncerRuns) {
                    // Runs before storing, so every saved timestamp carries the UTC kind.
                    Annotate(syncerRun);
                }

                _database.ReplaceAll(supplier.Subdomain, syncerRuns);
            }, 30, isForced);
        }

        private Task<IList<WpSyncerRun>> GetSyncerRunsFromCloudAsync(Supplier supplier, DateTime startTime, DateTime? endTime = null) {
            return _fetch.GetSyncerRunsAsync(supplier, startTime, endTime);
        }

        public IList<WpSyncerRun> GetSyncerRuns(Supplier supplier, string syncerType = null) {

            // A null syncerType adds no condition, so runs of every type are returned.
            var syncerRunsQuery = LiteDbQueryBuilder.NewQuery();
            if (syncerType != null) {
                syncerRunsQuery.Equals(nameof(WpSyncerRun.SyncType), syncerType);
            }

            // Sorting happens in memory after the read, newest EventTimestamp first.
            var syncerRuns = _database.Get<WpSyncerRun>(
                supplier.Subdomain, syncerRunsQuery.ToQuery(), 0, int.MaxValue)
                .OrderByDescending(s => s.EventTimestamp)
                .ToList();

            return syncerRuns;
        }

        public DateTime? GetLatestSuccessfulSyncerRunStartTime(Supplier supplier, string syncerType) {
            var syncerRuns = GetSyncerRuns(supplier, syncerType);

            // Because the list is newest first, this finds the most recent "End".
            var latestSuccessfulRunTime = syncerRuns
                .FirstOrDefault(s => s.Event == "End") // Find the most recent successful sync run
                ?.EventTimestamp;
            DateTime? firstSuccessfulPaymentRunTime = default;

            if (latestSuccessfulRunTime.HasValue) {
                // Takes the newest "Start" strictly before that End. For example, with Start
                // 10:00, End 10:05 and Start 10:10, the result is 10:00. It is null when there is
                // no End or no earlier Start.
                var firstSuccessfulRun = syncerRuns.FirstOrDefault(s => s.Event == "Start" &&
                    s.EventTimestamp < latestSuccessfulRunTime);
                firstSuccessfulPaymentRunTime = firstSuccessfulRun?.EventTimestamp;
            }

            return firstSuccessfulPaymentRunTime;
        }
        private void Annotate(WpSyncerRun syncerRun) {
            // SpecifyKind changes only the Kind flag. The clock value stays the same.
            syncerRun.EventTimestamp = DateTime.SpecifyKind(syncerRun.EventTimestamp, DateTimeKind.Utc);
        }
    }
}
