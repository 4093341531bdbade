// Stand-in for Microsoft.WindowsAzure.MobileServices.SQLiteStore.MobileServiceSQLiteStore (Azure Mobile Apps
// SQLiteStore, not served here): the offline store, with its tables defined from the model types and the rows
// kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        private readonly Dictionary<string, List<JObject>> _tables = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
        private bool _isInitialized;

        public MobileServiceSQLiteStore(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            FileName = fileName;
        }

        public string FileName { get; }

        /// <summary>Defines the table named after T; tables must be defined before the store is initialized.</summary>
        public void DefineTable<T>()
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException("Tables must be defined before the store is initialized.");
            }
            lock (_lock)
            {
                if (!_tables.ContainsKey(typeof(T).Name))
                {
                    _tables[typeof(T).Name] = new List<JObject>();
                }
            }
        }

        public Task InitializeAsync()
        {
            _isInitialized = true;
            return Task.CompletedTask;
        }

        public bool IsTableDefined(string tableName)
        {
            lock (_lock)
            {
                return _tables.ContainsKey(tableName);
            }
        }

        public void DeleteAll(string tableName)
        {
            lock (_lock)
            {
                _tables[tableName].Clear();
            }
        }
    }
}
