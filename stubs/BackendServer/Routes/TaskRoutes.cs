// Stand-in for the supplier site's parts the Inventory app's Tasks tab and sync manager reach beyond the stock
// and document routes: the static file the speed test downloads (https://shop.example/wp-content/speedtest.txt),
// the seeded trip's orders dated to the day the server starts (the app looks back seven days by "Trip ID"), and
// the stock a posted item assembly moves (its finished good into the "to_branch", its components out of each
// line's "from_branch"), called from the order route.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    public sealed class TaskRoutes : IRoutes
    {
        /// <summary>Order statuses of an item assembly (the app posts the temporary one).</summary>
        private static readonly string[] AssemblyStatuses = { "temporary-stock-item-assembly", "stock-item-assembly" };

        private static readonly byte[] SpeedTestFile = new byte[256 * 1024];

        public void Map(WebApplication app)
        {
            DateSeededTrips(DateTime.Now);
            app.MapGet("/wp-content/speedtest.txt", () => Results.Bytes(SpeedTestFile, "text/plain")).RequireHost("shop.example");
        }

        /// <summary>
        /// Writes the day into the seeded orders' text: "{today:yyyyMMdd}" (as in a "Trip ID") and "{today}" (yyyy-MM-dd).
        /// </summary>
        private static void DateSeededTrips(DateTime today)
        {
            foreach (var site in Store.SiteHosts.Select(Store.Get))
            {
                lock (site.Sync)
                {
                    foreach (var text in site.Table("orders").SelectMany(o => o.Descendants()).OfType<JValue>()
                        .Where(v => v.Type == JTokenType.String && ((string)v).Contains("{today")).ToList())
                    {
                        text.Value = ((string)text).Replace("{today:yyyyMMdd}", today.ToString("yyyyMMdd", CultureInfo.InvariantCulture))
                            .Replace("{today}", today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        /// <summary>
        /// For an item assembly order: true after adding the first line (the finished good) to its "to_branch"
        /// (else the order's "To Branch") and taking each later line (a component) from its "from_branch";
        /// false for any other order. Called under the site's lock with a function that adds a quantity to a
        /// product's stock at a branch and batch.
        /// </summary>
        public static bool MoveAssemblyStock(JObject order, Action<JToken, int, string, decimal> addStock)
        {
            if (!AssemblyStatuses.Contains((string)order["status"]))
                return false;
            var lines = (order["line_items"] as JArray ?? new JArray()).ToList();
            int.TryParse((string)order["custom_fields"]?["To Branch"], out var orderToBranch);
            for (var i = 0; i < lines.Count; i++)
            {
                var quantity = lines[i].Value<decimal?>("quantity") ?? 0;
                var branch = Meta(lines[i], i == 0 ? "to_branch" : "from_branch");
                if (!int.TryParse(branch, out var branchId) && i == 0)
                    branchId = orderToBranch;
                if (branchId > 0)
                    addStock(lines[i], branchId, i == 0 ? null : Meta(lines[i], "batch_id"), i == 0 ? quantity : -quantity);
            }
            return true;
        }

        private static string Meta(JToken line, string key)
        {
            var value = (line["meta"] as JArray)?.FirstOrDefault(m => (string)m["key"] == key)?["value"];
            var text = (string)value;
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }
}
