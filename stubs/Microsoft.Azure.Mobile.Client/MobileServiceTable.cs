// Stand-in for Microsoft.WindowsAzure.MobileServices.IMobileServiceTable<T> (Azure Mobile Apps client, not served
// here): a server-side table, read over HTTP as the JSON array {base}/tables/{name} returns.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTable<T>
    {
        string TableName { get; }

        Task<List<T>> ToListAsync();
    }

    internal class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        private readonly MobileServiceClient _client;

        public MobileServiceTable(MobileServiceClient client, string tableName)
        {
            _client = client;
            TableName = tableName;
        }

        public string TableName { get; }

        public async Task<List<T>> ToListAsync()
        {
            var body = await _client.SendAsync(HttpMethod.Get, "tables/" + System.Uri.EscapeDataString(TableName), CancellationToken.None)
                .ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(body))
            {
                return new List<T>();
            }
            var token = JToken.Parse(body);
            // A paged answer carries its rows under "results".
            if (token is JObject page && page["results"] is JArray results)
            {
                token = results;
            }
            return token.ToObject<List<T>>();
        }
    }
}
