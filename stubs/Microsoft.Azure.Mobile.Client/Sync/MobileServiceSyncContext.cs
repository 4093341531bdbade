// Stand-in for Microsoft.WindowsAzure.MobileServices.Sync (Azure Mobile Apps client, not served here): the sync
// context holding the local store, and sync tables purging that store's rows.
using System;
using System.Threading.Tasks;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceLocalStore
    {
        Task InitializeAsync();

        bool IsTableDefined(string tableName);

        void DeleteAll(string tableName);
    }

    public interface IMobileServiceSyncContext
    {
        bool IsInitialized { get; }

        IMobileServiceLocalStore Store { get; }

        Task InitializeAsync(IMobileServiceLocalStore store);
    }

    public interface IMobileServiceSyncTable<T>
    {
        string TableName { get; }

        /// <summary>Deletes every local row of the table.</summary>
        Task PurgeAsync();
    }

    internal class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        public bool IsInitialized => Store != null;

        public IMobileServiceLocalStore Store { get; private set; }

        public async Task InitializeAsync(IMobileServiceLocalStore store)
        {
            if (store is null)
            {
                throw new ArgumentNullException(nameof(store));
            }
            await store.InitializeAsync().ConfigureAwait(false);
            Store = store;
        }

        internal IMobileServiceLocalStore GetStoreFor(string tableName)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("SyncContext is not yet initialized.");
            }
            if (!Store.IsTableDefined(tableName))
            {
                throw new InvalidOperationException($"Table with name '{tableName}' is not defined.");
            }
            return Store;
        }
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceSyncContext _context;

        public MobileServiceSyncTable(MobileServiceSyncContext context, string tableName)
        {
            _context = context;
            TableName = tableName;
            // Fails here, as the real client does, when the store is not ready for this table.
            _context.GetStoreFor(TableName);
        }

        public string TableName { get; }

        public Task PurgeAsync()
        {
            _context.GetStoreFor(TableName).DeleteAll(TableName);
            return Task.CompletedTask;
        }
    }
}
